// Stand-in for Windows Explorer's part in running a context-menu extension; Explorer does not run
// here. For the selected paths it finds the context-menu handlers registered under
// HKEY_CLASSES_ROOT (* for files, Directory for folders), creates each handler's class from its
// CLSID entry (InprocServer32: CodeBase and Class), and clicks the item named on its command line.
// Start: mono bin/Explorer.exe "Sling Selected Items" PATH...
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using MiniTools.UI.Explorer;

namespace Explorer
{
    static class Program
    {
        static int Main(string[] args)
        {
            string[] paths = new string[args.Length - 1];
            Array.Copy(args, 1, paths, 0, paths.Length);
            foreach (string clsid in HandlersFor(paths))
                using (RegistryKey server = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32"))
                {
                    if (server == null) continue;
                    Assembly assembly = Assembly.LoadFrom(new Uri((string)server.GetValue("CodeBase")).LocalPath);
                    MtExplorerContextMenu menu = (MtExplorerContextMenu)Activator.CreateInstance(
                        assembly.GetType((string)server.GetValue("Class"), true));
                    if (menu.Click(args[0], paths))
                        return 0;
                }
            Console.Error.WriteLine("Explorer: no context-menu handler has the item \"{0}\"", args[0]);
            return 1;
        }

        /// <summary>The CLSIDs of the handlers registered for every one of the paths' item types.</summary>
        static List<string> HandlersFor(string[] paths)
        {
            List<string> common = null;
            foreach (string path in paths)
            {
                List<string> handlers = new List<string>();
                string itemKey = Directory.Exists(path) ? "Directory" : "*";
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(itemKey + @"\shellex\ContextMenuHandlers"))
                    if (key != null)
                        foreach (string name in key.GetSubKeyNames())
                            using (RegistryKey handler = key.OpenSubKey(name))
                                handlers.Add((string)handler.GetValue(""));
                common = common == null ? handlers : common.FindAll(handlers.Contains);
            }
            return common ?? new List<string>();
        }
    }
}
