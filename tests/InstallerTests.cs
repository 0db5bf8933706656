/*
 * Calls the installer class and the autorun helper in this process, with an InstallContext that
 * carries targetdir as Windows Installer would, then checks the registry values they write and the
 * installer log under Documents\QuasaTo. Log checks look only at text added since a length taken
 * before the call, so entries from earlier runs do not count. The tests write under
 * HKEY_CLASSES_ROOT and HKEY_LOCAL_MACHINE.
 */
using Microsoft.Win32;
using ObsaLix;
using System.Collections;
using InstallContext = System.Configuration.Install.InstallContext;
using System.IO;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        private static string InstallerLog
        {
            get { return Path.Combine(TestSupport.Documents, "QuasaTo", "NORMETORDigitalSignature_installer.log"); }
        }

        private static long LogLength()
        {
            // A missing log counts as length 0, so on a first run its whole text is new.
            return File.Exists(InstallerLog) ? new FileInfo(InstallerLog).Length : 0;
        }

        private static string LogSince(long length)
        {
            // The byte length is used as a character index, which holds while the earlier log text
            // is single-byte characters.
            return File.ReadAllText(InstallerLog).Substring((int)length);
        }

        private static Installer NewInstaller(string targetdir)
        {
            Installer installer = new Installer();
            installer.Context = new InstallContext();
            // targetdir is left out when null, for uninstalling and for the failing install.
            if (targetdir != null) installer.Context.Parameters["targetdir"] = targetdir;
            return installer;
        }

        [Fact]
        public void InstallRegistersTheLinkSchemeAndUninstallRemovesIt()
        {
            long before = LogLength();
            // Windows Installer passes [TARGETDIR]\, which ends in two backslashes.
            NewInstaller(@"C:\Program Files\Security\\").Install(new Hashtable());
            // The doubled backslash of "C:\Program Files\Security\\" comes out single in the icon
            // and command paths below.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("okmsign"))
            {
                Assert.Equal("URL:Signature Protocol", key.GetValue(""));
                Assert.NotNull(key.GetValue("URL Protocol"));
                Assert.Equal(@"C:\Program Files\Security\SignatureListening.exe,1", key.OpenSubKey("DefaultIcon").GetValue(""));
                // The executable path is quoted and the link is passed as the quoted %1 argument.
                Assert.Equal("\"C:\\Program Files\\Security\\SignatureListening.exe\" \"%1\"", key.OpenSubKey(@"shell\open\command").GetValue(""));
            }
            Assert.True(new FileInfo(InstallerLog).Length > before);

            // Uninstall needs no targetdir.
            NewInstaller(null).Uninstall(new Hashtable());
            Assert.Null(Registry.ClassesRoot.OpenSubKey("okmsign"));
            // A scheme that is not there is left alone, with no error.
            before = LogLength();
            NewInstaller(null).Uninstall(new Hashtable());
            Assert.Contains("Uninstalling Finished.", LogSince(before));
            // Errors are logged with the "Installer (Uninstall)" prefix, so its absence shows the
            // missing key caused none.
            Assert.DoesNotContain("Installer (Uninstall)", LogSince(before));
        }

        [Fact]
        public void InstallWithoutTargetdirLogsTheErrorAndFails()
        {
            long before = LogLength();
            // Without targetdir the install fails with an InstallException, and an "Installer
            // (Install)" entry is logged in place of the finish line.
            Assert.Throws<System.Configuration.Install.InstallException>(() => NewInstaller(null).Install(new Hashtable()));
            Assert.Contains("Installer (Install)", LogSince(before));
            Assert.DoesNotContain("Install Finished.", LogSince(before));
        }

        [Fact]
        public void AddToStartupWritesTheClientUnderTheRunKey()
        {
            AutorunHelper.AddToStartup(@"C:\Program Files\Security\\");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                // The value points at the client in the same folder, with one backslash, and
                // starts it with -silent.
                Assert.Equal(@"C:\Program Files\Security\NORMETORDigitalSignatureClient.exe -silent", key.GetValue("NORMETORDigitalSignatureClient"));
            }
        }
    }
}
