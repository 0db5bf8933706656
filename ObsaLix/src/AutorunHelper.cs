/*
 * Registers the signature client to start at each logon through the machine-wide Run key, launched
 * with -silent.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace ObsaLix
{
    public class AutorunHelper
    {
        public static void AddToStartup(string path)
        {
            LogHelper.Log("Adding NORMETORScan to Startup");
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
            // Drops the character just before the last backslash, so C:\App\\ becomes C:\App\.
            path = path.Remove(path.LastIndexOf("\\") - 1, 1);
            LogHelper.Log("Targetdir= " + path);

            key.SetValue("NORMETORDigitalSignatureClient", path+ @"NORMETORDigitalSignatureClient.exe -silent", RegistryValueKind.String);
            key.Close();

        }
    }
}
