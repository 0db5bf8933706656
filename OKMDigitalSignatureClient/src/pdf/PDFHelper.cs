/*
 * Builds a sample PDF and writes it to the given path: an A4 document with 50-point margins on
 * every side, holding one filler paragraph repeated many times with blank paragraphs between
 * groups and a forced page break partway through.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

using System;
using System.IO;

namespace com.quasato.pdf
{
    public class PDFHelper
    {
        /// <summary>
        /// FileMode.Create overwrites any existing file at filePath, and the one Paragraph instance
        /// is added repeatedly, so each Add renders another copy of its text.
        /// </summary>
        public static void generateTestPDF(String filePath)
        {
            using (MemoryStream msOutput = new System.IO.MemoryStream())
            {
                //create the document
                iTextSharp.text.Document oDocA4 = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4, 50, 50, 50, 50);

                //define the output stream
                PdfWriter oWriter = PdfWriter.GetInstance(oDocA4, new FileStream(filePath, System.IO.FileMode.Create));
                oDocA4.AddTitle("Document Title");

                // Nothing can be added until the document is open, so Open must come before every
                // Add below.
                oDocA4.Open();

                //create some text:
                Paragraph someText = new Paragraph("Lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod tempor invidunt utlabore et dolore magna aliquyam erat, sed diam voluptua. At vero eos et accusam et justo duo doloreset ea rebum. Stet clita kasd gubergren, no sea takimata sanctus est Lorem ipsum dolor sit amet.");
                oDocA4.Add(someText);
                // A paragraph holding only a newline acts as a blank line separating groups of
                // text.
                oDocA4.Add(new Paragraph("\n"));
                oDocA4.Add(someText);
                oDocA4.Add(someText);
                oDocA4.Add(new Paragraph("\n"));
                oDocA4.Add(someText);
                oDocA4.Add(someText);
                oDocA4.Add(new Paragraph("\n"));
                oDocA4.Add(someText);
                oDocA4.Add(someText);
                oDocA4.Add(new Paragraph("\n"));
                oDocA4.Add(someText);
                // Content after this call starts on a new page, whatever space remains on the
                // current one.
                oDocA4.NewPage();
                oDocA4.Add(someText);
                oDocA4.Add(new Paragraph("\n"));
                oDocA4.Add(someText);
                oDocA4.Add(someText);
                oDocA4.Add(new Paragraph("\n"));
                oDocA4.Add(someText);
                oDocA4.Add(someText);
                // Close below finishes writing the PDF; without it the file is left incomplete.
                oDocA4.Add(new Paragraph("\n"));

                //finished, clean up
                oDocA4.Close();
            }
        }
    }
}
