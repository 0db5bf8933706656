// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: PdfName's upper-case constants (the package spells them AdobePpkms, AdbePkcs7Detached, Contents).
namespace iTextSharp.text.pdf
{
    /// <summary>Static extension properties (C# 14), so that PdfName.CONTENTS and the like resolve.</summary>
    public static class PdfNameExtensions
    {
        extension(PdfName)
        {
            public static PdfName ADOBE_PPKMS => PdfName.AdobePpkms;

            public static PdfName ADBE_PKCS7_DETACHED => PdfName.AdbePkcs7Detached;

            public static PdfName CONTENTS => PdfName.Contents;
        }
    }
}
