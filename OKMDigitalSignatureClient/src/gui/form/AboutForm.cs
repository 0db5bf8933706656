/*
 * Shows a small dialog with the product name and the executing assembly's version. Its texts come
 * from the shared dictionary once that has been loaded.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace com.quasato.gui.form
{
    /// <summary>
    /// Product name and the program's version.
    /// </summary>
    public class AboutForm : Form
    {
        private Label labelProduct;
        private Label labelVersion;
        private Button buttonClose;

        public AboutForm()
        {
            InitializeComponent();
            langRefresh();
        }

        public void langRefresh()
        {
            // Without a dictionary, the designer's fixed texts stay in place.
            if (Program.dictionary == null) return;
            this.Text = Program.dictionary.getTranslation("form.about.title");
            labelProduct.Text = Program.dictionary.getTranslation("form.about.product");
            labelVersion.Text = Program.dictionary.getTranslation("form.about.version") + " " + Assembly.GetExecutingAssembly().GetName().Version;
            buttonClose.Text = Program.dictionary.getTranslation("button.close");
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a form shown with ShowDialog; a modeless one is hidden
            // instead, so it can be shown again.
            DialogResult = DialogResult.OK;
            if (!Modal) Hide();
        }

        private void InitializeComponent()
        {
            this.labelProduct = new Label();
            this.labelVersion = new Label();
            this.buttonClose = new Button();
            this.SuspendLayout();

            this.labelProduct.AutoSize = true;
            this.labelProduct.Font = new Font(this.Font.FontFamily, 10F, FontStyle.Bold);
            this.labelProduct.Location = new Point(20, 20);
            this.labelProduct.Name = "labelProduct";
            this.labelProduct.Text = "QuasaTo Digital Signature Client";

            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new Point(20, 50);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;

            this.buttonClose.Location = new Point(247, 80);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);

            this.AcceptButton = this.buttonClose;
            this.CancelButton = this.buttonClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(334, 115);
            this.Controls.Add(this.labelProduct);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
