// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: MakeSignature.SignDetached taking the source CryptoStandard.
using System;
using System.Collections.Generic;
using System.IO;
using System.util;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.X509;

namespace iTextSharp.text.pdf.security
{
    /// <summary>
    /// Signs a document detached (adbe.pkcs7.detached) with the package's PdfPkcs7. It hides the
    /// package's MakeSignature, whose SignDetached takes the package's CryptoStandard.
    /// </summary>
    public static class MakeSignature
    {
        /// <summary>
        /// Writes a CMS signature into the document of the appearance and closes it. An
        /// estimatedSize of 0 reserves 8192 bytes plus room for the CRLs, the OCSP response and the
        /// time stamp. Only CryptoStandard.CMS is supported.
        /// </summary>
        public static void SignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature, X509Certificate[] chain,
            IList<ICrlClient> crlList, IOcspClient ocspClient, ITSAClient tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            if (sigtype != CryptoStandard.CMS)
                throw new NotSupportedException("Only CryptoStandard.CMS is supported.");

            // The CRLs of the first certificate of the chain for which a client gives any.
            List<byte[]> crlBytes = null;
            for (int i = 0; crlBytes == null && crlList != null && i < chain.Length; i++)
            {
                foreach (ICrlClient crlClient in crlList)
                {
                    ICollection<byte[]> encoded = crlClient == null ? null : crlClient.GetEncoded(chain[i], null);
                    if (encoded == null) continue;
                    foreach (byte[] crl in encoded)
                    {
                        if (crl == null) continue;
                        if (crlBytes == null) crlBytes = new List<byte[]>();
                        crlBytes.Add(crl);
                    }
                }
            }

            if (estimatedSize == 0)
            {
                estimatedSize = 8192;
                if (crlBytes != null)
                    foreach (byte[] crl in crlBytes) estimatedSize += crl.Length + 10;
                if (ocspClient != null) estimatedSize += 4192;
                if (tsaClient != null) estimatedSize += 4192;
            }

            // The chain is what the appearance's default text reads the signer's name from.
            sap.SetCrypto(null, chain, null, PdfName.AdobePpklite);
            // iTextSharp 5 draws no "not verified" mark on the appearance; here Acro6Layers does that.
            sap.Acro6Layers = true;

            PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
            string name = PdfPkcs7.GetSubjectFields(chain[0]).GetField("CN");
            if (name != null) dic.Name = name;
            if (sap.Reason != null) dic.Reason = sap.Reason;
            if (sap.Location != null) dic.Location = sap.Location;
            if (sap.Contact != null) dic.Contact = sap.Contact;
            dic.Date = new PdfDate(sap.SignDate);
            sap.CryptoDictionary = dic;

            NullValueDictionary<PdfName, int> exclusionSizes = new NullValueDictionary<PdfName, int>();
            exclusionSizes[PdfName.Contents] = estimatedSize * 2 + 2;
            sap.PreClose(exclusionSizes);

            string hashAlgorithm = externalSignature.GetHashAlgorithm();
            PdfPkcs7 sgn = new PdfPkcs7(chain, hashAlgorithm, false);
            byte[] hash = DigestAlgorithms.Digest(sap.RangeStream, hashAlgorithm);
            byte[] ocsp = ocspClient != null && chain.Length >= 2 ? ocspClient.GetEncoded() : null;

            // 0 is the package's CryptoStandard.Cms, which cannot be named beside the source enum.
            byte[] attributes = sgn.GetAuthenticatedAttributeBytes(hash, ocsp, crlBytes, 0);
            byte[] extSignature = externalSignature.Sign(attributes);
            sgn.SetExternalDigest(extSignature, null, externalSignature.GetEncryptionAlgorithm());
            byte[] encodedSig = sgn.GetEncodedPkcs7(hash, tsaClient, ocsp, crlBytes, 0);
            if (crlBytes != null)
                encodedSig = PutSignedAttributes(encodedSig, attributes);

            if (estimatedSize < encodedSig.Length)
                throw new IOException("Not enough space for the signature: " + encodedSig.Length + " bytes.");

            byte[] paddedSig = new byte[estimatedSize];
            Array.Copy(encodedSig, 0, paddedSig, 0, encodedSig.Length);

            PdfDictionary dic2 = new PdfDictionary();
            dic2.Put(PdfName.Contents, new PdfString(paddedSig).SetHexWriting(true));
            sap.Close(dic2);
        }

        /// <summary>
        /// The package signs the CRLs inside the authenticated attributes but encodes the
        /// SignerInfo with attributes rebuilt without them, which would not verify: the attributes
        /// that were signed are put back into the SignerInfo.
        /// </summary>
        private static byte[] PutSignedAttributes(byte[] pkcs7, byte[] signedAttributes)
        {
            ContentInfo contentInfo = ContentInfo.GetInstance(Asn1Object.FromByteArray(pkcs7));
            SignedData signedData = SignedData.GetInstance(contentInfo.Content);
            SignerInfo signerInfo = SignerInfo.GetInstance(signedData.SignerInfos[0]);
            signerInfo = new SignerInfo(signerInfo.SignerID, signerInfo.DigestAlgorithm,
                Asn1Set.GetInstance(Asn1Object.FromByteArray(signedAttributes)), signerInfo.SignatureAlgorithm,
                signerInfo.Signature, signerInfo.UnsignedAttrs);
            signedData = new SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo,
                signedData.Certificates, signedData.CRLs, new DerSet(signerInfo));
            return new ContentInfo(contentInfo.ContentType, signedData).GetEncoded(Asn1Encodable.Der);
        }
    }
}
