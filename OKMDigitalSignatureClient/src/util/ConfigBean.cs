/*
 * Plain settings holder; every string starts empty and Version starts at zero, so no property
 * begins null.
 */
namespace com.quasato.util
{
    public class ConfigBean
    {
        public string Host { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public int Version { get; set; }
        public string Language { get; set; } = string.Empty;
        public string OKMDigitalSignatureLanguage { get; set; } = string.Empty;
    }
}
