/*
 * Starts the signing client. It takes an optional document id from the command line and picks the
 * working folder from app.properties, or else from the user's Documents folder, and points the log
 * there. It then builds the texts, the server connection, the sign manager and the main window, in
 * that order, and runs the window. The static fields are shared state that the forms read
 * directly. reload swaps the dictionary and web service after logging out of the old session.
 */
using com.quasato.gui.form;
using com.quasato.logic;
using com.quasato.sdk4csharp.impl;
using com.quasato.util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace com.quasato
{
    static class Program
    {
        public static MainForm mainForm;
        public static DictionaryHelper dictionary;
        public static SignManager signManager;
        public static OKMWebservices okmWebservice;
        /// <summary>
        /// Opened read-only when the class is first used; start reads its Personal value, and
        /// getConfigXML hands the key itself to ConfigXML.
        /// </summary>
        public static RegistryKey myDocumentskey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders\");
        public const string REGISTRY_KEY_PERSONAL = "Personal";
        public const string DEFAULT_FOLDER_NAME = "QuasaTo";
        public const string OKM_VERSION = "1";
        public static string property_okm_folder_path = string.Empty;
        /// <summary>
        /// The document to sign, when the program is started with one argument (the listener does).
        /// </summary>
        public static string uuid = string.Empty;
        /// <summary>
        /// The QuasaTo folder, which holds DigitalSignature.log and config.xml.
        /// </summary>
        public static string path;

        /// <summary>
        /// OKMDigitalSignatureClient.exe [uuid]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            start(args);
            Application.Run(mainForm);
        }

        /// <summary>
        /// Sets up the log, the texts, the server connection, the sign manager and the main form.
        /// </summary>
        public static void start(string[] args)
        {
            // Zero arguments or several both leave uuid empty; only exactly one argument is taken
            // as the document id.
            uuid = args.Length == 1 ? args[0] : string.Empty;
            // Any failure to read app.properties, such as a missing file, falls back to the
            // registry folder.
            try
            {
                // Read as ISO-8859-1 from the executable's own folder; only the okm.folder.path
                // key is used.
                property_okm_folder_path = new AppHelper(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.properties"), Encoding.GetEncoding("iso-8859-1")).getProperty("okm.folder.path");
            }
            catch (Exception)
            {
                property_okm_folder_path = string.Empty;
            }
            // Example: with okm.folder.path set to D:\data, the folder is D:\data plus
            // DEFAULT_FOLDER_NAME; with it unset, the registry's Personal value takes its place.
            path = Path.Combine(property_okm_folder_path != string.Empty ? property_okm_folder_path : (string)myDocumentskey.GetValue(REGISTRY_KEY_PERSONAL), DEFAULT_FOLDER_NAME);
            // Created before the logger is pointed at it; an existing folder is left as it is.
            Directory.CreateDirectory(path);
            Logger.Instance.changeLogPath(path);
            Logger.Instance.changeLogName("DigitalSignature");
            Logger.Instance.changeLogLevel(3);
            Logger.Instance.enableMessageBox(false);
            Logger.Instance.info("Program (start): uuid= " + uuid);
            // connect must run before MainForm is built, since the form is given the dictionary
            // that connect sets.
            connect();
            signManager = new SignManager();
            mainForm = new MainForm(dictionary);
        }

        private static void connect()
        {
            ConfigBean configBean = getActualConfigBean();
            // OKMDigitalSignatureLanguage picks the texts from the lang folder beside the
            // executable.
            dictionary = new DictionaryHelper(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang"), configBean.OKMDigitalSignatureLanguage);
            okmWebservice = new OKMWebservices(configBean.Host, configBean.User, configBean.Password);
        }

        private static ConfigXML getConfigXML()
        {
            // Makes the same choice between the app.properties folder and the registry as start
            // does for path.
            if (property_okm_folder_path != string.Empty)
            {
                return new ConfigXML(Path.Combine(property_okm_folder_path, DEFAULT_FOLDER_NAME), OKM_VERSION);
            }
            return new ConfigXML(myDocumentskey, REGISTRY_KEY_PERSONAL, OKM_VERSION);
        }

        public static ConfigBean getActualConfigBean()
        {
            // The configuration is read anew on each call, so values written since the last call
            // are picked up.
            ConfigXML conf = getConfigXML();
            ConfigBean configBean = new ConfigBean();
            configBean.Host = conf.getHost();
            configBean.User = conf.getUser();
            configBean.Password = conf.getPassword();
            configBean.Version = int.Parse(conf.getVersion());
            configBean.Language = conf.getLanguage();
            // Both language fields get the same configured value.
            configBean.OKMDigitalSignatureLanguage = conf.getLanguage();
            return configBean;
        }

        public static List<ComboboxItem> getLanguages()
        {
            // These Value codes are what ConfigurationForm compares with
            // OKMDigitalSignatureLanguage and saves back.
            return new List<ComboboxItem>() {
                new ComboboxItem { Text = "English", Value = "en" },
                new ComboboxItem { Text = "Español", Value = "es" }
            };
        }

        /// <summary>
        /// Takes up the saved configuration: new texts and a new server connection.
        /// </summary>
        public static void reload()
        {
            // The old session is closed before connect replaces okmWebservice, and the form
            // reloads last so it sees the new dictionary and service.
            logout();
            connect();
            mainForm.reload();
        }

        public static void logout()
        {
            // A failed logout is only logged, so reload still goes on to connect again.
            try
            {
                okmWebservice.logout();
                Logger.Instance.info("Program (logout)");
            }
            catch (Exception ex)
            {
                Logger.Instance.error("Program (logout):", ex);
            }
        }

        public static bool adobeReaderItsInstalled()
        {
            // True only when the App Paths key named here exists under LocalMachine; the key is
            // disposed at once.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe"))
            {
                return key != null;
            }
        }
    }
}
