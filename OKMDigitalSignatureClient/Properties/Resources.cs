/*
 * Serves the program's menu and button images from the embedded resource set through one
 * ResourceManager, created on first use. Each image property looks its name up again on every
 * read, using the culture held in Culture.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace OKMDigitalSignatureClient.Properties
{
    /// <summary>
    /// The menu and button images of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    // The base name must match the embedded resource set's full name, or every
                    // lookup throws once it is made.
                    resourceMan = new ResourceManager("OKMDigitalSignatureClient.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// A missing name gives null, since casting null to Bitmap yields null; an object of
        /// another type makes the cast throw. A null Culture means the current UI culture is used.
        /// </summary>
        private static Bitmap image(string name)
        {
            return (Bitmap)ResourceManager.GetObject(name, Culture);
        }

        internal static Bitmap config { get { return image("config"); } }
        internal static Bitmap signature { get { return image("signature"); } }
        internal static Bitmap search { get { return image("search"); } }
        internal static Bitmap exit { get { return image("exit"); } }
        internal static Bitmap information { get { return image("information"); } }
        internal static Bitmap documentation { get { return image("documentation"); } }
        internal static Bitmap log_file { get { return image("log_file"); } }
        internal static Bitmap help { get { return image("help"); } }
    }
}
