// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: PdfContentByte.SetRGBColorStroke (the package spells it SetRgbColorStroke).
namespace iTextSharp.text.pdf
{
    public static class PdfContentByteExtensions
    {
        public static void SetRGBColorStroke(this PdfContentByte content, int red, int green, int blue)
        {
            content.SetRgbColorStroke(red, green, blue);
        }
    }
}
