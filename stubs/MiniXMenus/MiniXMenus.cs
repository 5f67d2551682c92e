// Stand-in for the Mini-XMenus shell-menu library (MiniXMenus.dll), which can't be had here.
// It holds only the members that the context menu (SlingerExplorerMenu) and the installer
// (MiniXMenusInstaller) call, and keeps its menu mappings in the registry as the real library
// does, plus Click, the one host-side call with which the Explorer stand-in (stubs/Explorer)
// clicks an item on the selected paths.
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;

namespace MiniTools.UI.Explorer
{
    public enum MtExplorerItemTypes
    {
        All
    }

    public delegate void MtClickEventHandler(MtExplorerMenuItem menuItem, MtClickEventArgs e);

    public class MtSelectedItems
    {
        public string[] SelectedItemPaths { get; private set; }

        public MtSelectedItems(string[] paths)
        {
            SelectedItemPaths = paths;
        }
    }

    public class MtClickEventArgs : EventArgs
    {
        public MtSelectedItems SelectedItems { get; private set; }

        public MtClickEventArgs(string[] paths)
        {
            SelectedItems = new MtSelectedItems(paths);
        }
    }

    public class MtExplorerMenuItem
    {
        public string Text { get; private set; }
        public string HelpText { get; set; }
        public Image Image { get; set; }
        internal MtClickEventHandler Handler { get; private set; }

        public MtExplorerMenuItem(string text, MtClickEventHandler handler)
        {
            Text = text;
            Handler = handler;
        }
    }

    public class MtExplorerMenuItems
    {
        // A null entry stands for a separator.
        internal readonly List<MtExplorerMenuItem> Items = new List<MtExplorerMenuItem>();

        public void Add(MtExplorerMenuItem item)
        {
            Items.Add(item);
        }

        public void AddSeparator()
        {
            Items.Add(null);
        }
    }

    public static class MtExplorer
    {
        // Windows Explorer does not run here, so there is nothing to restart.
        public static void Restart()
        {
        }
    }

    public class MtExplorerContextMenu
    {
        // The registry keys under HKEY_CLASSES_ROOT that hold the handlers of each item type.
        private static readonly string[] AllItemKeys = { "*", "Directory" };
        private const string ApprovedKey = @"Software\Microsoft\Windows\CurrentVersion\Shell Extensions\Approved";

        public static string ComponentName { get; set; }

        private readonly MtExplorerMenuItems menuItems = new MtExplorerMenuItems();

        public MtExplorerMenuItems MenuItems
        {
            get { return menuItems; }
        }

        private static string Clsid(Type type)
        {
            return "{" + type.GUID.ToString().ToUpperInvariant() + "}";
        }

        private static string HandlersKey(string itemKey)
        {
            return itemKey + @"\shellex\ContextMenuHandlers";
        }

        public static void AddMappings(Type type, MtExplorerItemTypes itemTypes)
        {
            string name = ComponentName ?? type.FullName;
            foreach (string itemKey in AllItemKeys)
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(HandlersKey(itemKey) + "\\" + name))
                    key.SetValue("", Clsid(type));
            using (RegistryKey approved = Registry.LocalMachine.CreateSubKey(ApprovedKey))
                approved.SetValue(Clsid(type), name);
        }

        public static void RemoveMappings(Type type, MtExplorerItemTypes itemTypes)
        {
            // The handlers are found by the type's CLSID, whatever name they were added under.
            foreach (string itemKey in AllItemKeys)
                using (RegistryKey handlers = Registry.ClassesRoot.OpenSubKey(HandlersKey(itemKey), true))
                {
                    if (handlers == null) continue;
                    foreach (string name in handlers.GetSubKeyNames())
                        using (RegistryKey key = handlers.OpenSubKey(name))
                            if (Clsid(type).Equals(key.GetValue("") as string, StringComparison.OrdinalIgnoreCase))
                                handlers.DeleteSubKeyTree(name);
                }
        }

        public static void Uninstall(Type type)
        {
            using (RegistryKey approved = Registry.LocalMachine.OpenSubKey(ApprovedKey, true))
                if (approved != null)
                    approved.DeleteValue(Clsid(type), false);
        }

        /// <summary>
        /// The host's click: runs the handler of the item with this text on the selected paths.
        /// Returns false when the menu holds no such item.
        /// </summary>
        public bool Click(string text, string[] selectedItemPaths)
        {
            foreach (MtExplorerMenuItem item in menuItems.Items)
                if (item != null && item.Text == text)
                {
                    item.Handler(item, new MtClickEventArgs(selectedItemPaths));
                    return true;
                }
            return false;
        }
    }
}
