using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the built programs as a user does, from a copy of the test output folder whose
    /// app.properties moves the QuasaTo folder into a temporary home.
    /// </summary>
    static class TestSupport
    {
        public static string Documents
        {
            get { return (string)Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders\").GetValue("Personal"); }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sectest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A copy of the programs in a new folder; returns it, and the home for okm.folder.path.
        /// </summary>
        public static string CopyPrograms(out string home)
        {
            string app = NewFolder();
            string source = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(source).Where(f => f.EndsWith(".exe") || f.EndsWith(".dll") || f.EndsWith(".config")))
            {
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }
            Directory.CreateDirectory(Path.Combine(app, "lang"));
            foreach (string file in Directory.GetFiles(Path.Combine(source, "lang")))
            {
                File.Copy(file, Path.Combine(app, "lang", Path.GetFileName(file)));
            }
            home = NewFolder();
            File.WriteAllText(Path.Combine(app, "app.properties"), "okm.folder.path=" + home + "\n");
            return app;
        }

        public static Process Start(string exe, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false };
            return Process.Start(info);
        }

        /// <summary>
        /// Waits until the file holds the text; returns the file's text.
        /// </summary>
        public static string WaitFor(string file, string text, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (File.Exists(file))
                {
                    string content = File.ReadAllText(file);
                    if (content.Contains(text)) return content;
                }
                Thread.Sleep(200);
            }
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        /// <summary>
        /// Ends every process started from the folder.
        /// </summary>
        public static void KillAll(string folder)
        {
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid)) continue;
                try
                {
                    if (File.ReadAllText(Path.Combine(dir, "cmdline")).Contains(folder)) Process.GetProcessById(pid).Kill();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
