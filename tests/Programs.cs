/*
 * Shared helpers that launch the built programs under mono from bin with their standard output
 * captured, poll for conditions, and hand out free ports and unique temp folders. DirectoryFixture
 * makes sure a directory server answers at DirectoryUrl. It starts directory.exe only if nothing
 * responds and later kills only a process it started itself. DirectoryCollection attaches that
 * fixture to the "directory" test collection, so one instance serves every class in that
 * collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the built programs in bin/ as a user does.</summary>
    static class Programs
    {
        /// <summary>
        /// Two folders above the test output folder, then bin.
        /// </summary>
        public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        public static string InBin(string file)
        {
            return Path.Combine(Bin, file);
        }

        public static Process Start(string exe, string arguments)
        {
            // The program path is quoted so a Bin path with spaces still works; the arguments are
            // passed exactly as given.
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
                // Output is read to the end before waiting, because a child blocked on a full pipe
                // would never exit. If the process has not exited after 60000 ms, the call throws.
                string output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(60000))
                    throw new TimeoutException(exe + " " + arguments);
                return output;
            }
        }

        public const string DirectoryUrl = "http://localhost:8780/";

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read back and released for the
            // caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            var clock = Stopwatch.StartNew();
            // The condition is checked every 200 ms, and one still false after the given seconds
            // (60 by default) throws TimeoutException.
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException();
                Thread.Sleep(200);
            }
        }

        public static string TempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "slinger-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>Starts the directory stand-in as the README does, unless it already runs, and stops it after.</summary>
    public class DirectoryFixture : IDisposable
    {
        readonly Process directory;

        public DirectoryFixture()
        {
            try
            {
                new WebClient().DownloadData(Programs.DirectoryUrl + "nothing");
            }
            catch (WebException e) when (e.Response == null)
            {
                // A WebException with no response means no server answered. So directory.exe is
                // started on 8780, and the test waits for the first line it prints before going
                // on.
                directory = Programs.Start("directory.exe", "8780");
                directory.StandardOutput.ReadLine();
            }
            catch (WebException)
            {
            }
        }

        /// <summary>
        /// Any HTTP answer, such as 404 for /nothing, means a server already runs, so directory
        /// stays null and nothing is killed here.
        /// </summary>
        public void Dispose()
        {
            if (directory != null) directory.Kill();
        }
    }

    [CollectionDefinition("directory")]
    public class DirectoryCollection : ICollectionFixture<DirectoryFixture>
    {
    }
}
