// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: an OcspClientBouncyCastle made with no arguments.
namespace iTextSharp.text.pdf
{
    /// <summary>
    /// Hides the package's OcspClientBouncyCastle, which needs the certificate, its issuer and a
    /// URL up front. The package's IOcspClient.GetEncoded takes no certificate, so a client made
    /// with no arguments has nothing to ask about: it never answers and the signature carries no
    /// OCSP response.
    /// </summary>
    public class OcspClientBouncyCastle : IOcspClient
    {
        public byte[] GetEncoded()
        {
            return null;
        }
    }
}
