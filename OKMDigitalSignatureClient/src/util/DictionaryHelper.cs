using System.IO;
using System.Text;

namespace com.quasato.util
{
    /// <summary>
    /// Texts of one language, read from lang\&lt;language&gt;.properties beside the program. A key
    /// with no text gives the key itself, which SignPDF relies on.
    /// </summary>
    public class DictionaryHelper
    {
        private AppHelper translations;

        public DictionaryHelper(string folder, string language)
        {
            string file = Path.Combine(folder, language + ".properties");
            if (!File.Exists(file))
            {
                file = Path.Combine(folder, "en.properties");
            }
            translations = new AppHelper(file, Encoding.UTF8);
        }

        public string getTranslation(string key)
        {
            string text = translations.getProperty(key);
            return text == string.Empty ? key : text;
        }
    }
}
