/*
 * Loads server settings from config.xml when that file exists in the given folder, keeps them in
 * fields that the setters change, and writes them all back only through CreateConfigurationFile.
 * The registry constructor reads a folder from a registry value, adds the QuasaTo folder name and
 * passes the result to the path constructor.
 */
using Microsoft.Win32;
using System.IO;
using System.Xml.Linq;

namespace com.quasato.util
{
    /// <summary>
    /// The server configuration, kept in config.xml in the QuasaTo folder. Values not in the file
    /// start empty, the version as given and the language as English. Nothing is written until
    /// CreateConfigurationFile.
    /// </summary>
    public class ConfigXML
    {
        public const string CONFIG_FILE_NAME = "config.xml";
        public const string DEFAULT_LANGUAGE = "en";

        private string folder;
        private string host = string.Empty;
        private string user = string.Empty;
        private string password = string.Empty;
        private string version;
        private string language = DEFAULT_LANGUAGE;

        public ConfigXML(string folder, string version)
        {
            this.folder = folder;
            this.version = version;
            string file = Path.Combine(folder, CONFIG_FILE_NAME);
            if (File.Exists(file))
            {
                // A malformed file makes XDocument.Load throw, so the constructor fails instead of
                // keeping the defaults.
                XElement root = XDocument.Load(file).Root;
                // Casting a missing element to string gives null, so ?? keeps the default; an
                // element that is present but empty gives "" and replaces it.
                host = (string)root.Element("host") ?? host;
                user = (string)root.Element("user") ?? user;
                password = (string)root.Element("password") ?? password;
                this.version = (string)root.Element("version") ?? version;
                language = (string)root.Element("language") ?? language;
            }
        }

        /// <summary>
        /// The QuasaTo folder under the folder that the registry value names.
        /// </summary>
        public ConfigXML(RegistryKey key, string valueName, string version)
            : this(Path.Combine((string)key.GetValue(valueName), Program.DEFAULT_FOLDER_NAME), version)
        {
        }

        public string getHost() { return host; }
        public void setHost(string host) { this.host = host; }
        public string getUser() { return user; }
        public void setUser(string user) { this.user = user; }
        public string getPassword() { return password; }
        public void setPassword(string password) { this.password = password; }
        public string getVersion() { return version; }
        public void setVersion(string version) { this.version = version; }
        public string getLanguage() { return language; }
        /// <summary>
        /// Sets the same language field that getLanguage returns and CreateConfigurationFile
        /// writes.
        /// </summary>
        public void setOkmDigitalSignatureLanguage(string language) { this.language = language; }

        public void CreateConfigurationFile()
        {
            // CreateDirectory does nothing when the folder already exists, so saving works on a
            // first run and on later ones.
            Directory.CreateDirectory(folder);
            // Writes every field and replaces any earlier config.xml; the element names match what
            // the constructor reads, so values saved here load back unchanged.
            new XDocument(new XElement("configuration",
                new XElement("host", host),
                new XElement("user", user),
                new XElement("password", password),
                new XElement("version", version),
                new XElement("language", language))).Save(Path.Combine(folder, CONFIG_FILE_NAME));
        }
    }
}
