using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.quasato.util
{
    /// <summary>
    /// Reads a key=value properties file. Lines starting with # or ! are comments. A key that the
    /// file does not hold gives an empty string. A missing file throws when the helper is made.
    /// </summary>
    public class AppHelper
    {
        private Dictionary<string, string> properties = new Dictionary<string, string>();

        public AppHelper(string path, Encoding encoding)
        {
            foreach (string line in File.ReadAllLines(path, encoding))
            {
                string text = line.Trim();
                int separator = text.IndexOf('=');
                if (text.StartsWith("#") || text.StartsWith("!") || separator <= 0) continue;
                properties[text.Substring(0, separator).Trim()] = text.Substring(separator + 1).Trim();
            }
        }

        public string getProperty(string key)
        {
            string value;
            return properties.TryGetValue(key, out value) ? value : string.Empty;
        }
    }
}
