/*
 * Lists the certificates from the logical certificate store in a drop-down and lets the user pick
 * one for signing. A blank first entry keeps Accept disabled until a real certificate is chosen.
 * Accept copies the chosen name and serial into the certificate property. Depending on the
 * test-sign and navigator-tree flags, it then hands the certificate to the sign manager and either
 * signs at once, opens the navigator tree, or asks whether to change the destination path. Cancel,
 * or closing the window without an OK result, clears the main form's queue.
 */
using com.quasato.bean;
using com.quasato.signature;
using com.quasato.util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace com.quasato.gui.form {

    public class CertificateSelectForm : Form {

        /// <summary>
        /// The constructor overwrites this false initializer with true, so a new form uses the
        /// navigator-tree flow unless setUsingNavigatorTree is called afterwards.
        /// </summary>
        bool using_Navigator_Tree = false;
        /// <summary>
        /// When true, Accept only stores the selection in certificate and hides the form; the sign
        /// manager is not touched.
        /// </summary>
        public bool testSignMode { get; set; } = false; //Save a certificate with latest (certiticate + serial) without doing signature

        private IContainer components = null;

        /// <summary>
        /// getCertificateValues overwrites the fields of this one object and returns it, so every
        /// accept on this form reuses the same instance.
        /// </summary>
        public Certificate certificate { get; set; } = new Certificate();

        private System.Windows.Forms.Label labelCertificate;
        private System.Windows.Forms.ComboBox certificateBox;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonAccept;

        public CertificateSelectForm() {
            InitializeComponent();
            // Closing through the window frame goes through CertificateSelectForm_FormClosed,
            // which treats any result other than OK as a cancel.
            this.FormClosed += new FormClosedEventHandler(this.CertificateSelectForm_FormClosed);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            using_Navigator_Tree = true;
            testSignMode = false;
        }

        /**
         * Initial load
         */
        private void CertificateSelectForm_Load(object sender, EventArgs e) {
            Logger.Instance.debug("CertificateSelectForm (CertificateSelectForm_Load): Start");
            List<ComboboxItem> entries = new List<ComboboxItem>();
            // Index 0 is a placeholder. With an empty store it is the only entry, so Accept can
            // never be enabled.
            entries.Add(new ComboboxItem { Text = "", Value = "" });
            List<Certificate> certificates = LogicalCertificateStore.getCertificatesList;
            foreach (Certificate certificate in certificates) {
                ComboboxItem item = new ComboboxItem();
                item.Text = certificate.certificateName;
                item.Value = certificate.serialNumber;
                entries.Add(item);
            }
            // Binding may already raise SelectedIndexChanged, so the index and the Accept state
            // are set explicitly afterwards to fix the starting state.
            certificateBox.DataSource = entries;
            certificateBox.DisplayMember = "Text";
            certificateBox.ValueMember = "Value";
            certificateBox.SelectedIndex = 0;
            buttonAccept.Enabled = false;

            // Overwrites the designer's placeholder texts with the current translations; being
            // public, it can be called again to re-apply them.
            langRefresh();
            Logger.Instance.debug("CertificateSelectForm (CertificateSelectForm_Load): Count= " + certificates.Count.ToString());
        }

        /**
        * Refresh language
        */
        public void langRefresh() {
            this.Text = Program.dictionary.getTranslation("form.certificate.title");
            labelCertificate.Text = Program.dictionary.getTranslation("form.certificate");
            buttonCancel.Text = Program.dictionary.getTranslation("button.cancel");
            buttonAccept.Text = Program.dictionary.getTranslation("button.accept");
        }

        private void buttonCancel_Click(object sender, EventArgs e) {
            executeCancel();
        }

        private void buttonAccept_Click(object sender, EventArgs e) {
            // A dialog ended by its result gives the other windows back, which a bare Hide does not
            // do under Mono.
            DialogResult = DialogResult.OK;
            if (!testSignMode) {
                if (!using_Navigator_Tree) {
                    Program.signManager.setCertificate(getCertificateValues());
                    Hide();
                    Program.signManager.sign();

                } else {
                    // The certificate is handed over before the form hides, so the sign or
                    // navigator-tree step that follows already has it.
                    Program.signManager.setCertificate(getCertificateValues());
                    Hide();
                    // With no destination path yet, the tree is shown to choose one. With a path,
                    // the user is asked: Yes reopens the tree to pick another, No signs with the
                    // existing path.
                    if (!Program.signManager.isDstPath()) {
                        Program.mainForm.showNavigatorTree();

                    } else {
                        // The translated question's first placeholder receives a line break
                        // followed by the current destination path.
                        DialogResult result = MessageBox.Show(String.Format(Program.dictionary.getTranslation("message.change.path.question"), Environment.NewLine + Program.signManager.getDstPath()), Program.dictionary.getTranslation("message.change.path"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (result == DialogResult.Yes) {
                            Program.mainForm.showNavigatorTree();
                        } else {
                            Program.signManager.sign();
                        }
                    }
                }
            } else {
                certificate = getCertificateValues();
                Hide();
            }
        }

        private void certificateBox_SelectedIndexChanged(object sender, EventArgs e) {
            // Index 0 is the blank placeholder, so only a real certificate enables Accept.
            buttonAccept.Enabled = certificateBox.SelectedIndex > 0;
        }

        private void CertificateSelectForm_FormClosed(object sender, FormClosedEventArgs e) {
            // Closing the window counts as a cancel and clears the queue. Accept ends a dialog with
            // OK, which closes it too, and leaves the queue to the signing that it started.
            if (DialogResult != DialogResult.OK) {
                executeCancel();
            }
        }

        private void executeCancel() {
            DialogResult = DialogResult.Cancel;
            // Drops whatever the main form has queued for signing, so nothing pending survives a
            // cancel.
            Program.mainForm.clearQueue();
            Hide();
        }

        public void setUsingNavigatorTree(bool navigatorTree) {
            using_Navigator_Tree = navigatorTree;
        }

        public bool getUsingNavigatorTree() {
            return using_Navigator_Tree;
        }

        private Certificate getCertificateValues() {
            // Only reached from Accept, which is enabled only when an entry past the placeholder
            // is selected.
            certificate.certificateName = certificateBox.SelectedItem.ToString();
            certificate.serialNumber = certificateBox.SelectedValue.ToString();

            return certificate;
        }

        /**
         * Release managed and unmanaged resources
         */
        protected override void Dispose(bool disposing) {
            // components stays null unless the designer code creates it, so the check avoids
            // disposing nothing.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /**
         * Required method for Designer support - do not modify the contents of this method with the code editor.
         */
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertificateSelectForm));
            this.labelCertificate = new System.Windows.Forms.Label();
            this.certificateBox = new System.Windows.Forms.ComboBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonAccept = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelCertificate
            // 
            this.labelCertificate.AutoSize = true;
            this.labelCertificate.Location = new System.Drawing.Point(27, 16);
            this.labelCertificate.Name = "labelCertificate";
            this.labelCertificate.Size = new System.Drawing.Size(35, 13);
            this.labelCertificate.TabIndex = 0;
            this.labelCertificate.Text = "label1";
            // 
            // certificateBox
            // 
            this.certificateBox.FormattingEnabled = true;
            this.certificateBox.Location = new System.Drawing.Point(90, 13);
            this.certificateBox.Name = "certificateBox";
            this.certificateBox.Size = new System.Drawing.Size(237, 21);
            this.certificateBox.TabIndex = 1;
            this.certificateBox.SelectedIndexChanged += new System.EventHandler(this.certificateBox_SelectedIndexChanged);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(224, 43);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonAccept
            // 
            this.buttonAccept.Location = new System.Drawing.Point(119, 43);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new System.Drawing.Size(75, 23);
            this.buttonAccept.TabIndex = 3;
            this.buttonAccept.Text = "accept";
            this.buttonAccept.UseVisualStyleBackColor = true;
            this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
            // 
            // CertificateSelectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(359, 74);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.certificateBox);
            this.Controls.Add(this.labelCertificate);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CertificateSelectForm";
            this.Text = "DigitalSignature";
            this.Load += new System.EventHandler(this.CertificateSelectForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
