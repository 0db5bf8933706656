/*
 * Produces digitally signed PDFs from a source file and an X509Certificate2, using iTextSharp for
 * the PDF work and BouncyCastle for certificate parsing. signDocument reserves a placeholder,
 * hashes the surrounding byte ranges and embeds a detached signature that SignHelper computes. The
 * signHashed overloads instead open the source in append mode and build the appearance text from
 * the certificate subject and the program's translation dictionary. They can also place a visible
 * box, then hand signing to MakeSignature.SignDetached with a CRL client and, optionally, OCSP and
 * timestamp clients. The richer overloads position the box through calculateCoordinates, which
 * fills page and box sizes into text expressions and evaluates them with evaluate. They can also
 * add an image whose alpha was scaled by setImageOpacity and encoded by copyImageToByteArray; the
 * class keeps no fields of its own.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

using Org.BouncyCastle.X509;
using com.quasato.util;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;

using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace com.quasato.signature
{
    /// <summary>
    /// Every signing path uses the certificate twice: as an X509Certificate2 for the private-key
    /// work, and as a BouncyCastle certificate parsed from its RawData for the chain and the
    /// subject fields.
    /// </summary>
    class SignPDF
    {
        /// <summary>
        /// Prepares the document, and calls the SignHelper.signMessage()
        /// in order to sign the document.
        /// </summary>
        /// <param name="Certificate">The certificate to use for signing</param>
        /// <param name="Reason">Reason for signing</param>
        /// <param name="Location">The location of signing</param>
        /// <param name="file">The source file that needs to be signed</param>
        public static MemoryStream signDocument(X509Certificate2 Certificate, string Reason, string Location, string file)
        {
            // Signs without append mode, so the output is a rewritten copy rather than an
            // incremental update of the source; the whole signed PDF collects in memStream, which
            // is returned.
            MemoryStream memStream = new MemoryStream();
                        
            // Parse X.509 certificate
            X509CertificateParser cp = new X509CertificateParser();
            // Only the signer's own certificate goes into the chain; the BouncyCastle parse is
            // needed because the iText signing types take BouncyCastle certificates, not
            // X509Certificate2.
            X509Certificate[] chain = new X509Certificate[] { cp.ReadCertificate(Certificate.RawData) };

            PdfReader reader = new PdfReader(file);
            // The '\0' keeps the PDF version of the source file.
            PdfStamper stamper = PdfStamper.CreateSignature(reader, memStream, '\0');
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;

            // Set PDF appearance
            appearance.SignDate = DateTime.Now;
            appearance.Reason = Reason;
            appearance.Location = Location;
            appearance.Acro6Layers = true;

            // Set PDF cryptographic attributes
            PdfSignature signature = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_DETACHED);
            // The dictionary date is built from the same SignDate value, so the appearance and the
            // signature dictionary carry the same time.
            signature.Date = new PdfDate(appearance.SignDate);
            // The signer name recorded in the dictionary is the CN of the certificate subject.
            signature.Name = CertificateInfo.GetSubjectFields(chain[0]).GetField("CN");
            // A null reason or location is left out of the dictionary instead of being written as
            // an empty entry.
            if (appearance.Reason != null) signature.Reason = appearance.Reason;
            if (appearance.Location != null) signature.Location = appearance.Location;
            appearance.CryptoDictionary = signature;

            // Reserve space for signature
            int contentLength = 4000;
            // Worked size: 4000 bytes written as hex take 8000 characters, plus 2 for the angle
            // brackets around a hex string, so 8002 bytes are reserved for the Contents value.
            Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
            exc[PdfName.CONTENTS] = contentLength * 2 + 2;
            // PreClose writes everything except the Contents value, which fixes the byte ranges to
            // be signed; appearance and dictionary settings must all be made before this call.
            appearance.PreClose(exc);
            
            // Read the signed ranges
            MemoryStream signedRanges = new MemoryStream();
            // The range stream yields the whole file except the reserved Contents hole, which is
            // exactly the data the signature must cover.
            Stream sapps = appearance.GetRangeStream();
            int ich;
            byte[] buf = new byte[8192];

            // Copies in 8192-byte chunks until Read returns 0, collecting the ranges into one
            // array for SignHelper.
            while ((ich = sapps.Read(buf, 0, 8192)) > 0)
                signedRanges.Write(buf, 0, ich);

            // Compute the signature, detached and digested with SHA-256
            byte[] signatureContent = SignHelper.signMessage(signedRanges.ToArray(), Certificate, true);

            // Add the digital signature to the PDF
            byte[] paddedsig = new byte[contentLength];
            PdfDictionary dic2 = new PdfDictionary();



            // paddedsig starts zero-filled, so a shorter signature is padded up to exactly 4000
            // bytes and its hex form fills the reserved space; a signature longer than 4000 bytes
            // makes Array.Copy throw.
            Array.Copy(signatureContent, 0, paddedsig, 0, signatureContent.Length);
            // Hex writing matches the hex placeholder size reserved at PreClose.
            dic2.Put(PdfName.CONTENTS, new PdfString(paddedsig).SetHexWriting(true));
            // Close fills the placeholder and completes the output in memStream; it has to be the
            // last call made on the appearance.
            appearance.Close(dic2);
            return memStream;
        }

        /// <summary>
        /// Writes the signed PDF straight to the Target path instead of returning it; otherwise it
        /// follows the same steps as the memory-stream overload below.
        /// </summary>
        public static void signHashed(String Source, String Target, X509Certificate2 Certificate, string Reason, string Location, bool AddVisibleSign, bool AddTimeStamp, string strTSA)
        {
            X509CertificateParser cp = new X509CertificateParser();
            X509Certificate[] chain = new X509Certificate[] { cp.ReadCertificate(Certificate.RawData) };
            
            // CRL / OCSP / PAdES-BES Profile ASL2
            IList<ICrlClient> crlList = new List<ICrlClient>();
            // The online CRL client looks up revocation lists for the certificates in chain, and
            // chain holds only the signer certificate.
            crlList.Add(new CrlClientOnline(chain));

            PdfReader reader = new PdfReader(Source);
            // Append mode adds the signature as an incremental update, so the original bytes and
            // any earlier signatures in the source stay unchanged.
            PdfStamper stamper = PdfStamper.CreateSignature(
                reader,
                new FileStream(Target, FileMode.Create), '\0', null, true); //parameter append
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;

            // Set X.509 certificate attributes
            string name = CertificateInfo.GetSubjectFields(chain[0]).GetField("CN");
            // Reason comes from the subject's O field and location from its C field; a missing
            // field becomes an empty string, which the checks below use to leave that line out.
            string reason = CertificateInfo.GetSubjectFields(chain[0]).GetField("O") != null ? CertificateInfo.GetSubjectFields(chain[0]).GetField("O") : string.Empty;
            string location = CertificateInfo.GetSubjectFields(chain[0]).GetField("C") != null ? CertificateInfo.GetSubjectFields(chain[0]).GetField("C") : string.Empty;

            // Check if the Signed by header is not present, to add a default one.
            if (Program.dictionary.getTranslation("from.signature.field.signedby")
                != "from.signature.field.signedby")
            {
                // This branch runs only when the lookup returns something other than its own key,
                // that is when a translation exists; the visible text is then built here line by
                // line.
                System.Text.StringBuilder layer2Text = new System.Text.StringBuilder();

                layer2Text.Append(Program.dictionary.getTranslation("from.signature.field.signedby")
                    + " " + name);

                // The date is written as day.month.year with a 24-hour hour that has no leading
                // zero, followed by the UTC offset such as +01:00.
                layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.date")
                        + " " + DateTime.Now.ToString("dd.MM.yyyy H:mm:ss zzz"));

                if (reason != string.Empty)
                {
                    layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.reason")
                        + " " + reason);
                }
                if (location != string.Empty)
                {
                    layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.location")
                        + " " + location);
                }

                // Setting Layer2Text replaces the description text iText would otherwise generate
                // itself.
                appearance.Layer2Text = layer2Text.ToString();
            }
            else
            {
                // Without a translation, the certificate's O and C are handed to the appearance so
                // that iText's own default text shows them.
                appearance.Reason = reason;
                appearance.Location = location;
            }

            // Enable this to make visible signature
            if (AddVisibleSign)
                appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(100, 100, 300, 200), 1, null);

            // The OCSP and timestamp clients stay null unless AddTimeStamp is set, and
            // SignDetached then signs without them.
            ITSAClient tsaClient = null;
            IOcspClient ocspClient = null;

            if (AddTimeStamp)
            {
                ocspClient = new OcspClientBouncyCastle();
                // strTSA is passed to the timestamp client as the address of the time-stamping
                // service; OCSP is only ever enabled together with timestamping.
                tsaClient = new TSAClientBouncyCastle(strTSA);
            }
               
            // The private-key operation is delegated to SHA256Signature built from the .NET
            // certificate, while chain only supplies the public certificate to embed.
            IExternalSignature externalSignature = new SHA256Signature(Certificate);

            // SignDetached builds the CMS container, reserves space, signs and closes the
            // appearance, so the output is complete when it returns; an estimated size of 0 lets
            // iText choose the reservation from the CRL, OCSP and TSA inputs.
            MakeSignature.SignDetached(appearance,          // The PDF
                                    externalSignature,      // Container for X.509 certificate        
                                    chain,                  // X.509 Certificate Chain ( BouncyCastle.NET )
                                    crlList,                // Certificate Revocations List
                                    ocspClient,             // For Ocsp
                                    tsaClient,              // Time Stamp Authority
                                    0,                      // Estimated Size
                                    CryptoStandard.CMS);    // Crypto Standard

            // Releases the reader's hold on the Source file.
            if (reader != null) reader.Close();
            if (stamper != null) stamper.Close();
        }

        /// <summary>
        /// Same steps as the file-writing overload, but the signed PDF collects in a MemoryStream
        /// that is returned.
        /// </summary>
        public static MemoryStream signHashed(string Source, X509Certificate2 Certificate, string Reason, string Location, bool AddVisibleSign, bool AddTimeStamp, string strTSA)
        {
            // The signed PDF can be readed from the memory stream, or saved to a local path.
            MemoryStream memStream = new MemoryStream();

            X509CertificateParser cp = new X509CertificateParser();
            X509Certificate[] chain = new X509Certificate[] { cp.ReadCertificate(Certificate.RawData) };

            // CRL / OCSP / PAdES-BES Profile ASL2
            IList<ICrlClient> crlList = new List<ICrlClient>();
            crlList.Add(new CrlClientOnline(chain));            

            PdfReader reader = new PdfReader(Source);
            PdfStamper stamper = PdfStamper.CreateSignature(
                reader,
                memStream, '\0', null, true);
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;

            // Set X.509 certificate attributes
            string name = CertificateInfo.GetSubjectFields(chain[0]).GetField("CN");
            string reason = CertificateInfo.GetSubjectFields(chain[0]).GetField("O") != null ? CertificateInfo.GetSubjectFields(chain[0]).GetField("O") : string.Empty;
            string location = CertificateInfo.GetSubjectFields(chain[0]).GetField("C") != null ? CertificateInfo.GetSubjectFields(chain[0]).GetField("C") : string.Empty;

            // Check if the Signed by header is not present, to add a default one.
            if (Program.dictionary.getTranslation("from.signature.field.signedby")
                != "from.signature.field.signedby")
            {
                System.Text.StringBuilder layer2Text = new System.Text.StringBuilder();

                layer2Text.Append(Program.dictionary.getTranslation("from.signature.field.signedby")
                    + " " + name);

                layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.date")
                        + " " + DateTime.Now.ToString("dd.MM.yyyy H:mm:ss zzz"));

                if (reason != string.Empty)
                {
                    layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.reason")
                        + " " + reason);
                }
                if (location != string.Empty)
                {
                    layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.location")
                        + " " + location);
                }

                appearance.Layer2Text = layer2Text.ToString();
            }
            else
            {
                appearance.Reason = reason;
                appearance.Location = location;
            }
            
            // The fixed box spans (100, 100) to (300, 200) in PDF points on page 1, a 200 by 100
            // area measured from the lower-left corner of the page.
            if (AddVisibleSign)
                appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(100, 100, 300, 200), 1, null);

            ITSAClient tsaClient = null;
            IOcspClient ocspClient = null;

            if (AddTimeStamp)
            {
                ocspClient = new OcspClientBouncyCastle();
                tsaClient = new TSAClientBouncyCastle(strTSA);
            }

            IExternalSignature externalSignature = new SHA256Signature(Certificate);

            MakeSignature.SignDetached(appearance,          // The PDF
                                    externalSignature,      // Container for X.509 certificate        
                                    chain,                  // X.509 Certificate Chain ( BouncyCastle.NET )
                                    crlList,                // Certificate Revocations List
                                    ocspClient,             // For Ocsp
                                    tsaClient,              // Time Stamp Authority
                                    0,                      // Estimated Size
                                    CryptoStandard.CMS);    // Crypto Standard
            
            if (reader != null) reader.Close();
            if (stamper != null) stamper.Close();            

            // The bytes can be taken with ToArray, which works on a MemoryStream whether or not it
            // has been closed.
            return memStream;
        }

        /// <summary>
        /// Adds expression-based placement, a page choice through option (0 first page, 1 last
        /// page, 2 treated as 0), an optional image with opacity and scale, and an outline drawn
        /// around the visible box.
        /// </summary>
        public static MemoryStream signHashed(string Source, X509Certificate2 Certificate, string Reason, string Location, bool AddVisibleSign, bool AddTimeStamp, string strTSA,
            int option, string exprX, string exprY, string signWidth, string signHeight, bool addWaterMarck, string imagePath, float opacity, float scale)
        {
            Logger.Instance.debug("SignPDF (signHashed): Start");
            // The signed PDF can be read from the memory stream, or saved to a local path.
            MemoryStream memStream = new MemoryStream();
            
            Logger.Instance.debug("SignPDF (signHashed): Read certificate...");

            X509CertificateParser cp = new X509CertificateParser();
            X509Certificate[] chain = new X509Certificate[] { cp.ReadCertificate(Certificate.RawData) };

            // CRL / OCSP / PAdES-BES Profile ASL2
            IList<ICrlClient> crlList = new List<ICrlClient>();
            crlList.Add(new CrlClientOnline(chain));            

            PdfReader reader = new PdfReader(Source);
            PdfStamper stamper = PdfStamper.CreateSignature(
                reader,
                memStream, '\0', null, true);
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
           
            // Set X.509 certificate attributes
            string name = CertificateInfo.GetSubjectFields(chain[0]).GetField("CN");
            string reason = CertificateInfo.GetSubjectFields(chain[0]).GetField("O") != null ? CertificateInfo.GetSubjectFields(chain[0]).GetField("O") : string.Empty;
            string location = CertificateInfo.GetSubjectFields(chain[0]).GetField("C") != null ? CertificateInfo.GetSubjectFields(chain[0]).GetField("C") : string.Empty;

            // Check if the Signed by header is not present, to add a default one.
            if (Program.dictionary.getTranslation("from.signature.field.signedby")
                != "from.signature.field.signedby")
            {
                System.Text.StringBuilder layer2Text = new System.Text.StringBuilder();

                layer2Text.Append(Program.dictionary.getTranslation("from.signature.field.signedby")
                    + " " + name);

                layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.date")
                        + " " + DateTime.Now.ToString("dd.MM.yyyy H:mm:ss zzz"));

                if (reason != string.Empty)
                {
                    layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.reason")
                        + " " + reason);
                }
                if (location != string.Empty)
                {
                    layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.location")
                        + " " + location);
                }

                appearance.Layer2Text = layer2Text.ToString();
            }
            else
            {
                appearance.Reason = reason;
                appearance.Location = location;
            }
            Logger.Instance.debug("SignPDF (signHashed): Created signature appearance.");

            // Enable this to make visible signature
            if (AddVisibleSign)
            {
                Logger.Instance.debug("SignPDF (signHashed): Visible sign = " + AddVisibleSign.ToString());
                // Both start at 0 and are overwritten by calculateCoordinates through ref before
                // the box is set.
                float signatureX = 0, signatureY = 0;                                

                // The image is only applied when the signature is visible, because it lives inside
                // the signature appearance.
                if (addWaterMarck)
                {
                    Logger.Instance.debug("SignPDF (signHashed): Adding watermarck = " + addWaterMarck.ToString());
                    Logger.Instance.debug("SignPDF (signHashed): Reading image...");
                    // The image cannot have transparency (alpha)
                    System.Drawing.Image image = System.Drawing.Image.FromFile(imagePath);

                    Logger.Instance.debug("SignPDF (signHashed): setImageOpacity= " + opacity.ToString());
                    // opacity scales the alpha of every pixel: 1 keeps the image as it is, 0.5
                    // halves its alpha.
                    System.Drawing.Image newImage = setImageOpacity(image, opacity);
                    Logger.Instance.debug("SignPDF (signHashed): setImageOpacity= Completed");

                    // The image reaches iText as PNG bytes, so both GDI+ images can be disposed
                    // right after this call.
                    iTextSharp.text.Image itextImage = iTextSharp.text.Image.GetInstance(copyImageToByteArray(newImage));
                    image.Dispose();
                    newImage.Dispose();

                    // This is the watermarck.                    
                    appearance.Image = itextImage;
                    // scaling the image. The scale must be equal or less that the signature without the watermarck. 1=100%
                    appearance.ImageScale = scale;

                    Logger.Instance.debug("SignPDF (signHashed): Adding watermarck = Completed.");
                }

                // option must be 0, 1 or 2, because the outline code below reads appearance.Rect,
                // which only SetVisibleSignature sets.
                switch (option)
                {
                    case 0:
                        int pageToViewFirstPage = 1;
                        // The first parameter is the width of the sign, the second parameter the hight of the sign.
                        calculateCoordinates(reader, pageToViewFirstPage, exprX, exprY, signWidth, signHeight, ref signatureX, ref signatureY);

                        // signWidth and signHeight must parse as integers; the box grows up and
                        // right from the computed corner. For example, x 375, y 50, width "200"
                        // and height "80" give the box (375, 50) to (575, 130).
                        appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(signatureX, signatureY,
                        signatureX + int.Parse(signWidth), signatureY + int.Parse(signHeight)), pageToViewFirstPage, null);

                        break;
                    case 1:

                        // Pages count from 1, so NumberOfPages is the number of the last page.
                        int pageToViewLastPage = reader.NumberOfPages;
                        calculateCoordinates(reader, pageToViewLastPage, exprX, exprY, signWidth, signHeight, ref signatureX, ref signatureY);

                        appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(signatureX, signatureY,
                        signatureX + int.Parse(signWidth), signatureY + int.Parse(signHeight)), pageToViewLastPage, null);

                        break;
                    case 2:
                        // No page is picked here, so the configured expressions place the
                        // signature on the first page.
                        goto case 0;
                }
                
                // Draws a 2-point black outline of the rectangle on layer 0, the background layer
                // of the signature appearance.
                PdfTemplate tp = appearance.GetLayer(0);
                iTextSharp.text.Rectangle re = appearance.Rect;
                tp.SetRGBColorStroke(0, 0, 0);
                tp.SetLineWidth(2);
                tp.Rectangle(re.Left, re.Bottom, re.Width, re.Height);
                tp.Stroke();
            }

            ITSAClient tsaClient = null;
            IOcspClient ocspClient = null;

            if (AddTimeStamp)
            {
                ocspClient = new OcspClientBouncyCastle();
                tsaClient = new TSAClientBouncyCastle(strTSA);
            }

            Logger.Instance.debug("SignPDF (signHashed): Creating the signature...");
            IExternalSignature externalSignature = new SHA256Signature(Certificate);

            MakeSignature.SignDetached(appearance,          // The PDF
                                    externalSignature,      // Container for X.509 certificate        
                                    chain,                  // X.509 Certificate Chain ( BouncyCastle.NET )
                                    crlList,                // Certificate Revocations List
                                    ocspClient,             // For Ocsp
                                    tsaClient,              // Time Stamp Authority
                                    0,                      // Estimated Size
                                    CryptoStandard.CMS);    // Crypto Standard

            if (reader != null) reader.Close();
            if (stamper != null) stamper.Close();
            Logger.Instance.debug("SignPDF (signHashed): Finish.");
            return memStream;
        }

        /// <summary>
        /// Like the previous overload, except that option 2 places the box at the caller's x and y
        /// on selectedPage without evaluating any expression; for options 0 and 1 the given x and y
        /// are overwritten by the calculated values.
        /// </summary>
        public static MemoryStream signHashed(string Source, X509Certificate2 Certificate, string Reason, string Location, bool AddVisibleSign, bool AddTimeStamp, string strTSA,
           int option, string exprX, string exprY, string signWidth, string signHeight, bool addWaterMarck, string imagePath, float opacity, float scale, int selectedPage, float x = 0, float y = 0)
        {
            Logger.Instance.debug("SignPDF (signHashed): Start");
            // The signed PDF can be read from the memory stream, or saved to a local path.
            MemoryStream memStream = new MemoryStream();

            Logger.Instance.debug("SignPDF (signHashed): Read certificate...");

            X509CertificateParser cp = new X509CertificateParser();
            X509Certificate[] chain = new X509Certificate[] { cp.ReadCertificate(Certificate.RawData) };

            // CRL / OCSP / PAdES-BES Profile ASL2
            IList<ICrlClient> crlList = new List<ICrlClient>();
            crlList.Add(new CrlClientOnline(chain));

            PdfReader reader = new PdfReader(Source);
            PdfStamper stamper = PdfStamper.CreateSignature(
                reader,
                memStream, '\0', null, true);
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;

            // Set X.509 certificate attributes
            string name = CertificateInfo.GetSubjectFields(chain[0]).GetField("CN");
            string reason = CertificateInfo.GetSubjectFields(chain[0]).GetField("O") != null ? CertificateInfo.GetSubjectFields(chain[0]).GetField("O") : string.Empty;
            string location = CertificateInfo.GetSubjectFields(chain[0]).GetField("C") != null ? CertificateInfo.GetSubjectFields(chain[0]).GetField("C") : string.Empty;

            // Check if the Signed by header is not present, to add a default one.
            if (Program.dictionary.getTranslation("from.signature.field.signedby")
                != "from.signature.field.signedby")
            {
                System.Text.StringBuilder layer2Text = new System.Text.StringBuilder();

                layer2Text.Append(Program.dictionary.getTranslation("from.signature.field.signedby")
                    + " " + name);

                layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.date")
                        + " " + DateTime.Now.ToString("dd.MM.yyyy H:mm:ss zzz"));

                if (reason != string.Empty)
                {
                    layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.reason")
                        + " " + reason);
                }
                if (location != string.Empty)
                {
                    layer2Text.Append("\n" + Program.dictionary.getTranslation("from.signature.field.location")
                        + " " + location);
                }

                appearance.Layer2Text = layer2Text.ToString();
            }
            else
            {
                appearance.Reason = reason;
                appearance.Location = location;
            }
            Logger.Instance.debug("SignPDF (signHashed): Created signature appearance.");

            // Enable this to make visible signature
            if (AddVisibleSign)
            {
                Logger.Instance.debug("SignPDF (signHashed): Visible sign = " + AddVisibleSign.ToString());
                
                if (addWaterMarck)
                {
                    Logger.Instance.debug("SignPDF (signHashed): Adding watermarck = " + addWaterMarck.ToString());
                    Logger.Instance.debug("SignPDF (signHashed): Reading image...");
                    // The image cannot have transparency (alpha)
                    System.Drawing.Image image = System.Drawing.Image.FromFile(imagePath);

                    Logger.Instance.debug("SignPDF (signHashed): setImageOpacity= " + opacity.ToString());
                    System.Drawing.Image newImage = setImageOpacity(image, opacity);
                    Logger.Instance.debug("SignPDF (signHashed): setImageOpacity= Completed");

                    iTextSharp.text.Image itextImage = iTextSharp.text.Image.GetInstance(copyImageToByteArray(newImage));
                    image.Dispose();
                    newImage.Dispose();

                    // This is the watermarck.                    
                    appearance.Image = itextImage;
                    // scaling the image. The scale must be equal or less that the signature without the watermarck. 1=100%
                    appearance.ImageScale = scale;

                    Logger.Instance.debug("SignPDF (signHashed): Adding watermarck = Completed.");
                }

                switch (option)
                {
                    case 0:
                        int pageToViewFirstPage = 1;
                        // The first parameter is the width of the sign, the second parameter the hight of the sign.
                        calculateCoordinates(reader, pageToViewFirstPage, exprX, exprY, signWidth, signHeight, ref x, ref y);

                        appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y,
                        x + int.Parse(signWidth), y + int.Parse(signHeight)), pageToViewFirstPage, null);

                        break;
                    case 1:

                        int pageToViewLastPage = reader.NumberOfPages;
                        calculateCoordinates(reader, pageToViewLastPage, exprX, exprY, signWidth, signHeight, ref x, ref y);

                        appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y,
                        x + int.Parse(signWidth), y + int.Parse(signHeight)), pageToViewLastPage, null);

                        break;
                    case 2:
                        
                        // The caller's x and y become the lower-left corner; selectedPage must be
                        // an existing page number counted from 1.
                        iTextSharp.text.Rectangle rect = new iTextSharp.text.Rectangle(x, y,
                        x + int.Parse(signWidth), y + int.Parse(signHeight));
                        appearance.SetVisibleSignature(rect, selectedPage, null);
                        break;
                }

                PdfTemplate tp = appearance.GetLayer(0);
                iTextSharp.text.Rectangle re = appearance.Rect;
                tp.SetRGBColorStroke(0, 0, 0);
                tp.SetLineWidth(2);
                tp.Rectangle(re.Left, re.Bottom, re.Width, re.Height);
                tp.Stroke();
            }

            ITSAClient tsaClient = null;
            IOcspClient ocspClient = null;

            if (AddTimeStamp)
            {
                ocspClient = new OcspClientBouncyCastle();
                tsaClient = new TSAClientBouncyCastle(strTSA);
            }

            Logger.Instance.debug("SignPDF (signHashed): Creating the signature...");
            IExternalSignature externalSignature = new SHA256Signature(Certificate);

            MakeSignature.SignDetached(appearance,          // The PDF
                                    externalSignature,      // Container for X.509 certificate        
                                    chain,                  // X.509 Certificate Chain ( BouncyCastle.NET )
                                    crlList,                // Certificate Revocations List
                                    ocspClient,             // For Ocsp
                                    tsaClient,              // Time Stamp Authority
                                    0,                      // Estimated Size
                                    CryptoStandard.CMS);    // Crypto Standard

            if (reader != null) reader.Close();
            if (stamper != null) stamper.Close();
            Logger.Instance.debug("SignPDF (signHashed): Finish.");
            return memStream;
        }

        /// <summary>
        /// Stamps an image into page content rather than into a signature appearance: the image is
        /// made translucent, scaled to fit rec, centred in a box whose lower-left corner is (x, y),
        /// and drawn over one page or every page.
        /// </summary>
        public static void addWaterMark(string imagePath, float x, float y, iTextSharp.text.Rectangle rec, PdfReader pdfReader, PdfStamper objStamper, int page, float opacity)
        {
            iTextSharp.text.Image itextImage;
            System.Drawing.Image image = System.Drawing.Image.FromFile(imagePath);
            System.Drawing.Image newImage = setImageOpacity(image, opacity);

            itextImage = iTextSharp.text.Image.GetInstance(copyImageToByteArray(newImage));
            image.Dispose();
            newImage.Dispose();
            // ScaleToFit keeps the aspect ratio; afterwards PlainWidth and PlainHeight hold the
            // scaled size used for centring.
            itextImage.ScaleToFit(rec);
            // Example: rec 200 by 100 and an image scaled to 100 by 100 give deltaX1 50 and
            // deltaY1 0, so the image sits at (x + 50, y).
            float deltaX1 = (rec.Width - itextImage.PlainWidth) / 2;
            float deltaY1 = (rec.Height - itextImage.PlainHeight) / 2;
            itextImage.SetAbsolutePosition(x + deltaX1, y + deltaY1);

            PdfContentByte cb;
            // page 0 stamps every page, and a page number outside 1..NumberOfPages adds nothing
            // and raises no error.
            if (page == 0)
            {
                for (int i = 1; i <= pdfReader.NumberOfPages; i++)
                {
                    // Over-content is drawn on top of the existing page content.
                    cb = objStamper.GetOverContent(i);
                    cb.AddImage(itextImage);
                }
            }
            else
            {
                if (page <= pdfReader.NumberOfPages && page > 0)
                {
                    cb = objStamper.GetOverContent(page);
                    cb.AddImage(itextImage);
                }
            }
        }


        public static void readCertificateValues(X509Certificate2 certificate)
        {
            X509CertificateParser cp = new X509CertificateParser();
            X509Certificate cert = cp.ReadCertificate(certificate.RawData);

            CertificateInfo.X509Name x509Name = CertificateInfo.GetSubjectFields(cert);
            string givenname = x509Name.GetField("GIVENNAME");
            string ou = x509Name.GetField("OU");
            string surname = x509Name.GetField("SURNAME");
            string o = x509Name.GetField("O");
            string c = x509Name.GetField("C");
            string cn = x509Name.GetField("CN");
            string sn = x509Name.GetField("SN");
        }

        /// <summary>
        /// Calculates the coordinates based on the expressions passed as parameters.
        /// </summary>
        /// <param name="pdfReader">A PdfReader object</param>
        /// <param name="page">the page number</param>
        /// <param name="exprX">expresion for x coordinate</param>
        /// <param name="exprY">expresion for y coordinate</param>
        /// <param name="x">The x-coordinate.</param>
        /// <param name="y">The y-coordinate.</param>
        public static void calculateCoordinates(PdfReader pdfReader, int page, string exprX, string exprY, string signWidth, string signHeight, ref float x, ref float y)
        {
            // Fills placeholder names in both expressions with numbers from the given page and the
            // sign size, then evaluates them and writes the results to x and y through ref; any
            // failure shows a message box and is thrown again as a new Exception carrying the same
            // message.
            try
            {
                // Sizes are in PDF points; a page number outside the document fails here and lands
                // in the catch below.
                iTextSharp.text.Rectangle size = pdfReader.GetPageSize(page);

                float width = size.Width;
                float height = size.Height;
                float pageCenter = width / 2;
                float pageMiddle = height / 2;

                // Example: on a page 595 wide, exprX "PAGE_WIDTH - SIGN_WIDTH - 20" with signWidth
                // "200" becomes "595 - 200 - 20", which evaluates to 375. Commas become dots
                // because ToString follows the current culture and may write "297,5", which the
                // evaluator would not read as a number.
                exprX = exprX.Replace("PAGE_CENTER", pageCenter.ToString())
                             .Replace("PAGE_MIDDLE", pageMiddle.ToString())
                             .Replace("PAGE_WIDTH", width.ToString())
                             .Replace("PAGE_HEIGHT", height.ToString())
                             .Replace("SIGN_WIDTH", signWidth)
                             .Replace("SIGN_HEIGHT", signHeight)
                             .Replace(",", ".");
                exprY = exprY.Replace("PAGE_CENTER", pageCenter.ToString())
                             .Replace("PAGE_MIDDLE", pageMiddle.ToString())
                             .Replace("PAGE_WIDTH", width.ToString())
                             .Replace("PAGE_HEIGHT", height.ToString())
                             .Replace("SIGN_WIDTH", signWidth)
                             .Replace("SIGN_HEIGHT", signHeight)
                             .Replace(",", ".");

                // Both results are narrowed from double to float for the iText rectangle.
                x = (float)evaluate(exprX);
                y = (float)evaluate(exprY);
            }
            catch (Exception exc)
            {
                // Dialog
                Logger.Instance.enableMessageBox(true);
                // The message box is switched on only around this call, so this one error reaches
                // the user as a dialog, and it is switched off again afterwards.
                Logger.Instance.error("SignPDF (calculateCoordinates): Error in calculating the coordinates of the image. " + exc.Message);
                Logger.Instance.enableMessageBox(false);

                // The new exception keeps only the message text, not the original exception
                // object.
                throw new Exception("SignPDF (calculateCoordinates): Error in calculating the coordinates of the image. " + exc.Message);
            }
        }

        /// <summary>
        /// Calculates the specified expression and return it as a double
        /// </summary>
        /// <param name="expression">A expresion</param>
        /// <returns>The result of the calculation</returns>
        public static double evaluate(string expression)
        {
            DataTable table = new DataTable();
            var result = table.Compute(expression, string.Empty);
            return Convert.ToDouble(result);
        }

        /// <summary>
        /// Returns a new Bitmap of the same pixel size and leaves the input untouched; the caller
        /// owns both images and has to dispose them.
        /// </summary>
        public static System.Drawing.Image setImageOpacity(System.Drawing.Image image, float opacity)
        {
            // An identity ColorMatrix with only Matrix33 changed multiplies the alpha channel
            // alone, so opacity 0.3 keeps 30 percent of each pixel's alpha and leaves the colours
            // as they are.
            try
            {
                //create a Bitmap the size of the image provided  
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(image.Width, image.Height);

                //create a graphics object from the image  
                using (Graphics gfx = Graphics.FromImage(bmp))
                {
                    //create a color matrix object  
                    ColorMatrix matrix = new ColorMatrix();

                    //set the opacity  
                    matrix.Matrix33 = opacity;

                    //create image attributes  
                    ImageAttributes attributes = new ImageAttributes();

                    //set the color(opacity) of the image  
                    attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                    //now draw the image  
                    gfx.DrawImage(image, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }
                return bmp;
            }
            catch (Exception)
            {
                // Rethrows the same exception unchanged, keeping its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Encodes the image as PNG, which keeps the alpha channel that setImageOpacity produced.
        /// </summary>
        public static byte[] copyImageToByteArray(System.Drawing.Image theImage)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                theImage.Save(stream, ImageFormat.Png);
                // ToArray copies the buffer, so the returned bytes stay valid after the stream is
                // disposed.
                return stream.ToArray();
            }
        }
    }
}
