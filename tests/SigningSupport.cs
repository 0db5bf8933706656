using com.quasato.pdf;
using com.quasato.sdk4csharp.impl;
using iTextSharp.text.pdf;
using OKMDigitalSignatureClient.Properties;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// What the user does in the signing dialogs, and what the stored PDF's signature says.
    /// </summary>
    static class SigningSupport
    {
        public const string Signer = "Security Test Signer";

        public static void Settings(bool preview, int page)
        {
            var s = OKMDigitalSignatureClient.Properties.Settings.Default;
            s.show_preview = preview;
            s.show_signature = true;
            s.sign_page = page;
            s.sign_expr_x = "PAGE_WIDTH-SIGN_WIDTH-36";
            s.sign_expr_y = "36";
            s.sign_width = "200";
            s.sign_height = "80";
            s.watermark_enable = false;
            s.watermark_image = string.Empty;
            s.Save();
        }

        /// <summary>
        /// A two-page sample PDF, made by the program's own generator.
        /// </summary>
        public static string SamplePdf(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            // The generator leaves its file open until it is collected: copy what it wrote.
            string made = Path.GetTempFileName();
            PDFHelper.generateTestPDF(made);
            File.Copy(made, file);
            return file;
        }

        /// <summary>
        /// Runs the action on the UI thread once the condition holds, letting the form load meanwhile.
        /// </summary>
        public static void Once(Func<bool> ready, Action action)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!ready() && DateTime.Now < end) Application.DoEvents();
            action();
        }

        public static void PickCertificate(Form f)
        {
            ComboBox box = ClientRun.Field<ComboBox>(f, "certificateBox");
            Once(() => box.Items.Count > 1, () => {
                box.SelectedIndex = Enumerable.Range(0, box.Items.Count).First(i => box.Items[i].ToString() == Signer);
                ClientRun.Field<Button>(f, "buttonAccept").PerformClick();
            });
        }

        /// <summary>
        /// Picks the repository folder by its path (one level under the root) in a folder tree.
        /// </summary>
        public static void PickFolder(Form f, string path, string button)
        {
            TreeView tree = ClientRun.Field<TreeView>(f, "treeView");
            Once(() => tree.Nodes.Count > 0, () => {
                TreeNode root = tree.Nodes[0];
                root.Expand();
                tree.SelectedNode = root.Nodes.Cast<TreeNode>().First(n => ((com.quasato.sdk4csharp.bean.Folder)n.Tag).path == path);
                if (button != null) ClientRun.Field<Button>(f, button).PerformClick();
            });
        }

        public static void Drop(params string[] files)
        {
            var args = new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            com.quasato.Program.mainForm.BeginInvoke(new Action(() => ClientRun.Call(com.quasato.Program.mainForm, "Form1_DragDrop", com.quasato.Program.mainForm, args)));
        }

        public static string[] Rows()
        {
            return (string[])com.quasato.Program.mainForm.Invoke(new Func<string[]>(() =>
                ClientRun.Field<DataGridView>(com.quasato.Program.mainForm, "dataGridView").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray()));
        }

        public static bool IsComplete(string file)
        {
            try
            {
                return Read(File.ReadAllBytes(file)).Verifies;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static OKMWebservices Repository(ClientRun run)
        {
            return new OKMWebservices(run.Repo, "user", "secret");
        }

        /// <summary>
        /// The one signature of the PDF: whether it verifies and covers the whole file, who signed,
        /// and its page and rectangle (llx, lly, urx, ury).
        /// </summary>
        public static Signature Read(byte[] pdf)
        {
            PdfReader reader = new PdfReader(pdf);
            AcroFields fields = reader.AcroFields;
            string name = fields.GetSignatureNames().Cast<string>().Single();
            PdfPkcs7 pkcs7 = fields.VerifySignature(name);
            float[] position = fields.GetFieldPositions(name);
            return new Signature
            {
                Verifies = pkcs7.Verify() && fields.SignatureCoversWholeDocument(name),
                Signer = PdfPkcs7.GetSubjectFields(pkcs7.SigningCertificate).GetField("CN"),
                Page = (int)position[0],
                Rect = position.Skip(1).Take(4).Select(v => (float)Math.Round(v)).ToArray()
            };
        }

        public class Signature
        {
            public bool Verifies;
            public string Signer;
            public int Page;
            public float[] Rect;
        }
    }
}
