using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using com.quasato.bean;

namespace com.quasato.signature
{
    /// <summary>
    /// Lists and finds the signing certificates of the current user's personal store
    /// (CurrentUser\My). Only certificates that have a private key are taken.
    /// </summary>
    static class LogicalCertificateStore
    {
        /// <summary>
        /// The certificates with a private key, by simple name and serial number.
        /// </summary>
        public static List<Certificate> getCertificatesList
        {
            get
            {
                List<Certificate> certificates = new List<Certificate>();
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    foreach (X509Certificate2 certificate in store.Certificates)
                    {
                        if (!certificate.HasPrivateKey) continue;
                        Certificate item = new Certificate();
                        item.certificateName = certificate.GetNameInfo(X509NameType.SimpleName, false);
                        item.serialNumber = certificate.SerialNumber;
                        certificates.Add(item);
                    }
                }
                finally
                {
                    store.Close();
                }
                return certificates;
            }
        }

        /// <summary>
        /// Finds again in the store the certificate with a private key whose simple name and serial
        /// number are those given.
        /// </summary>
        /// <param name="certificate">The name and serial number, as listed by getCertificatesList</param>
        /// <returns>The certificate, or null when the store holds none that matches</returns>
        public static X509Certificate2 getCertificateByNameAndSerialNumber(Certificate certificate)
        {
            if (certificate == null) return null;

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 candidate in store.Certificates)
                {
                    if (candidate.HasPrivateKey
                        && string.Equals(candidate.GetNameInfo(X509NameType.SimpleName, false), certificate.certificateName)
                        && string.Equals(candidate.SerialNumber, certificate.serialNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        return candidate;
                    }
                }
            }
            finally
            {
                store.Close();
            }
            return null;
        }
    }
}
