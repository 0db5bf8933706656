/*
 * Appends timestamped lines to an installer log in a QuasaTo folder under the user's Documents
 * folder, read from the Personal value of a key opened once per type.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace ObsaLix
{
    public static class LogHelper
    {
        public static RegistryKey myDocumentskey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders\");
        

        public static void Log(string msg)
        {
            string path = (string)myDocumentskey.GetValue("Personal") + @"\QuasaTo\NORMETORDigitalSignature_installer.log";

            // StreamWriter does not create missing directories, so the folder is created on first
            // use.
            if (!Directory.Exists((string)myDocumentskey.GetValue("Personal") + @"\QuasaTo"))
            {
                Directory.CreateDirectory((string)myDocumentskey.GetValue("Personal") + @"\QuasaTo");
            }

            using (StreamWriter w = new StreamWriter(path, append: true))
            {
                w.Write(string.Format("{0} - {1}\n", DateTime.Now, msg));
                w.Flush();
            }
        }
    }
}
