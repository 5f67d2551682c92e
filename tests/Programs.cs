using System;
using System.Diagnostics;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the built programs in bin/ as a user does.</summary>
    static class Programs
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        public static string InBin(string file)
        {
            return Path.Combine(Bin, file);
        }

        public static Process Start(string exe, string arguments)
        {
            var info = new ProcessStartInfo("mono", "\"" + InBin(exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Bin
            };
            return Process.Start(info);
        }

        public static string Run(string exe, string arguments)
        {
            using (Process process = Start(exe, arguments))
            {
                string output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(60000))
                    throw new TimeoutException(exe + " " + arguments);
                return output;
            }
        }

        public static string TempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "slinger-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
