/*
 * Checks end to end that the registered Explorer menu command starts the program in the folder
 * named by the registry's InstallationPath, passing it the selected paths. RecordingInstallation
 * compiles a small slinger.exe into a temp folder, and that program only writes its arguments to
 * args.txt. The test points InstallationPath at that folder, installs the menu DLL and has
 * Explorer.exe run the menu item through Click. Cleanup uninstalls the DLL and restores the
 * previous InstallationPath, or deletes it if there was none. After cleanup the same click is
 * expected to exit with 1.
 */
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class ContextMenuTests
    {
        const string KeyName = @"Software\Priterix\Slinger";

        /// <summary>An installation folder whose slinger.exe only records its arguments.</summary>
        static string RecordingInstallation()
        {
            string folder = Programs.TempFolder();
            File.Copy(Programs.InBin("priterix.ico"), Path.Combine(folder, "priterix.ico"));
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(folder, "slinger.exe") };
            // The compiled program writes each argument on its own line to args.txt beside itself,
            // so the test can read back exactly what it was started with.
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "class P { static void Main(string[] a) { System.IO.File.WriteAllLines(" +
                "System.AppDomain.CurrentDomain.BaseDirectory + \"args.txt\", a); } }");
            Assert.Empty(result.Errors);
            return folder;
        }

        static int Click(params string[] paths)
        {
            // Each path is wrapped in double quotes after the quoted menu item name, so Click("a
            // b.txt") passes "Sling Selected Items" "a b.txt" and the space stays inside one
            // argument.
            using (var explorer = Programs.Start("Explorer.exe", "\"Sling Selected Items\" \"" + string.Join("\" \"", paths) + "\""))
            {
                explorer.WaitForExit();
                return explorer.ExitCode;
            }
        }

        [Fact]
        public void TheRegisteredMenuStartsSlingerWithTheSelectedPaths()
        {
            string installation = RecordingInstallation();
            string selected = Programs.TempFolder();
            // A file name with a space and a folder path ending in a separator check that both
            // kinds of path reach the program unchanged.
            string file = Path.Combine(selected, "with space.txt"), folder = Path.Combine(selected, "folder") + Path.DirectorySeparatorChar;
            File.WriteAllText(file, "x");
            Directory.CreateDirectory(folder);
            string dll = Programs.InBin("SlingerExplorerMenu.dll");
            object installationPath;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                // The earlier value is kept, null when absent, so the finally block can restore it
                // or remove the value.
                installationPath = key.GetValue("InstallationPath");
                key.SetValue("InstallationPath", installation);
            }
            try
            {
                Programs.Run("MiniXMenusInstaller.exe", "\"" + dll + "\" /i");
                Assert.Equal(0, Click(file, folder));
                string recorded = Path.Combine(installation, "args.txt");
                Programs.WaitFor(() => File.Exists(recorded), 20);
                // The file may exist before both lines are written, so the second wait polls until
                // it holds two lines.
                Programs.WaitFor(() => File.ReadAllLines(recorded).Length == 2, 5);
                Assert.Equal(new[] { file, folder }, File.ReadAllLines(recorded));
            }
            finally
            {
                // This runs even when an assertion fails, so the menu DLL does not stay
                // registered.
                Programs.Run("MiniXMenusInstaller.exe", "\"" + dll + "\" /u");
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
                    if (installationPath == null) key.DeleteValue("InstallationPath", false);
                    else key.SetValue("InstallationPath", installationPath);
            }
            Assert.Equal(1, Click(file));
        }
    }
}
