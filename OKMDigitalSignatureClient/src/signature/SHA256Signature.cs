using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using iTextSharp.text.pdf.security;

namespace com.quasato.signature
{
    /// <summary>
    /// Signs with the RSA private key of a certificate, hashing with SHA-256 (PKCS#1 v1.5).
    /// </summary>
    class SHA256Signature : IExternalSignature
    {
        private X509Certificate2 certificate;

        public SHA256Signature(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }

        public string GetHashAlgorithm()
        {
            return "SHA-256";
        }

        public string GetEncryptionAlgorithm()
        {
            return "RSA";
        }

        /// <summary>
        /// Hashes the message with SHA-256 and signs the hash with the certificate's private key.
        /// </summary>
        /// <param name="message">The bytes to sign (the authenticated attributes)</param>
        /// <returns>The PKCS#1 signature</returns>
        public byte[] Sign(byte[] message)
        {
            RSA rsa = certificate.GetRSAPrivateKey();
            if (rsa == null)
                throw new CryptographicException("The certificate has no RSA private key.");
            return rsa.SignData(message, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}
