// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: PdfSignatureAppearance.PreClose(Dictionary) and GetRangeStream().
using System.Collections.Generic;
using System.IO;
using System.util;

namespace iTextSharp.text.pdf
{
    public static class PdfSignatureAppearanceExtensions
    {
        /// <summary>The package's PreClose, which takes its own dictionary type.</summary>
        public static void PreClose(this PdfSignatureAppearance appearance, Dictionary<PdfName, int> exclusionSizes)
        {
            appearance.PreClose(new NullValueDictionary<PdfName, int>(exclusionSizes));
        }

        /// <summary>The package's RangeStream property.</summary>
        public static Stream GetRangeStream(this PdfSignatureAppearance appearance)
        {
            return appearance.RangeStream;
        }
    }
}
