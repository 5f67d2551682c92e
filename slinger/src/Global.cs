/*
 * Reads and writes the program's settings as named values under one per-user registry key. Each
 * getter falls back to a built-in default when the value is absent. Every access opens the key
 * anew, so the class caches nothing and the next read anywhere sees a change. Integers are stored
 * as DWORDs, and booleans as DWORDs of 0 or 1. The share ratio is stored as invariant-culture
 * text, and paths as strings. The two folder getters create their folder on each read.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace slinger
{
    /// <summary>
    /// The program's settings, kept in the per-user registry key Software\Priterix\Slinger.
    /// </summary>
    public static class Global
    {
        private const string KeyName = @"Software\Priterix\Slinger";

        /// <summary>
        /// Returns the stored value, or defaultValue when the name is absent; the stored value must
        /// have the type the caller casts it to.
        /// </summary>
        private static object Get(string name, object defaultValue)
        {
            // CreateSubKey opens the key or creates it when missing, so on a first run there is
            // always a key and the default is returned.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
                return key.GetValue(name, defaultValue);
        }

        private static void Set(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
                key.SetValue(name, value);
        }

        /// <summary>
        /// The folder slinger.exe runs from; the Explorer context menu starts it there.
        /// </summary>
        public static string InstallationPath
        {
            // Null until set; Main sets it on each start.
            get { return (string)Get("InstallationPath", null); }
            set { Set("InstallationPath", value); }
        }

        public static int IncomingPort
        {
            // JobController reads this once, when it creates the Scheduler.
            get { return (int)Get("IncomingPort", 8781); }
            set { Set("IncomingPort", value); }
        }

        public static float ShareRatio
        {
            // Text parsed with the invariant culture, so 1.5f is stored as "1.5" and reads back
            // the same whatever the user's decimal separator.
            get { return float.Parse((string)Get("ShareRatio", "1"), CultureInfo.InvariantCulture); }
            set { Set("ShareRatio", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static bool SuppressDownloadPageLaunch
        {
            // Any non-zero value counts as true; when unset the default 0 gives false.
            get { return (int)Get("SuppressDownloadPageLaunch", 0) != 0; }
            set { Set("SuppressDownloadPageLaunch", value ? 1 : 0); }
        }

        public static bool ShowAppMinimizedBalloon
        {
            // When unset the default 1 gives true; StatusForm reads it on each minimize.
            get { return (int)Get("ShowAppMinimizedBalloon", 1) != 0; }
            set { Set("ShowAppMinimizedBalloon", value ? 1 : 0); }
        }

        /// <summary>
        /// Where downloaded collections go; created when missing.
        /// </summary>
        public static string CompleteDownloadPath
        {
            get
            {
                string path = (string)Get("CompleteDownloadPath",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Slinger Downloads"));
                // CreateDirectory does nothing for an existing folder, so each read makes sure the
                // folder exists, under Documents by default.
                Directory.CreateDirectory(path);
                return path;
            }
            set { Set("CompleteDownloadPath", value); }
        }

        /// <summary>
        /// Where the .jobml files of the jobs are saved; created when missing.
        /// </summary>
        public static string JobsFolder
        {
            get
            {
                // There is no setter; by default the folder is under the user's roaming
                // application data.
                string path = (string)Get("JobsFolder",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Priterix", "Slinger", "Jobs"));
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
