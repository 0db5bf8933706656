/*
 * Signs sample PDFs end to end through the running client: files dropped on the main window,
 * picked in the repository explorer, or named by a uuid on the command line are signed with the
 * test signer's certificate and stored in the folder repository. Each stored file's one signature
 * is then checked for validity, signer, page and rectangle. Settings saved before the client
 * starts choose preview and page; dialogs are answered by actions queued per form type and message
 * boxes from Answers. Waits read the grid rows, whose text gives each file's outcome (Added,
 * Updated, Skipped, Error, or Añadido in Spanish) and its path.
 */
using com.quasato;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class SigningTests
    {
        private static ClientRun NewRun(string language = "en")
        {
            // The client keeps its downloads and temporary files in <documents>\QuasaTo.
            Directory.CreateDirectory(Path.Combine(TestSupport.Documents, "QuasaTo"));
            // The "signed" folder is made before the client starts, so the folder tree lists it as
            // /okm:root/signed.
            return new ClientRun(language, null, r => Directory.CreateDirectory(Path.Combine(r.Repo, "signed")));
        }

        private static void AssertSigned(string file, int page, params float[] rect)
        {
            // The rectangle is compared as rounded llx, lly, urx, ury; with width 200, height 80,
            // X "PAGE_WIDTH-SIGN_WIDTH-36" and Y 36, a 595-wide page gives 359, 36, 559, 116.
            SigningSupport.Signature signature = SigningSupport.Read(File.ReadAllBytes(file));
            Assert.True(signature.Verifies);
            Assert.Equal(SigningSupport.Signer, signature.Signer);
            Assert.Equal(page, signature.Page);
            Assert.Equal(rect, signature.Rect);
        }

        [Fact]
        public void DroppedPdfsAndFoldersAreSignedIntoTheChosenFolder()
        {
            // No preview and page setting 0, which puts the signature on page 1.
            SigningSupport.Settings(false, 0);
            using (var run = NewRun())
            {
                string local = TestSupport.NewFolder();
                string a = SigningSupport.SamplePdf(local, "a.pdf");
                // The dropped folder's PDF is signed too; the text file is not.
                SigningSupport.SamplePdf(Path.Combine(local, "more"), "b.pdf");
                File.WriteAllText(Path.Combine(local, "notes.txt"), "not a pdf");
                // Each action is queued once; later drops in this run keep the certificate and
                // folder chosen here.
                run.When("CertificateSelectForm", SigningSupport.PickCertificate);
                run.When("TreeForm", f => SigningSupport.PickFolder(f, "/okm:root/signed", "buttonAccept"));
                SigningSupport.Drop(a, Path.Combine(local, "more"), Path.Combine(local, "notes.txt"));
                // Two Added rows, one per PDF; the text file adds no such row.
                ClientRun.Wait(() => SigningSupport.Rows().Count(r => r.StartsWith("Added /okm:root/signed/")) == 2);

                string stored = Path.Combine(run.Repo, "signed", "a.pdf");
                AssertSigned(stored, 1, 359, 36, 559, 116);
                AssertSigned(Path.Combine(run.Repo, "signed", "b.pdf"), 1, 359, 36, 559, 116);
                // The repository also marks the stored document as signed.
                Assert.True(SigningSupport.Repository(run).property.isSigned("/okm:root/signed/a.pdf"));
                Assert.False(File.Exists(Path.Combine(run.Repo, "signed", "notes.txt")));

                // Again: keep the certificate and the folder, and answer No to a new version.
                byte[] before = File.ReadAllBytes(stored);
                // The three No answers are used in the order the message boxes show.
                run.Answers.Enqueue(DialogResult.No);
                run.Answers.Enqueue(DialogResult.No);
                run.Answers.Enqueue(DialogResult.No);
                SigningSupport.Drop(a);
                // Answering No to the new version gives a Skipped row, and the stored bytes stay
                // the same.
                ClientRun.Wait(() => SigningSupport.Rows().Contains("Skipped /okm:root/signed/a.pdf"));
                Assert.True(run.SawMessage("The document /okm:root/signed/a.pdf already exists"));
                Assert.Equal(before, File.ReadAllBytes(stored));
            }
        }

        [Fact]
        public void UploadFailureMarksTheRowAsError()
        {
            SigningSupport.Settings(false, 0);
            using (var run = NewRun())
            {
                string a = SigningSupport.SamplePdf(TestSupport.NewFolder(), "a.pdf");
                run.When("CertificateSelectForm", SigningSupport.PickCertificate);
                // The folder is picked while it still exists and removed before Accept, so the
                // upload fails after signing.
                run.When("TreeForm", f => {
                    SigningSupport.PickFolder(f, "/okm:root/signed", null);
                    // The folder goes away on the server before the signed file reaches it.
                    Directory.Delete(Path.Combine(run.Repo, "signed"));
                    ClientRun.Field<Button>(f, "buttonAccept").PerformClick();
                });
                SigningSupport.Drop(a);
                // The failure marks that file's row as Error.
                ClientRun.Wait(() => SigningSupport.Rows().Contains("Error /okm:root/signed/a.pdf"));
                // The user's own file stays where it was.
                Assert.True(File.Exists(a));
            }
        }

        private static void Click(string form, string button)
        {
            Form f = ClientRun.Field<Form>(Program.mainForm, form);
            // BeginInvoke keeps the test thread free while the click opens the certificate and
            // folder dialogs.
            Program.mainForm.BeginInvoke(new System.Action(() => ClientRun.Field<Button>(f, button).PerformClick()));
        }

        private static string[] Shown(ClientRun run)
        {
            return run.OnUi(() => {
                Form f = ClientRun.Field<Form>(Program.mainForm, "pdfPreviewForm");
                // The counter, the file name and the viewer's Text, which holds the path of the
                // shown file.
                return new[] { "labelCountDocs", "labelDocumentName", "axAcroPDFView" }.Select(c => ClientRun.Field<Control>(f, c).Text).ToArray();
            });
        }

        [Fact]
        public void PreviewSignsTheShownFileThenAllAndClosingEmptiesTheQueue()
        {
            // Preview on and page setting 1, the last page: the two-page samples are signed on
            // page 2.
            SigningSupport.Settings(true, 1);
            using (var run = NewRun("es"))
            {
                string local = TestSupport.NewFolder();
                string a = SigningSupport.SamplePdf(local, "a.pdf");
                SigningSupport.SamplePdf(Path.Combine(local, "more"), "b.pdf");
                SigningSupport.SamplePdf(Path.Combine(local, "more"), "c.pdf");
                File.WriteAllText(Path.Combine(local, "notes.txt"), "not a pdf");
                // Three PDFs are queued, one from the drop and two from the folder, and the
                // preview shows the first.
                SigningSupport.Drop(a, Path.Combine(local, "more"), Path.Combine(local, "notes.txt"));
                ClientRun.Wait(() => SigningSupport.Rows().Length == 3 && run.OnUi(() => ClientRun.Field<Form>(Program.mainForm, "pdfPreviewForm").Visible));
                Assert.Equal(new[] { "Documento 1 de 3", "Documento: a.pdf", a }, Shown(run));

                run.When("CertificateSelectForm", SigningSupport.PickCertificate);
                run.When("TreeForm", f => SigningSupport.PickFolder(f, "/okm:root/signed", "buttonAccept"));
                Click("pdfPreviewForm", "buttonSing");
                // In preview the row shows the local path of the file, not its repository path.
                ClientRun.Wait(() => SigningSupport.Rows().Contains("Añadido " + a));
                // Signing one file takes it off the queue, so the counter drops to 1 of 2.
                ClientRun.Wait(() => Shown(run)[0] == "Documento 1 de 2");
                // The next document is read from the queue, so the order of the folder's files is
                // not assumed.
                string next = run.OnUi(() => Program.mainForm.fileQuequ[0].path);
                Assert.Equal(new[] { "Documento 1 de 2", "Documento: " + Path.GetFileName(next), next }, Shown(run));

                // Sign again, keeping the certificate and the folder: the shown document is stored.
                run.Answers.Enqueue(DialogResult.No);
                // Two No answers keep the certificate and the folder.
                run.Answers.Enqueue(DialogResult.No);
                Click("pdfPreviewForm", "buttonSing");
                ClientRun.Wait(() => SigningSupport.Rows().Contains("Añadido " + next));
                // The second signing signs only the shown document, so exactly two rows say
                // Añadido.
                Assert.Equal(2, SigningSupport.Rows().Count(r => r.StartsWith("Añadido ")));

                // Apply to all, keeping the certificate and the folder.
                run.Answers.Enqueue(DialogResult.No);
                run.Answers.Enqueue(DialogResult.No);
                // The check box is set on the UI thread; it stays checked on this preview form for
                // the later drops.
                run.OnUi(() => ClientRun.Field<CheckBox>(ClientRun.Field<Form>(Program.mainForm, "pdfPreviewForm"), "checkBoxApplyAll").Checked = true);
                Click("pdfPreviewForm", "buttonSing");
                // Apply to all signs the one file left, making three.
                ClientRun.Wait(() => SigningSupport.Rows().Count(r => r.StartsWith("Añadido ")) == 3);
                foreach (string name in new[] { "a.pdf", "b.pdf", "c.pdf" })
                {
                    // All three are on page 2 with the same rectangle, since the samples share one
                    // page size.
                    AssertSigned(Path.Combine(run.Repo, "signed", name), 2, 359, 36, 559, 116);
                }

                SigningSupport.Drop(SigningSupport.SamplePdf(local, "d.pdf"));
                // Queuing one file shows the preview again.
                ClientRun.Wait(() => run.OnUi(() => Program.mainForm.fileQuequ.Count == 1 && ClientRun.Field<Form>(Program.mainForm, "pdfPreviewForm").Visible));
                // Closing the preview empties the queue and the grid, and nothing is stored.
                run.OnUi(() => ClientRun.Field<Form>(Program.mainForm, "pdfPreviewForm").Close());
                ClientRun.Wait(() => SigningSupport.Rows().Length == 0);
                Assert.Empty(run.OnUi(() => Program.mainForm.fileQuequ));
                Assert.False(File.Exists(Path.Combine(run.Repo, "signed", "d.pdf")));

                // A page picked in a preview, while Apply to all is still checked: the batch signs at
                // the configured place on the first page.
                SigningSupport.Settings(true, 2);
                // Two No answers keep the certificate and folder for this signing.
                run.Answers.Enqueue(DialogResult.No);
                run.Answers.Enqueue(DialogResult.No);
                SigningSupport.Drop(SigningSupport.SamplePdf(local, "f.pdf"));
                ClientRun.Wait(() => run.OnUi(() => Program.mainForm.fileQuequ.Count == 1 && ClientRun.Field<Form>(Program.mainForm, "pdfPreviewForm").Visible));
                Click("pdfPreviewForm", "buttonSing");
                ClientRun.Wait(() => SigningSupport.Rows().Contains("Añadido " + Path.Combine(local, "f.pdf")));
                // Page 1 at the configured place, not page 2.
                AssertSigned(Path.Combine(run.Repo, "signed", "f.pdf"), 1, 359, 36, 559, 116);

                // Without preview again, a drop signs what it queues.
                SigningSupport.Settings(false, 1);
                run.Answers.Enqueue(DialogResult.No);
                run.Answers.Enqueue(DialogResult.No);
                // With preview off the file is signed on drop and the row shows its repository
                // path.
                SigningSupport.Drop(SigningSupport.SamplePdf(local, "e.pdf"));
                ClientRun.Wait(() => SigningSupport.Rows().Contains("Añadido /okm:root/signed/e.pdf"));
                // The queue counter is back to 0.
                Assert.Equal("Archivos en cola: 0", run.OnUi(() => ClientRun.Field<ToolStripItem>(Program.mainForm, "statusLabel").Text));
            }
        }

        [Fact]
        public void DynamicPagePlacesTheSignatureWhereTheUserPutsItAndCancelStoresNothing()
        {
            // Page setting 2 lets the user place the signature in a preview for each file.
            SigningSupport.Settings(false, 2);
            using (var run = NewRun())
            {
                string local = TestSupport.NewFolder();
                string a = SigningSupport.SamplePdf(local, "a.pdf");
                string b = SigningSupport.SamplePdf(local, "b.pdf");
                run.When("CertificateSelectForm", SigningSupport.PickCertificate);
                run.When("TreeForm", f => SigningSupport.PickFolder(f, "/okm:root/signed", "buttonAccept"));
                // Two actions for the same form are used in order: the first showing, for a.pdf,
                // is cancelled and the second, for b.pdf, is accepted on page 2.
                run.When("SignaturePreviewForm", f => ClientRun.Field<Button>(f, "buttonCancel").PerformClick());
                run.When("SignaturePreviewForm", f => {
                    ClientRun.Field<NumericUpDown>(f, "pageSelector").Value = 2;
                    ClientRun.Field<Button>(f, "buttonAccept").PerformClick();
                });
                SigningSupport.Drop(a, b);
                ClientRun.Wait(() => SigningSupport.Rows().Contains("Added /okm:root/signed/b.pdf"));
                // Page 2, a 200 by 80 box at 36, 36.
                AssertSigned(Path.Combine(run.Repo, "signed", "b.pdf"), 2, 36, 36, 236, 116);
                // The cancelled file is not stored.
                Assert.False(File.Exists(Path.Combine(run.Repo, "signed", "a.pdf")));

                // A watermark image moved away since it was configured fails that file, not the client.
                var settings = OKMDigitalSignatureClient.Properties.Settings.Default;
                // Watermarking is turned on with an image path that does not exist.
                settings.watermark_enable = true;
                settings.watermark_image = Path.Combine(local, "moved.png");
                settings.Save();
                run.Answers.Enqueue(DialogResult.No);
                run.Answers.Enqueue(DialogResult.No);
                run.When("SignaturePreviewForm", f => ClientRun.Field<Button>(f, "buttonAccept").PerformClick());
                SigningSupport.Drop(SigningSupport.SamplePdf(local, "c.pdf"));
                // That file's row shows Error while the main window stays open.
                ClientRun.Wait(() => SigningSupport.Rows().Contains("Error /okm:root/signed/c.pdf"));
                Assert.True(run.OnUi(() => Program.mainForm.Visible));
            }
        }

        [Fact]
        public void SearchSignsThePickedDocumentsAsNewVersions()
        {
            SigningSupport.Settings(false, 0);
            using (var run = NewRun())
            {
                // The files are made straight in the repository folder; only the two PDFs are
                // expected in the explorer's list.
                SigningSupport.SamplePdf(Path.Combine(run.Repo, "docs"), "one.pdf");
                SigningSupport.SamplePdf(Path.Combine(run.Repo, "docs"), "two.pdf");
                File.WriteAllText(Path.Combine(run.Repo, "docs", "readme.txt"), "text");
                // The uuid taken before signing shows later that the same document got a new
                // version.
                string uuid = SigningSupport.Repository(run).repository.getNodeUuid("/okm:root/docs/one.pdf");
                run.When("ExplorerForm", f => {
                    SigningSupport.PickFolder(f, "/okm:root/docs", null);
                    ListView list = ClientRun.Field<ListView>(f, "listView");
                    SigningSupport.Once(() => list.Items.Count > 0, () => {
                        Assert.Equal(2, list.Items.Count);
                        foreach (ListViewItem item in list.Items) item.Selected = true;
                        // Both PDFs are selected and handed to signing.
                        ClientRun.Field<Button>(f, "buttonSelect").PerformClick();
                    });
                });
                run.When("CertificateSelectForm", SigningSupport.PickCertificate);
                run.Menu("mSearchMenuItem");
                ClientRun.Wait(() => SigningSupport.Rows().Count(r => r.StartsWith("Updated /okm:root/docs/")) == 2);
                AssertSigned(Path.Combine(run.Repo, "docs", "one.pdf"), 1, 359, 36, 559, 116);
                AssertSigned(Path.Combine(run.Repo, "docs", "two.pdf"), 1, 359, 36, 559, 116);
                // The same uuid after signing: the document was updated, not replaced by a new
                // one.
                Assert.Equal(uuid, SigningSupport.Repository(run).repository.getNodeUuid("/okm:root/docs/one.pdf"));
                Assert.True(SigningSupport.Repository(run).property.isSigned(uuid));
            }
        }

        [Fact]
        public void StartedWithAUuidConvertsSignsAndChecksIn()
        {
            SigningSupport.Settings(false, 0);
            // One repository folder shared by several client runs; prepare sets it as Repo before
            // each config is written.
            string repo = TestSupport.NewFolder();
            Directory.CreateDirectory(Path.Combine(repo, "docs"));
            File.WriteAllText(Path.Combine(repo, "docs", "report.txt"), "Quarterly report");
            File.WriteAllText(Path.Combine(repo, "docs", "sheet.ods"), "cannot be converted");
            var sdk = new com.quasato.sdk4csharp.impl.OKMWebservices(repo, "user", "secret");
            // The text file is converted, and the ods file is used below as one that cannot be.
            string text = sdk.repository.getNodeUuid("/okm:root/docs/report.txt");
            string other = sdk.repository.getNodeUuid("/okm:root/docs/sheet.ods");
            string pdf = Path.Combine(repo, "docs", "report.pdf");
            // The first run creates report.pdf; the second finds it exists and the default Yes
            // adds a new version, so the message shows only when again is true.
            foreach (bool again in new[] { false, true })
            {
                using (var run = new ClientRun("en", text, r => r.Repo = repo))
                {
                    run.When("CertificateSelectForm", SigningSupport.PickCertificate);
                    // The converted PDF beside the source file is the one signed and checked in.
                    ClientRun.Wait(() => SigningSupport.Rows().Contains("Updated /okm:root/docs/report.pdf"));
                    Assert.Equal(again, run.SawMessage("The document /okm:root/docs/report.pdf already exists"));
                    AssertSigned(pdf, 1, 359, 36, 559, 116);
                }
            }
            // No to a new version leaves both documents as they are.
            byte[] before = File.ReadAllBytes(pdf);
            using (var run = new ClientRun("en", text, r => r.Repo = repo))
            {
                run.When("CertificateSelectForm", SigningSupport.PickCertificate);
                // No to the new version.
                run.Answers.Enqueue(DialogResult.No);
                ClientRun.Wait(() => run.SawMessage("The document /okm:root/docs/report.pdf already exists"));
                // Waits long enough for a row to have appeared if the client had gone on; none
                // should.
                System.Threading.Thread.Sleep(5000);
                Assert.Empty(SigningSupport.Rows());
                Assert.Equal(before, File.ReadAllBytes(pdf));
            }
            using (var run = new ClientRun("en", other, r => r.Repo = repo))
            {
                // The ods document cannot be converted, and the client says so.
                ClientRun.Wait(() => run.SawMessage("The document cannot be converted to PDF."));
            }
        }

        [Fact]
        public void GeneratePdfSignsASampleWithTheWatermark()
        {
            using (var run = NewRun())
            {
                // A filled 60 by 30 image, so the watermark has content to embed.
                string image = Path.Combine(run.Home, "stamp.png");
                using (var bitmap = new System.Drawing.Bitmap(60, 30))
                {
                    using (var g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.SteelBlue);
                    bitmap.Save(image);
                }
                // The temp PDFs that exist now are excluded when looking for the generated one.
                string[] before = Directory.GetFiles(Path.GetTempPath(), "*.pdf");
                run.When("SignConfigurationForm", f => {
                    // Last page, a box at 100, 200, and the watermark at opacity 0.5 and scale 1.
                    ClientRun.Field<ComboBox>(f, "comboBoxPages").SelectedIndex = 1;
                    ClientRun.Field<TextBox>(f, "textBoxExprX").Text = "100";
                    ClientRun.Field<TextBox>(f, "textBoxExprY").Text = "200";
                    ClientRun.Field<CheckBox>(f, "checkBoxAddWatermark").Checked = true;
                    ClientRun.Field<TextBox>(f, "textBoxWatermarkPath").Text = image;
                    ClientRun.Field<NumericUpDown>(f, "numericUpDownOpacity").Value = 0.5m;
                    ClientRun.Field<NumericUpDown>(f, "numericUpDownScale").Value = 1m;
                    ClientRun.Field<Button>(f, "buttonGeneratePDF").PerformClick();
                });
                run.When("CertificateSelectForm", SigningSupport.PickCertificate);
                // No program opens PDFs here, so handing the file to the system fails after it is written.
                run.When("ThreadExceptionDialog", f => f.Close());
                run.Menu("mSignConfigurationMenuItem");
                string made = null;
                // A new temp PDF may be seen before it is fully written, so the first new one
                // whose signature verifies is taken; IsComplete gives false on any read error.
                ClientRun.Wait(() => (made = Directory.GetFiles(Path.GetTempPath(), "*.pdf").Except(before).FirstOrDefault(SigningSupport.IsComplete)) != null);
                // Page 2 with a 200 by 80 box from 100, 200, so it ends at 300, 280.
                AssertSigned(made, 2, 100, 200, 300, 280);
                // The "/Image" name in the raw file shows that an image was embedded as the
                // watermark.
                Assert.Contains("/Image", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(made)));
            }
        }
    }
}
