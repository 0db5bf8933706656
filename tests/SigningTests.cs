using com.quasato;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class SigningTests
    {
        private static ClientRun NewRun(string uuid = null)
        {
            // The client keeps its downloads and temporary files in <documents>\QuasaTo.
            Directory.CreateDirectory(Path.Combine(TestSupport.Documents, "QuasaTo"));
            return new ClientRun("en", uuid, r => Directory.CreateDirectory(Path.Combine(r.Repo, "signed")));
        }

        private static void AssertSigned(string file, int page, params float[] rect)
        {
            SigningSupport.Signature signature = SigningSupport.Read(File.ReadAllBytes(file));
            Assert.True(signature.Verifies);
            Assert.Equal(SigningSupport.Signer, signature.Signer);
            Assert.Equal(page, signature.Page);
            Assert.Equal(rect, signature.Rect);
        }

        [Fact]
        public void DroppedPdfsAndFoldersAreSignedIntoTheChosenFolder()
        {
            SigningSupport.Settings(false, 0);
            using (var run = NewRun())
            {
                string local = TestSupport.NewFolder();
                string a = SigningSupport.SamplePdf(local, "a.pdf");
                SigningSupport.SamplePdf(Path.Combine(local, "more"), "b.pdf");
                File.WriteAllText(Path.Combine(local, "notes.txt"), "not a pdf");
                run.When("CertificateSelectForm", SigningSupport.PickCertificate);
                run.When("TreeForm", f => SigningSupport.PickFolder(f, "/okm:root/signed", "buttonAccept"));
                SigningSupport.Drop(a, Path.Combine(local, "more"), Path.Combine(local, "notes.txt"));
                ClientRun.Wait(() => SigningSupport.Rows().Count(r => r.StartsWith("Added /okm:root/signed/")) == 2);

                string stored = Path.Combine(run.Repo, "signed", "a.pdf");
                AssertSigned(stored, 1, 359, 36, 559, 116);
                AssertSigned(Path.Combine(run.Repo, "signed", "b.pdf"), 1, 359, 36, 559, 116);
                Assert.True(SigningSupport.Repository(run).property.isSigned("/okm:root/signed/a.pdf"));
                Assert.False(File.Exists(Path.Combine(run.Repo, "signed", "notes.txt")));

                // Again: keep the certificate and the folder, and answer No to a new version.
                byte[] before = File.ReadAllBytes(stored);
                run.Answers.Enqueue(DialogResult.No);
                run.Answers.Enqueue(DialogResult.No);
                run.Answers.Enqueue(DialogResult.No);
                SigningSupport.Drop(a);
                ClientRun.Wait(() => SigningSupport.Rows().Contains("Skipped /okm:root/signed/a.pdf"));
                Assert.True(run.SawMessage("The document /okm:root/signed/a.pdf already exists"));
                Assert.Equal(before, File.ReadAllBytes(stored));
            }
        }
    }
}
