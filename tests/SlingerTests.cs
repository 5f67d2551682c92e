/*
 * Exercises the program's job pipeline inside the test process: jobs made from paths, saved job
 * files or .htp3 files, the status and settings windows, and downloads from a hosting peer. One
 * test runs slinger.exe itself. The constructor snapshots every value under the registry key,
 * points JobsFolder at a fresh temp folder and sets the static Global download path, share ratio
 * and download page flag. Dispose wipes the key and writes the snapshot back. NewController gives
 * each JobController a free incoming port, so a host and a peer can run side by side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using htp3.model;
using htp3.scheduler;
using htp3.util;
using Microsoft.Win32;
using slinger;
using slinger.Controller;
using slinger.Utilities;
using slinger.View;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs slinger's jobs in this process with its settings pointed at temporary folders and
    /// free ports; the registry key's values are put back afterwards.
    /// </summary>
    [Collection("directory")]
    public class SlingerTests : IDisposable
    {
        const string KeyName = @"Software\Priterix\Slinger";
        /// <summary>
        /// Every value found under the key when the test starts, written back by Dispose.
        /// </summary>
        readonly Dictionary<string, object> saved = new Dictionary<string, object>();
        protected readonly string jobsFolder = Programs.TempFolder();

        public SlingerTests()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                foreach (string name in key.GetValueNames())
                    saved[name] = key.GetValue(name);
                // Job files are written here, so each test sees only its own.
                key.SetValue("JobsFolder", jobsFolder);
            }
            Global.SuppressDownloadPageLaunch = true;
            Global.CompleteDownloadPath = Programs.TempFolder();
            Global.ShareRatio = 1;
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                // Values added during the test are removed as well, not just the ones that were
                // overwritten.
                foreach (string name in key.GetValueNames())
                    key.DeleteValue(name);
                foreach (var value in saved)
                    key.SetValue(value.Key, value.Value);
            }
        }

        public static JobController NewController()
        {
            // Each controller gets a port that was found free just before it is built.
            Global.IncomingPort = Programs.FreePort();
            return new JobController();
        }

        /// <summary>A.txt, and a folder holding an image and a file of three blocks.</summary>
        public static string[] MakeFiles()
        {
            string folder = Programs.TempFolder();
            Directory.CreateDirectory(Path.Combine(folder, "folder"));
            File.WriteAllText(Path.Combine(folder, "A.txt"), "A");
            var big = new byte[600000];
            new Random().NextBytes(big);
            File.WriteAllBytes(Path.Combine(folder, "folder", "big.bin"), big);
            using (var image = new System.Drawing.Bitmap(300, 200))
                image.Save(Path.Combine(folder, "folder", "pic.png"), System.Drawing.Imaging.ImageFormat.Png);
            // The folder path ends with a separator, and both returned paths share one parent
            // folder.
            return new[] { Path.Combine(folder, "A.txt"), Path.Combine(folder, "folder") + Path.DirectorySeparatorChar };
        }

        static T Control<T>(Form form, string name) where T : Control
        {
            // Searches child controls recursively; Single throws unless exactly one control has
            // the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        static IEnumerable<Button> Buttons(Control parent)
        {
            // Buttons directly in parent come first, followed by those found recursively in each
            // child control.
            return parent.Controls.OfType<Button>().Concat(parent.Controls.Cast<Control>().SelectMany(Buttons));
        }

        [Fact]
        public void SlingingPreparesRegistersUploadsThenHosts()
        {
            var controller = NewController();
            var status = new StatusForm(controller);
            status.Show();
            string[] paths = MakeFiles();
            var states = new List<Job.JobState>();
            Job job = Job.CreateFromPaths(paths, controller, status);
            // The event can be raised from another thread, so the list is locked both here and
            // when it is read.
            job.StateChangeEvent += (sender, e) => { lock (states) states.Add(e.NewState); };
            Programs.WaitFor(() => job.State == Job.JobState.Hosting || job.State == Job.JobState.Error);

            Assert.Equal("", job.Message ?? "");
            // Preparing may come before the handler is added.
            Assert.True(job.IsPrepared);
            lock (states)
                Assert.Equal(new[] { Job.JobState.Uploading, Job.JobState.Hosting },
                             states.Where(s => s != Job.JobState.Queued && s != Job.JobState.Preparing).ToArray());
            // Once the job is hosting, the directory returns no storage credentials for its
            // registration.
            Assert.Empty(new Htp3Directory(Programs.DirectoryUrl).GetStorageCredentials(job.RegistrationId).Credentials);
            Assert.Equal(100, job.Progress);
            Assert.Single(Directory.GetFiles(jobsFolder, "*.jobml"));
            // Adding a job the controller already holds throws.
            Assert.Throws<Exception>(() => controller.AddJob(job));

            // Stop, Start and Remove act on the job selected in the status window.
            var list = Control<ListView>(status, "JobListView");
            list.Items[0].Selected = true;
            Control<Button>(status, "StopButton").PerformClick();
            // SubItems[1] shows the job state and SubItems[2] its progress.
            Assert.Equal("Stopped", list.Items[0].SubItems[1].Text);
            Control<Button>(status, "StartButton").PerformClick();
            Programs.WaitFor(() => job.State == Job.JobState.Hosting);
            // UpdateAll refreshes the list so it shows the progress after the restart.
            status.UpdateAll();
            Assert.Equal("100%", list.Items[0].SubItems[2].Text);
            Control<Button>(status, "RemoveButton").PerformClick();
            Assert.Empty(list.Items);
            // Removing the job also deletes its .jobml file.
            Assert.Empty(Directory.GetFiles(jobsFolder));
            status.Close();
        }

        [Fact]
        public void SiblingFoldersAreSlungFromTheirParentFolder()
        {
            string folder = Programs.TempFolder();
            // The name abc is a prefix of abcd, which checks that a string prefix is not taken for
            // a parent folder.
            string[] paths = { Path.Combine(folder, "abc"), Path.Combine(folder, "abcd") };
            foreach (string path in paths)
            {
                Directory.CreateDirectory(path);
                File.WriteAllText(Path.Combine(path, "f.txt"), path);
            }
            var controller = NewController();
            Job job = Job.CreateFromPaths(paths, controller, new StatusForm(controller));
            Programs.WaitFor(() => job.State == Job.JobState.Hosting);
            // Sibling folders give the job the name of their common parent folder.
            Assert.Equal(Path.GetFileName(folder), job.Name);
            string inSibling = Path.Combine(paths[1], "f.txt");
            // GetRelativePath returns the path unchanged when it is not inside the base folder, as
            // here for a file in abcd measured against abc.
            Assert.Equal(inSibling, FileUtility.GetRelativePath(paths[0], inSibling));
        }

        [Fact]
        public void SlingerKeepsRunningWhenPeersResetTheirConnections()
        {
            // The port is chosen and stored in Global.IncomingPort before slinger.exe starts, and
            // the test then connects to it; resets counts successful connections.
            int port = Global.IncomingPort = Programs.FreePort(), resets = 0;
            using (var slinger = Programs.Start("slinger.exe", ""))
                try
                {
                    Programs.WaitFor(() =>
                    {
                        // Failing here ends the wait at once if the program has died.
                        Assert.False(slinger.HasExited);
                        var reset = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        try
                        {
                            reset.Connect(IPAddress.Loopback, port);
                            // A linger time of zero makes Close reset the connection instead of
                            // closing it normally.
                            reset.LingerState = new LingerOption(true, 0);
                            return ++resets == 10;
                        }
                        catch (SocketException)
                        {
                            // A refused connection, as happens before the program listens, just
                            // tries again on the next poll.
                            return false;
                        }
                        finally
                        {
                            reset.Close();
                        }
                    });
                    // A second of grace lets a crash caused by the last reset show up.
                    System.Threading.Thread.Sleep(1000);
                    Assert.False(slinger.HasExited);
                }
                finally
                {
                    // The process is killed so it does not outlive the test.
                    if (!slinger.HasExited) slinger.Kill();
                }
        }

        [Fact]
        public void NothingToSlingIsRefused()
        {
            var controller = NewController();
            var error = Assert.Throws<Exception>(() =>
                Job.CreateFromPaths(new[] { Programs.TempFolder() }, controller, new StatusForm(controller)));
            Assert.Equal("Must have at least one file", error.Message);
        }

        [Fact]
        public void ASavedJobResumesWithoutRegisteringAgain()
        {
            var controller = NewController();
            var status = new StatusForm(controller);
            Job job = Job.CreateFromPaths(MakeFiles(), controller, status);
            Programs.WaitFor(() => job.State == Job.JobState.Hosting);
            string jobFile = Directory.GetFiles(jobsFolder).Single();
            // Taking the job out of the scheduler lets a second controller resume it from the
            // saved file.
            job.RemoveFromScheduler();

            var restarted = NewController();
            Job resumed = Job.CreateFromPersistentJob(jobFile, restarted, new StatusForm(restarted));
            Programs.WaitFor(() => resumed.State == Job.JobState.Hosting);
            // The resumed job keeps the ids from the saved file instead of registering again, and
            // no second job file is written.
            Assert.Equal(job.RegistrationId, resumed.RegistrationId);
            Assert.Equal(job.CollectionId, resumed.CollectionId);
            Assert.Single(Directory.GetFiles(jobsFolder));
        }

        [Fact]
        public void SettingsApplyPersistsAndCancelRestores()
        {
            var status = new StatusForm(NewController());
            var settings = new SettingsForm(status);
            settings.Show();
            var apply = Control<Button>(settings, "ApplyButton");
            // Apply starts disabled and becomes enabled after an edit.
            Assert.False(apply.Enabled);

            Control<TextBox>(settings, "IncomingPortTextBox").Text = "9123";
            // The ratio "two" is not a number, so after Apply ShareRatio keeps its value of 1.
            Control<TextBox>(settings, "ShareRatioTextBox").Text = "two";
            Control<CheckBox>(settings, "SuppressDownloadPageCheckbox").Checked = true;
            Assert.True(apply.Enabled);
            apply.PerformClick();
            Assert.Equal(9123, Global.IncomingPort);
            Assert.Equal(1f, Global.ShareRatio);
            Assert.False(Global.SuppressDownloadPageLaunch);
            Assert.False(apply.Enabled);

            // A folder picked earlier does not come back over a typed one when the chooser is cancelled.
            var chooser = (FolderBrowserDialog)typeof(SettingsForm).GetField("ChooseFolderDialog",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(settings);
            // A different folder is preset in the dialog, so the assertion below would catch it if
            // a cancelled choice were copied into the text box.
            chooser.SelectedPath = Path.GetTempPath();
            var folder = Control<TextBox>(settings, "CompleteDownloadTextBox");
            string typed = folder.Text = Programs.TempFolder();
            // ShowDialog blocks the click below. A WinForms timer, which still fires on the UI
            // thread during the modal loop, presses Cancel on any modal form every 500 ms.
            var cancel = new Timer { Interval = 500 };
            cancel.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    if (form.Modal)
                        Buttons(form).Single(button => button.Text == "Cancel").PerformClick();
            };
            cancel.Start();
            // The choose button lies on the Receiving tab, and PerformClick does nothing for a
            // control that cannot be selected, such as one on a hidden tab page.
            Control<TabControl>(settings, "TabControl").SelectedTab = Control<TabPage>(settings, "ReceivingTab");
            Control<Button>(settings, "ChooseCompleteFolderButton").PerformClick();
            cancel.Stop();
            Assert.Equal(typed, folder.Text);

            Control<TextBox>(settings, "IncomingPortTextBox").Text = "1";
            // Cancel puts the applied port 9123 back in the text box, leaves Global unchanged and
            // hides the form.
            Control<Button>(settings, "CancelButton").PerformClick();
            Assert.Equal("9123", Control<TextBox>(settings, "IncomingPortTextBox").Text);
            Assert.Equal(9123, Global.IncomingPort);
            Assert.False(settings.Visible);
        }

        [Fact]
        public void ACollectionDownloadsFromAHostingPeer()
        {
            var host = NewController();
            string[] paths = MakeFiles();
            Job hosted = Job.CreateFromPaths(paths, host, new StatusForm(host));
            Programs.WaitFor(() => hosted.State == Job.JobState.Hosting);
            var web = new WebClient();
            // The first href on the admin page is taken as the .htp3 file's address and resolved
            // against DirectoryUrl when it is relative.
            string page = web.DownloadString(UrlGenerator.GetAdminUrl(hosted.RegistrationId, hosted.CollectionId));
            string htp3File = Path.Combine(Programs.TempFolder(), "collection.htp3");
            web.DownloadFile(new Uri(new Uri(Programs.DirectoryUrl), Regex.Match(page, "href=\"([^\"]+)\"").Groups[1].Value), htp3File);

            var peer = NewController();
            Job downloaded = Job.CreateFromHtp3File(htp3File, peer, new StatusForm(peer));
            Programs.WaitFor(() => downloaded.State == Job.JobState.Hosting);
            Assert.Equal(100, downloaded.Progress);
            // The download lands in a folder named after the collection under
            // CompleteDownloadPath.
            string source = Path.GetDirectoryName(paths[0]), target = Path.Combine(Global.CompleteDownloadPath, hosted.Name);
            foreach (string file in new[] { "A.txt", "folder/big.bin", "folder/pic.png" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(source, file)), File.ReadAllBytes(Path.Combine(target, file)));
            // The host has sent the collection once, its share ratio.
            Programs.WaitFor(() => hosted.IsFinished, 10);
            Assert.Equal(Job.JobState.Stopped, hosted.State);
        }

        [Fact]
        public void ACollectionNamedOutsideTheDownloadFolderIsRefused()
        {
            // The name "../x" would point to a folder beside the download folder rather than
            // inside it.
            var collection = new Collection { Name = "../x", Id = new byte[] { 1 }, Directories = new[] { Programs.DirectoryUrl } };
            collection.Files = new[] { "a", "b" }.Select(name => new htp3.model.File
            {
                Path = name, Block = new Block { Id = new byte[32], Length = 1 }
            }).ToArray();
            string htp3File = Path.Combine(Programs.TempFolder(), "x.htp3");
            File.WriteAllBytes(htp3File, Serializer.SerializeObject(collection));

            var controller = NewController();
            Job job = Job.CreateFromHtp3File(htp3File, controller, new StatusForm(controller));
            Programs.WaitFor(() => job.State == Job.JobState.Error);
            Assert.Equal("Invalid collection name", job.Message);
            // No folder is created at the place the name points to.
            Assert.False(Directory.Exists(Path.Combine(Global.CompleteDownloadPath, "..", "x")));
        }
    }
}
