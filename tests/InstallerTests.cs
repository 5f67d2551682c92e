/*
 * Checks the menu installer both from its command line and through its form. The command-line
 * tests run MiniXMenusInstaller.exe with /i and /u on the menu DLL. They then look in
 * HKEY_CLASSES_ROOT for the COM class key and the context menu handler key, and a failed install
 * must leave the class key absent. The form test reaches the private ReadSettings method and the
 * static DllPath property by reflection. It saves bounds and the DLL path by closing one form and
 * reads them back into a second, with a temporary current directory where the settings file is
 * written.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using MiniXMenusInstaller;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        const string Clsid = @"CLSID\{602CCCE0-20F9-420C-A055-5B6283D3C4BA}";
        /// <summary>
        /// The * key under HKEY_CLASSES_ROOT holds shell extensions that apply to every file type.
        /// </summary>
        const string Handler = @"*\shellex\ContextMenuHandlers\SlingerExplorerMenu";

        static bool Exists(string key)
        {
            // OpenSubKey returns null for a missing key, which is how absence is detected.
            using (RegistryKey found = Registry.ClassesRoot.OpenSubKey(key))
                return found != null;
        }

        [Fact]
        public void CommandLineInstallsThenUninstallsTheMenuDll()
        {
            string dll = Programs.InBin("SlingerExplorerMenu.dll");
            try
            {
                Programs.Run("MiniXMenusInstaller.exe", "\"" + dll + "\" /i");
                // The InprocServer32 key's Class value names the managed class behind the COM
                // server.
                using (RegistryKey server = Registry.ClassesRoot.OpenSubKey(Clsid + @"\InprocServer32"))
                    Assert.Equal("slinger.ExplorerContextMenu", server.GetValue("Class"));
                Assert.True(Exists(Handler));
            }
            finally
            {
                // Uninstall runs even when an assertion fails, so the machine is left without the
                // menu.
                Programs.Run("MiniXMenusInstaller.exe", "\"" + dll + "\" /u");
            }
            Assert.False(Exists(Clsid));
            Assert.False(Exists(Handler));
        }

        [Fact]
        public void UsageAndFailuresRegisterNothing()
        {
            Assert.Contains("Usage: MenusInstaller", Programs.Run("MiniXMenusInstaller.exe", "/?"));

            // MiniXMenus.dll is not beside this copy of the menu DLL.
            string folder = Programs.TempFolder();
            string dll = Path.Combine(folder, "SlingerExplorerMenu.dll");
            File.Copy(Programs.InBin("SlingerExplorerMenu.dll"), dll);
            Programs.Run("MiniXMenusInstaller.exe", "\"" + dll + "\" /i");
            Assert.False(Exists(Clsid));

            var registrar = new AssemblyRegistrar();
            // Register with a menu DLL that does not exist, and Unregister with a MiniXMenus.dll
            // path that does not exist, are each expected to give a non-null result.
            Assert.NotNull(registrar.Register(Programs.InBin("MiniXMenus.dll"), Path.Combine(folder, "missing.dll")));
            Assert.NotNull(registrar.Unregister(Path.Combine(folder, "MiniXMenus.dll"), dll));
        }

        [Fact]
        public void TheWindowKeepsItsBoundsAndDllPath()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            MethodInfo readSettings = typeof(Form1).GetMethod("ReadSettings", flags);
            PropertyInfo dllPath = typeof(Form1).GetProperty("DllPath", flags);
            string current = Directory.GetCurrentDirectory();
            // The settings file name is relative, so switching to a temporary folder keeps the
            // test from reading or overwriting real settings.
            Directory.SetCurrentDirectory(Programs.TempFolder());
            try
            {
                var form = new Form1();
                readSettings.Invoke(form, null);
                form.Show();
                form.Controls["TextBox_DLL"].Text = "/menus/Menu.dll";
                form.Bounds = new Rectangle(10, 20, 600, 250);
                form.Close();
                Assert.True(File.Exists("MiniXMenusInstallerSettings.xml"));

                // DllPath is static, so it is cleared before the second form is built; the
                // restored path then has to come from the settings file.
                dllPath.SetValue(null, null);
                var restored = new Form1();
                readSettings.Invoke(restored, null);
                restored.Show();
                Assert.Equal("/menus/Menu.dll", restored.Controls["TextBox_DLL"].Text);
                Assert.Equal(new Point(10, 20), restored.Location);
                Assert.Equal(250, restored.Height);
                restored.Close();
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
                dllPath.SetValue(null, null);
            }
        }
    }
}
