// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: CertificateInfo.GetSubjectFields.
using Org.BouncyCastle.X509;

namespace iTextSharp.text.pdf.security
{
    /// <summary>Reads the subject of a certificate through the package's PdfPkcs7.</summary>
    public static class CertificateInfo
    {
        public static X509Name GetSubjectFields(X509Certificate cert)
        {
            return new X509Name(PdfPkcs7.GetSubjectFields(cert));
        }

        /// <summary>The fields of a distinguished name, by short name (CN, O, C, OU...).</summary>
        public class X509Name
        {
            private readonly PdfPkcs7.X509Name name;

            public X509Name(PdfPkcs7.X509Name name)
            {
                this.name = name;
            }

            /// <summary>The first value of the field, or null when the name has none.</summary>
            public string GetField(string field)
            {
                return name.GetField(field);
            }
        }
    }
}
