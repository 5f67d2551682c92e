/*
 * Starts the program by recording its folder in the settings and creating the job controller,
 * which starts the scheduler and its polling thread, and the status window. It then resumes every
 * saved .jobml job and turns the command-line arguments into a new job. Last, it runs the window's
 * message loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using slinger.Controller;
using slinger.View;

namespace slinger
{
    static class Program
    {
        /// <summary>
        /// Resumes the saved jobs, then slings the files and folders given, or downloads the one
        /// .htp3 file given, and shows the status window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Global.InstallationPath = Application.StartupPath;
            Application.EnableVisualStyles();
            JobController jobController = new JobController();
            StatusForm statusForm = new StatusForm(jobController);
            // A job file that fails to load is only written to the debug output, so the other
            // files and the start go on.
            foreach (string jobFile in Directory.GetFiles(Global.JobsFolder, "*.jobml"))
            {
                try
                {
                    Job.CreateFromPersistentJob(jobFile, jobController, statusForm);
                }
                catch (Exception exception)
                {
                    Debug.WriteLine(string.Format("Program: {0}: {1}", jobFile, exception.Message));
                }
            }
            try
            {
                // Exactly one argument ending in .htp3, in any case, starts a download. Any other
                // non-empty list, even several .htp3 files, is slung as paths. No arguments only
                // shows the window.
                if (args.Length == 1 && Path.GetExtension(args[0]).ToLowerInvariant() == ".htp3")
                    Job.CreateFromHtp3File(args[0], jobController, statusForm);
                else if (args.Length > 0)
                    Job.CreateFromPaths(args, jobController, statusForm);
            }
            catch (Exception exception)
            {
                // The error is shown, but the window still opens with the resumed jobs.
                MessageBox.Show(exception.Message, "Slinger", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Application.Run(statusForm);
        }
    }
}
