/*
 * Shows the PDF files queued on the main form one at a time in an embedded Acrobat viewer and
 * starts their signing from there. The shown position is kept in index, which next, back and
 * loadPdf move and check against Program.mainForm.fileQuequ. Every visible label text comes from
 * the dictionary through translation keys. The Sign button picks batch mode (Apply to all checked)
 * or single mode, makes sure the sign manager has a certificate and a destination path, and then
 * calls its sign method. Closing the window by hand only hides it and clears the main form, so the
 * same instance is reused.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using com.quasato.sdk4csharp.impl;
using com.quasato.util;
using com.quasato.bean;


namespace com.quasato.gui.form
{
    public partial class PDFPreviewForm : Form
    {
        /// <summary>
        /// Source of all translated texts. reload replaces it, and every label update reads it
        /// again, so a new dictionary takes effect on the next loadPdf.
        /// </summary>
        private com.quasato.util.DictionaryHelper dictionary;
        /// <summary>
        /// index is the zero-based position of the shown document in Program.mainForm.fileQuequ;
        /// count goes up once per single-mode sign attempt that does not return early.
        /// </summary>
        private int index,count;
        public PDFPreviewForm(com.quasato.util.DictionaryHelper dictionary, com.quasato.sdk4csharp.impl.OKMWebservices webservice)
        {
            this.dictionary = dictionary;
            // The dictionary is assigned before the controls are built; the Load handler wired
            // here calls loadPdf when the form is first shown.
            InitializeComponent();
            this.index = 0;
            this.count = 0;
        }

        /// <summary>
        /// Swaps the dictionary and rewrites every fixed text. The count label is reset to zero of
        /// zero and the name to empty until the next loadPdf.
        /// </summary>
        public void reload(DictionaryHelper dictionary, OKMWebservices webservice)
        {
            this.dictionary = dictionary;
            this.langRefresh();
        }

        public void langRefresh()
        {
            this.Text = dictionary.getTranslation("form.pdf.preview.title");

            //Labels
            this.labelCountDocs.Text = string.Format(dictionary.getTranslation("form.pdf.preview.label.count.documents"),0,0);
            // Each translation is a format string. The count text takes {0} for the position and
            // {1} for the total, and the name text takes {0} for the file name. A placeholder
            // beyond the passed arguments makes string.Format throw.
            this.labelDocumentName.Text = string.Format(dictionary.getTranslation("form.pdf.preview.label.document.name"),"");

            //Checkbox
            this.checkBoxApplyAll.Text = dictionary.getTranslation("form.pdf.preview.checkbox.aplly.all");

            //Buttons
            this.buttonSing.Text = dictionary.getTranslation("form.pdf.preview.button.sign");
        }

        /// <summary>
        /// Lets a caller set both numbers directly, unlike setLabelFileQueqe, which always takes
        /// the total from the queue.
        /// </summary>
        public void setLabelCountDocs(int actual, int count)
        {
            this.labelCountDocs.Text = string.Format(dictionary.getTranslation("form.pdf.preview.label.count.documents"),actual,count);
        }

        private void PDFPreviewForm_Load(object sender, EventArgs e)
        {
            // When Apply to all is unchecked, enabledNavigationButtons resets index to 0 and loads
            // that document again.
            loadPdf();
            enabledNavigationButtons();
        }

		/// <summary>
		/// The argument is already one-based because loadPdf passes this.index + 1. With three
		/// queued files and the first shown, the label reads 1 of 3.
		/// </summary>
		private void setLabelFileQueqe(int index)
        {
            labelCountDocs.Text = string.Format(dictionary.getTranslation("form.pdf.preview.label.count.documents"), index, Program.mainForm.fileQuequ.Count());
		}

        private void buttonNext_Click(object sender, EventArgs e)
        {
            next();
        }

        private void next()
        {
            
            // Stops at the last entry. With a queue of 3, index goes 0, 1, 2 and then stays at 2.
            // With an empty queue, Count-1 is -1 and nothing happens.
            if (this.index < Program.mainForm.fileQuequ.Count-1)
            { 
                this.index++;
                loadPdf();
            }
        }
        private void buttonBack_Click(object sender, EventArgs e)
        {
            back();
        }
        private void back()
        {
            // Stops at the first entry, so index never goes below 0.
            if (this.index >= 1)
            {
                this.index--;
                loadPdf();
            }
        }
        public void loadPdf()
        { 
            // Does nothing when index is outside the queue, including when the queue is empty. The
            // labels and the viewer then keep what they showed before.
            if(index >= 0 && index < Program.mainForm.fileQuequ.Count)
            {
                this.setLabelFileQueqe(this.index + 1);

                labelDocumentName.Text = string.Format(dictionary.getTranslation("form.pdf.preview.label.document.name"), Path.GetFileName(Program.mainForm.fileQuequ[this.index].path));

                // The viewer opens the entry's path property.
                this.axAcroPDFView.LoadFile(Program.mainForm.fileQuequ[this.index].path);
                // Repaints the form so the new labels and document appear at once.
                this.Refresh();
            }
        }

        /// <summary>
        /// Both branches follow the same steps: set the preview and mode flags, refuse while the
        /// sign manager is busy, make sure a certificate is chosen or confirmed, make sure a
        /// destination is known, then sign. They differ in single mode, in how a missing
        /// certificate is handled and in which queue entries are checked for a destination.
        /// </summary>
        private void buttonSing_Click(object sender, EventArgs e)
        {
            if (checkBoxApplyAll.Checked)
            {
                try
                {
                    Program.mainForm.PDF = false;
                    Program.mainForm.getCertificateSelectForm().testSignMode = true;
                    Program.signManager.setPreviewMode(true);
                    // This is the only setup line that differs from the single-mode branch, which
                    // passes true.
                    Program.signManager.setSingleMode(false);
                    
                    if (Program.signManager != null && (Program.signManager.isBusy()))
                        MessageBox.Show(dictionary.getTranslation("message.wait.until.finish"), dictionary.getTranslation("message.warning.title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                    {
                        if (Program.mainForm.fileQuequ.Count>0)
                        {
                            // Without a certificate, the selection dialog is shown and its result
                            // is handed to the sign manager as it is. With a certificate, the user
                            // is asked whether to change it, and the current name is shown on a
                            // new line.
                            if (!Program.signManager.isCertificate())
                            {
                                Program.mainForm.getCertificateSelectForm().ShowDialog();
                                Program.signManager.setCertificate(Program.mainForm.getCertificateSelectForm().certificate);
                            }
                            else
                            {
                                DialogResult result = MessageBox.Show(string.Format(dictionary.getTranslation("message.change.certificate.question"), System.Environment.NewLine + Program.signManager.getCertificateName()), dictionary.getTranslation("message.change.certificate"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (result == DialogResult.Yes)
                                {
                                    Program.mainForm.getCertificateSelectForm().ShowDialog();
                                    Program.signManager.setCertificate(Program.mainForm.getCertificateSelectForm().certificate);
                                }
                            }
                            // A destination folder is needed if any queued entry has an empty
                            // okmPath; if none does, signing starts at once.
                            if (Program.mainForm.fileQuequ.Exists(x => x.okmPath == string.Empty))
                            {
                                if (!Program.signManager.isDstPath())
                                {
                                    // showNavigatorTree lets the user pick the folder; this method
                                    // does not call sign on this path.
                                    Program.mainForm.showNavigatorTree();
                                }
                                else
                                {
                                    DialogResult result = MessageBox.Show(string.Format(dictionary.getTranslation("message.change.path.question"), System.Environment.NewLine + Program.signManager.getDstPath()), dictionary.getTranslation("message.change.path"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    if (result == DialogResult.Yes)
                                    {
                                        Program.mainForm.showNavigatorTree();
                                    }
                                    else
                                    {
                                        Program.signManager.sign();
                                    }
                                }
                            }
                            else
                            {
                                Program.signManager.sign();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The user is told, and the form stays open on the document.
                    Logger.Instance.enableMessageBox(true);
                    Logger.Instance.error(ex.Message,ex);
                    // The message box is switched on only around the single error call and
                    // switched off right after it.
                    Logger.Instance.enableMessageBox(false);
                    // Returning skips the index reset and the hide at the end of the method.
                    return;
                }
            }
            else
            {
                try
                {
                    Program.mainForm.PDF = false;
                    Program.mainForm.getCertificateSelectForm().testSignMode = true;
                    Program.signManager.setPreviewMode(true);
                    Program.signManager.setSingleMode(true);
                    
                        if (Program.signManager != null && (Program.signManager.isBusy()==true))
                        { 
                            MessageBox.Show(dictionary.getTranslation("message.wait.until.finish"), dictionary.getTranslation("message.warning.title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                          
                    else
                    {
                        if (Program.mainForm.fileQuequ.Count>0)
                        {
                            if (Program.signManager!=null&&!Program.signManager.isCertificate())
                            {                                
                                Program.mainForm.getCertificateSelectForm().ShowDialog();
                                Program.signManager.setCertificate(Program.mainForm.getCertificateSelectForm().certificate);
                                // A cancelled or empty selection leaves no certificate. The
                                // manager is cleared and the method returns before count, index
                                // and the hide are touched, so the form stays on the document.
                                if (Program.mainForm.getCertificateSelectForm().certificate == null)
                                { 
                                    Program.signManager.setCertificate(null);
                                    return;
                                }
                            }
                            else
                            {
                                DialogResult result = MessageBox.Show(string.Format(dictionary.getTranslation("message.change.certificate.question"), System.Environment.NewLine + Program.signManager.getCertificateName()), dictionary.getTranslation("message.change.certificate"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (result == DialogResult.Yes)
                                {
                                    Program.mainForm.getCertificateSelectForm().ShowDialog();
                                    Program.signManager.setCertificate(Program.mainForm.getCertificateSelectForm().certificate);
                                    
                                }
                                // Reads the selection form's certificate whether or not the dialog
                                // was shown again. If its last selection is null, the manager's
                                // certificate is cleared and signing stops.
                                if (Program.mainForm.getCertificateSelectForm().certificate == null)
                                { 
                                    Program.signManager.setCertificate(null); 
                                    return;
                                }
                            }
                            // Only the first entry is checked for an empty okmPath. The Count>0
                            // test above keeps ElementAt(0) in range.
                            if (Program.mainForm.fileQuequ.ElementAt(0).okmPath == string.Empty)
                            {
                                if (!Program.signManager.isDstPath())
                                {
                                    Program.mainForm.showNavigatorTree();
                                }
                                else
                                {
                                    DialogResult result = MessageBox.Show(string.Format(dictionary.getTranslation("message.change.path.question"), System.Environment.NewLine + Program.signManager.getDstPath()), dictionary.getTranslation("message.change.path"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    if (result == DialogResult.Yes)
                                    {
                                        Program.mainForm.showNavigatorTree();
                                    }
                                    else
                                    {
                                        Program.signManager.sign();
                                    }
                                }
                            }
                            else
                            {
                                Program.signManager.sign();
                            }
                        }
                    }
                    // The counter runs after every single-mode attempt that does not return early,
                    // including when the sign manager was busy. The worker signs and removes the
                    // queue's first entry, the one shown, and the form shows the new first entry
                    // when the worker completes.
                    this.count++;
                }
                catch (Exception ex)
                {
                    Logger.Instance.enableMessageBox(true);
                    Logger.Instance.error(ex.Message, ex);
                    Logger.Instance.enableMessageBox(false);
                    return;
                }
            }

            // The form hides once a batch sign has been started or the queue is empty, so in
            // single mode it stays open on the next document until the last one is gone. Either
            // way the next view starts from the queue's first document.
            this.index = 0;
            if (checkBoxApplyAll.Checked || Program.mainForm.fileQuequ.Count == 0)
            {
                this.Hide();
            }
        }

        private void checkBoxApplyAll_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires when Checked is set from code, so navigation follows every
            // change of the box.
            enabledNavigationButtons();
        }

        // Hace visibles o desabilitados los botones de navegacion PDF y vuelve al primer documento si se desabilitan
        private void enabledNavigationButtons()
        {
            // Back and Next are offered only in batch mode; in single mode index is held at 0 by
            // the else branch.
            if (checkBoxApplyAll.Checked)
            {
                buttonBack.Enabled = true;
                buttonNext.Enabled = true;

                buttonBack.Visible = true;
                buttonNext.Visible = true;
            }
            else
            {
                buttonBack.Enabled = false;
                buttonNext.Enabled = false;

                buttonBack.Visible = false;
                buttonNext.Visible = false;

                //Se lleva la vista al primer documento si se cancela la opcion "Apply to all"
                this.index = 0;
                this.loadPdf();
            }
        }

        private void PDFPreviewForm_FormClosing(object sender, FormClosingEventArgs e)
        {
                // Only a close by the user asks; an application exit or a shutdown goes on.
                if (e.CloseReason != CloseReason.UserClosing)
                {
                    return;
                }
                // The close itself is always cancelled. Yes hides the form, resets index and
                // clears the main form through clearAll, so this instance can be shown again.
                if (MessageBox.Show(dictionary.getTranslation("form.pdf.preview.message.closing"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                {
                    // On No, the question text and the answer are logged and the window stays
                    // visible.
                    Logger.Instance.info("MainForm (PDFPreviewForm_FormClosing): " +dictionary.getTranslation("message.exit.app"));
                    Logger.Instance.info("MainForm (PDFPreviewForm_FormClosing): No");
                    e.Cancel = true;
                }
                else
                {
                    Logger.Instance.info("MainForm (PDFPreviewForm_FormClosing): Yes");
                    e.Cancel = true;
                    this.Hide();
                    this.index = 0;
                    Program.mainForm.clearAll();
                }
        }
        
        public void refreshAcroPDFView()
        {
            // Repaints the embedded viewer control only; it does not reload the file.
            this.axAcroPDFView.Refresh();
        }

        public void enableApplyAll(bool enable)
        {
            // Only shows or hides the check box and keeps its Checked state. A hidden but checked
            // box still selects batch mode in buttonSing_Click.
            this.checkBoxApplyAll.Visible = enable;
        }
    }
}
