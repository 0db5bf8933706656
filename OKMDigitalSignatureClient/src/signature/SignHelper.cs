using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace com.quasato.signature
{
    /// <summary>
    /// Builds PKCS#7 signatures with the certificate's private key.
    /// </summary>
    static class SignHelper
    {
        /// <summary>
        /// Signs the message (SignPDF.signDocument passes the document's signed ranges) as CMS
        /// SignedData with a SHA-256 digest, identifying the signer by issuer and serial number.
        /// </summary>
        /// <param name="hash">The content to sign</param>
        /// <param name="certificate">The certificate, with its private key</param>
        /// <param name="detached">Whether the content is left out of the signature</param>
        /// <returns>The encoded PKCS#7 signature</returns>
        public static byte[] signMessage(byte[] hash, X509Certificate2 certificate, bool detached)
        {
            ContentInfo content = new ContentInfo(hash);
            SignedCms signedCms = new SignedCms(content, detached);
            CmsSigner signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificate);
            signer.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1");
            signedCms.ComputeSignature(signer, false);
            return signedCms.Encode();
        }
    }
}
