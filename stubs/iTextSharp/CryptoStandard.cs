// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: CryptoStandard.CMS (the package spells it Cms).
namespace iTextSharp.text.pdf.security
{
    /// <summary>
    /// The CMS flavour of a signature. This declaration hides the package's own enum of the same
    /// name (warning CS0436), so MakeSignature.SignDetached is declared in source as well.
    /// </summary>
    public enum CryptoStandard
    {
        CMS,
        CADES
    }
}
