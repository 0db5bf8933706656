// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: CrlClientOnline.
using System;
using System.Collections.Generic;
using System.Net;
using Org.BouncyCastle.X509;

namespace iTextSharp.text.pdf.security
{
    /// <summary>
    /// Downloads the CRLs named in the certificates' CRL distribution points. A certificate that
    /// names none gives no CRL; a CRL that cannot be downloaded is left out.
    /// </summary>
    public class CrlClientOnline : ICrlClient
    {
        private readonly List<string> urls = new List<string>();

        public CrlClientOnline(X509Certificate[] chain)
        {
            foreach (X509Certificate certificate in chain)
            {
                string url = CertificateUtil.GetCrlUrl(certificate);
                if (!string.IsNullOrEmpty(url) && !urls.Contains(url)) urls.Add(url);
            }
        }

        /// <summary>
        /// Gives the CRLs of the chain's URLs or, when the chain named none, of url or else the one
        /// named in checkCert; null when there is no URL at all.
        /// </summary>
        public ICollection<byte[]> GetEncoded(X509Certificate checkCert, string url)
        {
            if (checkCert == null) return null;
            List<string> toFetch = new List<string>(urls);
            if (toFetch.Count == 0)
            {
                if (string.IsNullOrEmpty(url)) url = CertificateUtil.GetCrlUrl(checkCert);
                if (string.IsNullOrEmpty(url)) return null;
                toFetch.Add(url);
            }

            List<byte[]> crls = new List<byte[]>();
            foreach (string crlUrl in toFetch)
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        crls.Add(client.DownloadData(crlUrl));
                    }
                }
                catch (Exception)
                {
                    // An unreachable CRL is left out of the signature.
                }
            }
            return crls;
        }
    }
}
