/*
 * Creates and removes a custom URI scheme under HKEY_CLASSES_ROOT, so that clicking such a link
 * starts an executable in the install folder with the link as its argument. The three-argument
 * overload names the executable after the scheme, and the four-argument overload takes a separate
 * app name.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace ObsaLix
{
    public static class RegisterKeyHelper
    {
        public static void RegisterUriScheme(string path, string UriScheme, string FriendlyName )
        {
            LogHelper.Log("Register Uri Scheme");
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(UriScheme))
            {
                // Removes the character just before the last backslash, so C:\App\\ becomes
                // C:\App\. A path with no backslash makes Remove throw.
                path = path.Remove(path.LastIndexOf("\\") - 1, 1);

                key.SetValue("", "URL:" + FriendlyName);
                // Windows treats this key as a URI scheme because the URL Protocol value is
                // present.
                key.SetValue("URL Protocol", "\"\"");

                using (RegistryKey defaultIcon = key.CreateSubKey("DefaultIcon"))
                {
                    // The icon index 1 refers to the second icon resource in the executable.
                    defaultIcon.SetValue("", path + UriScheme + ".exe,1");
                }

                using (RegistryKey commandKey = key.CreateSubKey(@"shell\open\command"))
                {
                    // %1 is replaced by the whole clicked URI and is quoted so that spaces
                    // survive.
                    commandKey.SetValue("", "\"" +path+UriScheme + ".exe\" \"%1\"");

                }
                LogHelper.Log("Key registered= "+ key.ToString());
            }

        }

        public static void RegisterUriScheme(string path, string UriScheme, string appName, string FriendlyName)
        {
            LogHelper.Log("Register Uri Scheme");
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(UriScheme))
            {
                path = path.Remove(path.LastIndexOf("\\") - 1, 1);

                key.SetValue("", "URL:" + FriendlyName);
                key.SetValue("URL Protocol", "\"\"");

                using (RegistryKey defaultIcon = key.CreateSubKey("DefaultIcon"))
                {
                    defaultIcon.SetValue("", path + appName + ".exe,1");
                }

                using (RegistryKey commandKey = key.CreateSubKey(@"shell\open\command"))
                {
                    commandKey.SetValue("", "\"" + path + appName + ".exe\" \"%1\"");

                }
                LogHelper.Log("Key registered= " + key.ToString());
            }

        }

        public static void RemoveUriScheme(string UriScheme)
        {
            LogHelper.Log("Remove Uri Scheme");
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(UriScheme, true))
            {
                // The delete only runs when the scheme key exists, so removing an absent scheme
                // does nothing.
                if (key != null)
                {
                    Registry.ClassesRoot.DeleteSubKeyTree(UriScheme);
                }
            }
        }
    }
}
