/*
 * Holds the user's signature options as per-user application settings, reached through the one
 * synchronized Default instance. Each property reads and writes the base class's indexer under its
 * own name. The attribute strings are the values used until the user saves others.
 */
using System.Configuration;

namespace OKMDigitalSignatureClient.Properties
{
    /// <summary>
    /// The signature settings, kept per user. The defaults sign at once: no preview, a visible
    /// signature at the bottom right of the first page, no watermark.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its settings can be read and written from more than
        /// one thread.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Each getter casts the stored object straight to the property type, so a stored value of
        /// another type throws InvalidCastException instead of being converted.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool show_preview { get { return (bool)this["show_preview"]; } set { this["show_preview"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool show_signature { get { return (bool)this["show_signature"]; } set { this["show_signature"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int sign_page { get { return (int)this["sign_page"]; } set { this["sign_page"] = value; } }

        /// <summary>
        /// Position and size are kept as strings, so a setting may hold an expression over named
        /// values, like this default, rather than a plain number.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("PAGE_WIDTH-SIGN_WIDTH-36")]
        public string sign_expr_x { get { return (string)this["sign_expr_x"]; } set { this["sign_expr_x"] = value; } }

        [UserScopedSetting, DefaultSettingValue("36")]
        public string sign_expr_y { get { return (string)this["sign_expr_y"]; } set { this["sign_expr_y"] = value; } }

        [UserScopedSetting, DefaultSettingValue("200")]
        public string sign_width { get { return (string)this["sign_width"]; } set { this["sign_width"] = value; } }

        [UserScopedSetting, DefaultSettingValue("80")]
        public string sign_height { get { return (string)this["sign_height"]; } set { this["sign_height"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool watermark_enable { get { return (bool)this["watermark_enable"]; } set { this["watermark_enable"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string watermark_image { get { return (string)this["watermark_image"]; } set { this["watermark_image"] = value; } }

        /// <summary>
        /// Opacity and scale are floats, while the position and size settings are strings.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0.5")]
        public float watermark_opacity { get { return (float)this["watermark_opacity"]; } set { this["watermark_opacity"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1")]
        public float watermark_scale { get { return (float)this["watermark_scale"]; } set { this["watermark_scale"] = value; } }
    }
}
