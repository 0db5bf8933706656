/*
 * Installer custom actions. On install, they register the okmsign URI scheme so that its links
 * open SignatureListening.exe from the install folder. On uninstall, they delete that scheme. Both
 * steps log their progress through LogHelper. An install failure is rethrown so the setup fails,
 * while an uninstall failure is only logged so removal can finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;

namespace ObsaLix
{
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;

        public override void Install(System.Collections.IDictionary stateSaver)
        {

            base.Install(stateSaver);

            LogHelper.Log("Install Started.");

            try
            {
                // The targetdir parameter must be passed to the custom action; when it is missing,
                // or the registration fails, the error is logged and the install fails.
                RegisterKeyHelper.RegisterUriScheme(Context.Parameters["targetdir"].ToString(), "okmsign", "SignatureListening", "Signature Protocol");

            }
            catch (Exception ex)
            {
                LogError("Installer (Install): ", ex.Message, ex);
                // Wrapping the error in InstallException tells the install framework the step
                // failed, so it can roll back.
                throw new InstallException(ex.Message, ex);
            }

            LogHelper.Log("Install Finished.");
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {

            base.Uninstall(savedState);
            LogHelper.Log("Uninstalling Application...");
            try
            {
                RegisterKeyHelper.RemoveUriScheme("okmsign");

            }
            catch (Exception ex)
            {
                // Not rethrown, so a missing or broken scheme key does not stop the uninstall.
                LogError("Installer (Uninstall): ", ex.Message, ex);
            }
            LogHelper.Log("Uninstalling Finished.");
        }
        private static void LogError(string exceptionSource, string message, Exception innerException)
        {

            // Passing the exception object itself adds its type, message and stack trace through
            // ToString.
            string msg = string.Format("Source: {0}\nMessage: {1}\nInnerException: {2}", exceptionSource, message, innerException);

            LogHelper.Log(msg);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
