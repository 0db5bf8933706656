using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

using OKMRest.Filter;
using com.quasato.sdk4csharp.exception;
using com.quasato.sdk4csharp.impl;
using com.quasato.sdk4csharp.util;
using com.quasato.util;

namespace SignatureListening
{
  class Program
  {

    private static string REGISTRY_KEY = "Personal";
    private static string CONFIG_FILE_PATH = string.Empty;
    private static RegistryKey myDocumentskey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders\");
    private const string DEFAULT_QUASATO_FOLDER = "QuasaTo";
    private const string DEFAULT_SCANSTATION_FOLDER = "OKMScanStation";
    private static string ROOT_FOLDER;
    public static string property_okm_folder_path;
    public static string appPath;
    public static Encoding iso_8859_1 = Encoding.GetEncoding("iso-8859-1");
    public static OKMWebservices ws;

    private static string uuid;

    static void Main(string[] args)
    {
      try
      {
        appPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
        // Gets the QuasaTo folder path from the app.properties file
        property_okm_folder_path = getAppProperty("okm.folder.path");
        if (property_okm_folder_path != null && property_okm_folder_path != String.Empty)
        {
          ROOT_FOLDER = Path.Combine(property_okm_folder_path, DEFAULT_QUASATO_FOLDER, DEFAULT_SCANSTATION_FOLDER);
          CONFIG_FILE_PATH = Path.Combine(property_okm_folder_path, DEFAULT_QUASATO_FOLDER);
        }
        else
        {
          // The registry value may hold unexpanded variables such as %USERPROFILE%, which
          // Path.Combine does not expand.
          ROOT_FOLDER = Path.Combine((string)myDocumentskey.GetValue(REGISTRY_KEY), DEFAULT_QUASATO_FOLDER, DEFAULT_SCANSTATION_FOLDER);
          CONFIG_FILE_PATH = Path.Combine((string)myDocumentskey.GetValue(REGISTRY_KEY), DEFAULT_QUASATO_FOLDER);
        }

        // The log folder must exist before the logger is pointed at it, which is why this runs
        // ahead of the logger setup.
        if (!Directory.Exists(CONFIG_FILE_PATH))
        {
          Directory.CreateDirectory(CONFIG_FILE_PATH);
        }
        // Logger configuration
        Logger.Instance.changeLogPath(CONFIG_FILE_PATH);
        Logger.Instance.changeLogName("SignatureListening");
        Logger.Instance.changeLogLevel(3);
        Logger.Instance.enableMessageBox(true);

        if (!Directory.Exists(ROOT_FOLDER))
        {
          Directory.CreateDirectory(ROOT_FOLDER);
        }

        // If we are opening the application by double clicking it, we need to send a parameter in the arguments
        // e.g.: OKMDigitalSignature.exe args[0]
        if (args.Length == 1)
        {

          // Decode the URI to get the parameters (UUID of the document)
          string decodedURI = Uri.UnescapeDataString(args[0]);
          // Throws on a malformed link; the outer catch shows the message to the user.
          Uri uri = new Uri(decodedURI);

          if (uri.Scheme.Equals("okmsign"))
          {

            Logger.Instance.info("Program (Main):  Uri.Scheme= " + uri.Scheme);
            // Query starts with '?', which TrimStart drops; a link with no query gives no uuid
            // parameter and uuid stays null.
            string[] parameters = uri.Query.TrimStart('?').Split('&');
            foreach (string parameter in parameters)
            {
              if (parameter.StartsWith("uuid="))
              {
                // Only %20 is restored here because the whole link was already unescaped once
                // before parsing; a later uuid= parameter overwrites an earlier one.
                uuid = parameter.Substring(5).Replace("%20", " ");
              }
            }
            Logger.Instance.info("Program (Main): Uuid= " + uuid);

            // Consider the case where there are already other icons opened of the signature application e.g.
            // you select 3 pdf documents and open 3 separated processes of the signature app. It will
            // result in an error and they will have to close all the processes opened for the
            // OKMDigitalSignatureClient.exe

            if (!appIsRunning("OKMDigitalSignatureClient"))
            {
              openApp("OKMDigitalSignatureClient.exe", uuid);
            }
            else
            {
              Logger.Instance.enableMessageBox(true);
              Logger.Instance.error("Program (appIsRunning): The signature application has several processes open, please close them all and try again.");
              // Message boxes are turned off again so later info logging stays silent.
              Logger.Instance.enableMessageBox(false);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.enableMessageBox(true);
        Logger.Instance.error(ex.Message);
        Logger.Instance.enableMessageBox(false);
      }
    }


    /// <summary>
    /// AppIsRunning
    /// </summary>
    static bool appIsRunning(string appName)
    {
      // Process name is matched without the .exe extension.
      System.Diagnostics.Process[] localByName = System.Diagnostics.Process.GetProcessesByName(appName);
      if (localByName.Length == 0)
      {
        return false;
      }

      return true;

    }

    /// <summary>
    /// openApp (executing the application)
    /// </summary>
    static void openApp(string app, string arguments)
    {

      try
      {
        Logger.Instance.info("Program (openApp): " + app);

        string sPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), app);

        // Starting a process based on the parameters we have given
        // First parameter: name of the executable
        // Second parameter: arguments (uuid)
        System.Diagnostics.Process.Start(sPath, quoteArgument(arguments));

        Logger.Instance.info("Program (running): App= " + sPath);
      }
      catch (Exception ex)
      { Logger.Instance.enableMessageBox(true); Logger.Instance.error("Program (openApp):", ex); Logger.Instance.enableMessageBox(false); }
    }

    /// <summary>
    /// quoteArgument (passes the value to the started process as a single argument)
    /// </summary>
    private static string quoteArgument(string value)
    {
      // Null or empty input is returned as is, so the client is started with no argument rather
      // than an empty quoted one.
      if (string.IsNullOrEmpty(value))
      {
        return value;
      }

      StringBuilder sb = new StringBuilder("\"");
      int backslashes = 0;
      foreach (char c in value)
      {
        if (c == '\\')
        {
          backslashes++;
          continue;
        }
        if (c == '"')
        {
          // A quote needs each preceding backslash doubled plus one more escaping the quote
          // itself, e.g. a\"b becomes a\\\"b inside the quotes.
          sb.Append('\\', backslashes * 2 + 1);
          sb.Append('"');
        }
        else
        {
          // Backslashes not followed by a quote are literal to the command-line parser and pass
          // through unchanged.
          sb.Append('\\', backslashes);
          sb.Append(c);
        }
        backslashes = 0;
      }
      // Trailing backslashes are doubled so the closing quote is not read as escaped, e.g. C:\dir\
      // becomes "C:\dir\\".
      sb.Append('\\', backslashes * 2);
      sb.Append('"');
      return sb.ToString();
    }

    /// <summary>
    /// getAppProperty (getting the value from the app.properties)
    /// </summary>
    static string getAppProperty(string property)
    {

      try
      {
        string appProperties = appPath + "\\app.properties";
        AppHelper acceso_propiedades = new AppHelper(appProperties, iso_8859_1);

        return acceso_propiedades.getProperty(property);
      }
      catch (Exception)
      {

        // Any failure reading app.properties yields an empty string, which makes Main fall back to
        // the user's documents folder.
        return string.Empty;
      }
    }

  }
}
