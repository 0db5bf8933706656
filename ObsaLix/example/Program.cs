using System;
using System.Collections;
using System.Configuration.Install;

namespace ObsaLix.Example
{
    /// <summary>
    /// Does Windows Installer's part for the custom action: sets the targetdir parameter and calls
    /// Install or Uninstall, or adds the client to the start-up programs.
    /// InstallerExample.exe install|uninstall|startup [targetdir]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("InstallerExample.exe install|uninstall|startup [targetdir]");
                return 1;
            }
            Installer installer = new Installer();
            installer.Context = new InstallContext();
            if (args.Length > 1)
            {
                installer.Context.Parameters["targetdir"] = args[1];
            }
            switch (args[0])
            {
                case "install":
                    installer.Install(new Hashtable());
                    break;
                case "uninstall":
                    installer.Uninstall(new Hashtable());
                    break;
                case "startup":
                    AutorunHelper.AddToStartup(args[1]);
                    break;
            }
            return 0;
        }
    }
}
