// Stand-in for what every Windows machine's registry holds and the programs read: Mono keeps its
// registry in files, so this seed writes those values once (see README).
using System;
using System.IO;
using Microsoft.Win32;

namespace RegistrySeed
{
    class Program
    {
        /// <summary>
        /// RegistrySeed.exe [documents folder]: the folder defaults to ~/Documents and is created.
        /// </summary>
        static void Main(string[] args)
        {
            string documents = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents");
            Directory.CreateDirectory(documents);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders"))
            {
                key.SetValue("Personal", documents, RegistryValueKind.ExpandString);
            }
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Close();
            // The PDF viewer's registration; the viewer itself is the AcroPDF stand-in control.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe"))
            {
                key.SetValue("", "AcroRd32.exe");
            }
            Console.WriteLine("Personal = " + documents);
        }
    }
}
