/*
 * Adds one Explorer context-menu entry, set between two separators, for every Explorer item type.
 * Clicking it launches slinger.exe with the selected paths as arguments. Registration sets the
 * component name before adding the mappings, and unregistration removes the mappings before
 * uninstalling. The menu icon and the executable are both found in the folder read from the
 * per-user registry.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using MiniTools.UI.Explorer;
namespace slinger
{
    [Guid("602ccce0-20f9-420c-a055-5b6283d3c4ba")]
    public class ExplorerContextMenu : MtExplorerContextMenu
    {
        public ExplorerContextMenu()
        {
            MenuItems.AddSeparator();
            MenuItems.Add(SlingSelectionItem());
            MenuItems.AddSeparator();
        }

        [ComRegisterFunction]
        public static void RegisterMappings(Type type)
        {
            MtExplorerContextMenu.ComponentName = "SlingerExplorerMenu";
            MtExplorerContextMenu.AddMappings(type, MtExplorerItemTypes.All);
        }

        [ComUnregisterFunction]
        public static void UnregisterMappings(Type type)
        {
            MtExplorerContextMenu.RemoveMappings(type, MtExplorerItemTypes.All);
            MtExplorerContextMenu.Uninstall(type);
        }

        MtExplorerMenuItem SlingSelectionItem()
        {
            MtExplorerMenuItem item = new MtExplorerMenuItem("Sling Selected Items", HandleClick);
            item.HelpText = "Sling the selected items using Priterix";
            string priterixPath = Path.Combine(SlingerInstallationPath, "priterix.ico");
            // The bitmap is a copy, so the icon's handle is released at once.
            using (System.Drawing.Icon icon = new System.Drawing.Icon(priterixPath))
                item.Image = icon.ToBitmap();
            return item;
        }

        void HandleClick(MtExplorerMenuItem menuItem, MtClickEventArgs e)
        {
            string[] args = e.SelectedItems.SelectedItemPaths;
            StringBuilder argBuilder = new StringBuilder();
            // Each path is wrapped in quotes and separated by a single space, so a path containing
            // spaces stays one argument. An empty selection gives an empty argument string.
            for (int i = 0; i < args.Length; i++) {
                if (i > 0) {
                    argBuilder.Append(" ");
                }
                argBuilder.Append("\"");
                // A trailing backslash is doubled so the closing quote is not read as escaped. For
                // example, C:\ is written as "C:\\", and the launched process receives C:\.
                argBuilder.Append(args[i].EndsWith("\\") ? args[i] + "\\" : args[i]);
                argBuilder.Append("\"");
            }
            string slingerPath = Path.Combine(SlingerInstallationPath, "slinger.exe");
            Process.Start(slingerPath, argBuilder.ToString());
        }

        /// <summary>
        /// The registry is read again on every use, so building the menu item and each click get
        /// the current value.
        /// </summary>
        string SlingerInstallationPath
        {
            get {
                // This expects the per-user key and value to exist, since the result is used
                // directly as a path. The key is closed after the read.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Priterix\Slinger"))
                {
                    return (string)key.GetValue("InstallationPath");
                }
            }
        }
    }
}
