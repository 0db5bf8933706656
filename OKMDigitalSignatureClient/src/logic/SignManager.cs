/*
 * Signs PDF files on a BackgroundWorker and stores each signed copy in a remote repository, with
 * progress shown in an AlertForm. Callers set the certificate, the repository folder and the
 * preview and single modes, then call sign(), which opens the alert and starts the worker if it is
 * idle. DoWork picks one of three loops: local paths from the main form, every entry of the main
 * form's DSFile queue, or only the first queued entry. For each file it signs into memory, writes
 * the bytes to a fixed temp file and uploads them by checkout and checkin of an existing node or
 * by creating a new document, then updates the main form's table and reports progress. On
 * completion the PDF preview is reloaded or hidden and the alert closed; the cancel button asks
 * the worker to stop, which it checks only between files.
 */
using BackgroundWorkerDemo;
using com.quasato.bean;
using com.quasato.gui.form;
using com.quasato.sdk4csharp.bean;
using com.quasato.sdk4csharp.exception;
using com.quasato.sdk4csharp.util;
using com.quasato.signature;
using com.quasato.util;
using OKMDigitalSignatureClient.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
namespace com.quasato.logic
{
    /// <summary>
    /// Holds one signing configuration and drives the worker; the setters must be called before
    /// sign(), because DoWork reads these fields while it runs.
    /// </summary>
    class SignManager
    {
        /// <summary>
        /// Static, so every SignManager shares one field: each constructor call replaces it with a
        /// new worker wired to the new instance's handlers, and isBusy and sign on any instance
        /// then act on that newest worker.
        /// </summary>
        static private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Created anew by each sign() call and used by ProgressChanged, RunWorkerCompleted and the
        /// cancel handler; it stays null until sign() first starts a run.
        /// </summary>
        AlertForm alert;

        /// <summary>
        /// Repository folder for uploads; the empty string means none is chosen. DoWork uses it to
        /// build a destination path from a local file name and, for new documents, to look up the
        /// folder's uuid.
        /// </summary>
        private string dstPath = "";
        /// <summary>
        /// Read once at the start of DoWork: false signs the local paths from getFilePaths, true
        /// signs the DSFile entries of the main form's queue.
        /// </summary>
        private Boolean previewMode = false;
        /// <summary>
        /// Read only when previewMode is true; then true signs just the first queued entry and
        /// false drains the whole queue.
        /// </summary>
        private Boolean singleMode = false;
        /// <summary>
        /// Starts as a new Certificate and setCertificate swaps null for a new one, so this field
        /// itself is never null for the getters below.
        /// </summary>
        private Certificate certificate = new Certificate();



        /// <summary>
        /// The worker is built here once per instance, with progress reports and cancellation
        /// turned on; the alert form is not created until sign().
        /// </summary>
        public SignManager()
        {
            backgroundWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            // The handlers are added once, with the worker, so each run does the batch once.
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// True from RunWorkerAsync until RunWorkerCompleted has run; sign() uses the same test to
        /// refuse a second concurrent run.
        /// </summary>
        public Boolean isBusy()
        {
            return backgroundWorker.IsBusy;
        }

        /// <summary>
        /// A null argument becomes a new Certificate, so isCertificate and getCertificateName can
        /// read the name without a null check on the object.
        /// </summary>
        public void setCertificate(Certificate certificate)
        {
            if (certificate == null)
            {
                certificate = new Certificate();
            }
            this.certificate = certificate;
        }

        /// <summary>
        /// A certificate counts as chosen only when its name is not the empty string, whatever else
        /// it holds.
        /// </summary>
        public Boolean isCertificate()
        {
            return !certificate.certificateName.Equals("");
        }

        public String getCertificateName()
        {
            return certificate.certificateName;
        }

        public Certificate getCertificate()
        {
            return certificate;
        }

        /// <summary>
        /// Stored as given; DoWork appends "/" and a file name itself, so "/root/docs" leads to
        /// destinations such as "/root/docs/a.pdf".
        /// </summary>
        public void setDstPath(string dstPath)
        {
            this.dstPath = dstPath;
        }

        /// <summary>
        /// True for any non-empty folder path; it does not check that the folder exists in the
        /// repository.
        /// </summary>
        public Boolean isDstPath()
        {
            return !dstPath.Equals("");
        }

        public string getDstPath()
        {
            return dstPath;
        }

        /// <summary>
        /// Takes effect on the next run if set while the worker is busy, since DoWork tests it only
        /// once at its start.
        /// </summary>
        public void setPreviewMode(Boolean previewMode)
        {
            this.previewMode = previewMode;
        }

        /// <summary>
        /// Also read only once at the start of DoWork, and only in preview mode.
        /// </summary>
        public void setSingleMode(Boolean singleMode)
        {
            this.singleMode = singleMode;
        }


        public List<String> destPaths { get; set; }



        /// <summary>
        /// Does nothing while a run is in progress, so a second call neither opens a second alert
        /// nor lets RunWorkerAsync throw for a busy worker.
        /// </summary>
        public void sign()
        {
            if (!backgroundWorker.IsBusy)
            {

                // The alert is made and shown before the worker starts so that the first
                // ProgressChanged already has a form to update.
                alert = new AlertForm();
                // The alert's Canceled event is the only route to cancellation; it lands in
                // buttonCancelWorker_Click.
                alert.Canceled += new EventHandler<EventArgs>(buttonCancelWorker_Click);
                alert.Show();

                backgroundWorker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Runs on a worker thread. Each loop takes the first file, removes it from its list, signs
        /// it and uploads the result; a repository error on one file only marks that file and the
        /// loop goes on, while any other exception leaves the loop through the outer catch, so
        /// files still listed are not processed in that run.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Holds the destination of the file being processed, so the outer catch can mark the
            // right row; it stays empty if the failure comes before the first file.
            string pathError = string.Empty;
            try
            {
                if (!previewMode)
                {
                    BackgroundWorker worker = sender as BackgroundWorker;
                    // This list is consumed from the front: each pass reads element 0 and removes
                    // it, so the loop stops when it is empty.
                    List<String> filePaths = Program.mainForm.getFilePaths();

                    // Set inside the preview thread's lambda and read after Join; false means the
                    // user did not confirm the placement of the current file.
                    bool notCanceled = true;

                    // The folder under the user's documents path, read from the registry, where
                    // the fixed temp file OKMTempFile is written and where downloaded copies live.
                    string tempPath = Path.Combine((string)Program.myDocumentskey.GetValue(Program.REGISTRY_KEY_PERSONAL),
                        Program.DEFAULT_FOLDER_NAME);

                    // numFiles is fixed before the loop while docCount counts files handled, so
                    // progress is docCount * 100 / numFiles in integer steps; with 3 files the
                    // reports are 33, 66 and 100.
                    int numFiles = filePaths.Count;
                    int docCount = 1;
                    while (filePaths.Count > 0)
                    {
                        // Cancellation is seen only here, between files, so a file already being
                        // signed or uploaded always finishes first.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                        else
                        {
                            bool error = false;
                            // Each file starts not cancelled: an abandoned preview skips only its own file.
                            notCanceled = true;
                            // The first element is read before it is removed, so the table row and
                            // the destination both come from this path.
                            String file = filePaths.ElementAt(0);
                            // The repository path is the chosen folder plus the local file name
                            // after the last backslash or slash, e.g. "/root/docs" and "C:\\in\\a.pdf" give
                            // "/root/docs/a.pdf".
                            String destPath = dstPath + "/" + file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                            pathError = destPath;
                            // The row is keyed by the local path and marked as signing before any
                            // work, so the user sees which file is in progress.
                            Program.mainForm.addFileToTable(file, (int)Constants.docState.SIGNING);
                            // Removed before signing, so a file whose signing throws is not
                            // retried when the run ends early.
                            filePaths.RemoveAt(0);

                            // Settings are reloaded from their saved store for every file, so
                            // placement, size and watermark values saved between files apply to
                            // the next one.
                            Settings.Default.Reload();
                            // Starts empty and is replaced by the signed result; if the user
                            // abandons the preview it stays empty and is not uploaded.
                            MemoryStream m_DocumentOut = new MemoryStream();
                            // When sign_page is 2 the page and position come from the preview form
                            // and are passed as three extra arguments; any other value signs with
                            // the settings alone.
                            if (Settings.Default.sign_page == 2)
                            {
                                // An exception thrown on the preview thread cannot reach the
                                // worker's catch blocks, so the lambda stores it here for
                                // rethrowing after Join.
                                Exception signError = null;
                                // The form runs on a thread of its own because Windows Forms
                                // windows need a single-threaded apartment, which a
                                // BackgroundWorker's pool thread does not have.
                                Thread thread = new Thread(() => {
                                    try
                                    {
                                        // The form shows the document with a box of the configured
                                        // width and height, plus the watermark image only when
                                        // watermarks are on; its results are read right after show
                                        // returns.
                                        SignaturePreviewForm f = new SignaturePreviewForm(Program.dictionary);
                                        f.show(file, Settings.Default.sign_width, Settings.Default.sign_height, (Settings.Default.watermark_enable ? Settings.Default.watermark_image : string.Empty));

                                        // The chosen coordinates and page are read whatever the
                                        // dialog result, but they are used only when the result is
                                        // OK.
                                        float x = f.coordinateX;
                                        float y = f.coordinateY;
                                        int page = f.selectedPage;

                                        // Any result other than OK is taken as the user abandoning
                                        // this file: notCanceled is false for it and the upload, table
                                        // update and progress report are all skipped.
                                        if (f.DialogResult == DialogResult.OK)
                                        {
                                            // Same call as the non-preview signing below, plus the
                                            // page and the x and y chosen in the form.
                                            m_DocumentOut = SignPDF.signHashed(file, LogicalCertificateStore.getCertificateByNameAndSerialNumber(certificate), "QuasaTo Digital Signature Client", System.Globalization.CultureInfo.CurrentCulture.DisplayName, Settings.Default.show_signature, false, string.Empty, Settings.Default.sign_page, Settings.Default.sign_expr_x, Settings.Default.sign_expr_y, Settings.Default.sign_width, Settings.Default.sign_height, Settings.Default.watermark_enable, Settings.Default.watermark_image, Settings.Default.watermark_opacity, Settings.Default.watermark_scale, page, x, y);
                                        }
                                        else
                                        {
                                            // Only this file is skipped; the loop resets the flag
                                            // for the next file and still counts this one in
                                            // docCount.
                                            notCanceled = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Catching everything here keeps an exception from ending
                                        // the thread unhandled; it is rethrown on the worker
                                        // thread below.
                                        signError = ex;
                                    }
                                });

                                // Must be set before Start, since a thread's apartment state
                                // cannot be changed once it runs.
                                thread.SetApartmentState(ApartmentState.STA);
                                thread.Start();
                                // The worker blocks until the form closes, so the values the
                                // lambda assigns are in place before they are read below.
                                thread.Join();
                                // A failure on the preview's thread ends the run as one on the worker's
                                // thread does.
                                if (signError != null)
                                {
                                    // Rethrown here, this exception skips the OKMRestException
                                    // handling and is caught by the outer catch, which ends the
                                    // loop.
                                    throw signError;
                                }
                            }
                            else
                            {
                                // Signs with the certificate found by name and serial number and
                                // the placement from the settings; any exception from here also
                                // goes to the outer catch.
                                m_DocumentOut = SignPDF.signHashed(file, LogicalCertificateStore.getCertificateByNameAndSerialNumber(certificate), "QuasaTo Digital Signature Client", System.Globalization.CultureInfo.CurrentCulture.DisplayName, Settings.Default.show_signature, false, string.Empty, Settings.Default.sign_page, Settings.Default.sign_expr_x, Settings.Default.sign_expr_y, Settings.Default.sign_width, Settings.Default.sign_height, Settings.Default.watermark_enable, Settings.Default.watermark_image, Settings.Default.watermark_opacity, Settings.Default.watermark_scale);
                            }

                            // Skipped for an abandoned preview, which gets no upload, no table
                            // update and no progress report.
                            if (notCanceled)
                            {
                                // The upload's stream and checkout are kept here, so that a failed
                                // upload closes the one and cancels the other.
                                FileStream fileStreamAux = null;
                                // Non-null only between a successful checkout and the checkin,
                                // which is exactly the window in which the catch must cancel the
                                // checkout.
                                string checkedOutUuid = null;
                                try
                                {
                                    // In PDF mode the destination is taken to exist already: its
                                    // uuid is looked up directly and a new version is checked in
                                    // without the hasNode test or the overwrite prompt of the
                                    // other branch.
                                    if (Program.mainForm.PDF)
                                    {
                                        // Getting the uuid before checkout means a missing node
                                        // fails before anything is locked.
                                        string nodeUuid = Program.okmWebservice.repository.getNodeUuid(destPath);
                                        Program.okmWebservice.document.checkout(nodeUuid);
                                        // Recorded right after checkout, so a failure in writing
                                        // the temp file or in checkin leads the catch to release
                                        // the lock.
                                        checkedOutUuid = nodeUuid;
                                        // File.Create truncates any earlier OKMTempFile, so the
                                        // fixed name is reused by every file in the run.
                                        FileStream tempFileStream = File.Create(tempPath + "\\OKMTempFile");
                                        // ToArray gives the signed PDF's bytes only, and works on the
                                        // closed stream.
                                        tempFileStream.Write(m_DocumentOut.ToArray(), 0, m_DocumentOut.ToArray().Length);
                                        tempFileStream.Close();

                                        // The temp file is reopened for reading and handed to
                                        // checkin as the new content.
                                        fileStreamAux = new FileStream(tempPath + "\\OKMTempFile", FileMode.Open);
                                        Program.okmWebservice.document.checkin(nodeUuid, fileStreamAux, "");
                                        // Cleared once checkin succeeds, so a later failure in
                                        // setSigned does not cancel a checkout that is already
                                        // complete.
                                        checkedOutUuid = null;
                                        // The signed flag is set on the same node that was checked
                                        // in.
                                        Program.okmWebservice.property.setSigned(nodeUuid, true);
                                        // This row is keyed by the repository path, not the local
                                        // path used for the signing row.
                                        Program.mainForm.addFileToTable(destPath, (int)Constants.docState.SIGNED_UPDATED);
                                        Logger.Instance.debug("Document " + file + " signed and updated to " + destPath);
                                        // The stream is closed before the delete, since Windows
                                        // will not delete a file that is still open.
                                        fileStreamAux.Close();
                                        if (File.Exists(tempPath + "\\OKMTempFile"))
                                        {
                                            File.Delete(tempPath + "\\OKMTempFile");
                                        }

                                    }
                                    else
                                    {
                                        // Outside PDF mode, an existing node means a new version
                                        // and a missing one means a new document.
                                        if (Program.okmWebservice.repository.hasNode(destPath))
                                        {
                                            string nodeUuid = Program.okmWebservice.repository.getNodeUuid(destPath);
                                            DialogResult result;
                                            // A non-empty Program.uuid answers Yes without asking,
                                            // so existing documents are overwritten silently.
                                            if (Program.uuid != string.Empty)
                                            {
                                                result = DialogResult.Yes;
                                            }
                                            else
                                            {
                                                // Otherwise the user is asked, with the destination
                                                // path formatted into the translated message.
                                                result = MessageBox.Show(string.Format(Program.dictionary.getTranslation("message.change.existing.document"), destPath), Program.dictionary.getTranslation("message.warning.title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                            }
                                            if (result == DialogResult.Yes)
                                            {
                                                // Same checkout, temp-file and checkin sequence as
                                                // the PDF branch, with the same bookkeeping of
                                                // checkedOutUuid.
                                                Program.okmWebservice.document.checkout(nodeUuid);
                                                checkedOutUuid = nodeUuid;
                                                FileStream tempFileStream = File.Create(tempPath + "\\OKMTempFile");
                                                tempFileStream.Write(m_DocumentOut.ToArray(), 0, m_DocumentOut.ToArray().Length);
                                                tempFileStream.Close();

                                                fileStreamAux = new FileStream(tempPath + "\\OKMTempFile", FileMode.Open);
                                                Program.okmWebservice.document.checkin(nodeUuid, fileStreamAux, "");
                                                checkedOutUuid = null;
                                                Program.okmWebservice.property.setSigned(nodeUuid, true);
                                                Program.mainForm.addFileToTable(destPath, (int)Constants.docState.SIGNED_UPDATED);
                                                Logger.Instance.debug("Document " + file + " signed and updated to " + destPath);
                                                fileStreamAux.Close();

                                            }
                                            else
                                            {
                                                // On No nothing is uploaded and the row shows that
                                                // the document already exists; this does not count
                                                // as an error.
                                                Program.mainForm.addFileToTable(destPath, (int)Constants.docState.DOCUMENT_EXISTS);
                                            }
                                        }
                                        else
                                        {
                                            // A new document is created in the chosen folder, so
                                            // the uuid comes from dstPath, while the name is the
                                            // last part of destPath.
                                            string folderUuid = Program.okmWebservice.repository.getNodeUuid(dstPath);
                                            FileStream tempFileStream = File.Create(tempPath + "\\OKMTempFile");
                                            tempFileStream.Write(m_DocumentOut.ToArray(), 0, m_DocumentOut.ToArray().Length);
                                            tempFileStream.Close();

                                            fileStreamAux = new FileStream(tempPath + "\\OKMTempFile", FileMode.Open);
                                            // Creating a document needs no checkout, so
                                            // checkedOutUuid stays null and the catch has nothing
                                            // to cancel.
                                            Document doc = Program.okmWebservice.document.createDocument(folderUuid, PathUtils.getName(destPath), fileStreamAux);
                                            Program.okmWebservice.property.setSigned(doc.uuid, true);
                                            Program.mainForm.addFileToTable(destPath, (int)Constants.docState.SIGNED);
                                            Logger.Instance.debug("Document " + file + " signed and added to " + destPath);
                                            fileStreamAux.Close();
                                        }
                                        // Shared by all three non-PDF cases; after a No the temp
                                        // file was never written, and the check keeps the delete
                                        // from running then.
                                        if (File.Exists(tempPath + "\\OKMTempFile"))
                                        {
                                            File.Delete(tempPath + "\\OKMTempFile");
                                        }
                                    }
                                    // Reached only when no repository exception was thrown.
                                    m_DocumentOut.Dispose();
                                }
                                catch (OKMRestException ex)
                                {
                                    // Only repository errors are handled here; they mark the file
                                    // as failed and the loop moves on to the next one.
                                    error = true;
                                    Logger.Instance.error("Error signing document from " + file + " to " + destPath, ex);
                                    // The upload stream is closed first so the temp file can be
                                    // deleted below.
                                    if (fileStreamAux != null)
                                    {
                                        fileStreamAux.Close();
                                    }
                                    if (checkedOutUuid != null)
                                    {
                                        // Releases the lock taken by checkout when checkin did not
                                        // complete.
                                        Program.okmWebservice.document.cancelCheckout(checkedOutUuid);
                                    }
                                    if (File.Exists(tempPath + "\\OKMTempFile"))
                                    {
                                        File.Delete(tempPath + "\\OKMTempFile");
                                    }

                                    // On an upload failure a copy downloaded into the QuasaTo
                                    // folder is deleted too; a file the user dropped stays.
                                    if (File.Exists(file) && file.StartsWith(tempPath))
                                    {
                                        File.Delete(file);
                                    }
                                }

                                // The error row uses the repository path, like the success rows.
                                if (error)
                                {
                                    Program.mainForm.addFileToTable(destPath, (int)Constants.docState.ERROR);
                                }
                                // Reported for failed files too, so the bar still reaches 100 when
                                // some uploads fail.
                                worker.ReportProgress(docCount * 100 / numFiles);

                            }
                        }
                        // Counts abandoned previews too, but is skipped when a cancel leaves the
                        // loop.
                        docCount++;
                    }
                }
                else
                {//PREVIEW
                    // The batch preview path signs every queued entry with the placement from the
                    // settings only; it opens no preview form even when sign_page is 2.
                    if (!singleMode)
                    {
                        BackgroundWorker worker = sender as BackgroundWorker;
                        // Entries are removed from the list fileQuequ returns, and
                        // RunWorkerCompleted reads fileQuequ's count after the run to decide
                        // whether to hide the preview.
                        List<DSFile> filePaths = Program.mainForm.fileQuequ;

                        string tempPath = Path.Combine((string)Program.myDocumentskey.GetValue(Program.REGISTRY_KEY_PERSONAL),
                            Program.DEFAULT_FOLDER_NAME);

                        int numFiles = filePaths.Count;
                        int docCount = 1;
                        while (filePaths.Count > 0)
                        {
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                break;
                            }
                            else
                            {
                                bool error = false;
                                DSFile file = filePaths.ElementAt(0);
                                string destPath = string.Empty;
                                // An entry with a repository path is written back to that path;
                                // others go into the chosen folder under their local name, so
                                // "C:\\in\\a.pdf" with "/root/docs" gives "/root/docs/a.pdf".
                                if (file.okmPath != string.Empty)
                                {
                                    destPath = file.okmPath;
                                }
                                else
                                {
                                    destPath = dstPath + "/" + file.path.Substring(file.path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                                }

                                pathError = destPath;

                                filePaths.RemoveAt(0);
                                // Shows how many entries are left, e.g. 2 after the first of 3 has
                                // been removed.
                                Program.mainForm.setStatuLabel(filePaths.Count);

                                // Reloaded before each entry, as in the non-preview loop.
                                Settings.Default.Reload();
                                // Signed outside the try, so a signing failure is not a repository
                                // error: it reaches the outer catch and stops the batch.
                                MemoryStream m_DocumentOut = SignPDF.signHashed(file.path, LogicalCertificateStore.getCertificateByNameAndSerialNumber(certificate), "QuasaTo Digital Signature Client", System.Globalization.CultureInfo.CurrentCulture.DisplayName, Settings.Default.show_signature, false, string.Empty, Settings.Default.sign_page, Settings.Default.sign_expr_x, Settings.Default.sign_expr_y, Settings.Default.sign_width, Settings.Default.sign_height, Settings.Default.watermark_enable, Settings.Default.watermark_image, Settings.Default.watermark_opacity, Settings.Default.watermark_scale);

                                // The upload's stream and checkout are kept here, so that a failed
                                // upload closes the one and cancels the other.
                                FileStream fileStreamAux = null;
                                string checkedOutUuid = null;
                                try
                                {
                                    // The upload steps match the non-preview loop; the difference
                                    // is that rows are updated by local path and the DSFile is
                                    // marked signed.
                                    if (Program.mainForm.PDF)
                                    {
                                        string nodeUuid = Program.okmWebservice.repository.getNodeUuid(destPath);
                                        Program.okmWebservice.document.checkout(nodeUuid);
                                        checkedOutUuid = nodeUuid;
                                        FileStream tempFileStream = File.Create(tempPath + "\\OKMTempFile");
                                        tempFileStream.Write(m_DocumentOut.ToArray(), 0, m_DocumentOut.ToArray().Length);
                                        tempFileStream.Close();

                                        fileStreamAux = new FileStream(tempPath + "\\OKMTempFile", FileMode.Open);
                                        Program.okmWebservice.document.checkin(nodeUuid, fileStreamAux, "");
                                        checkedOutUuid = null;
                                        Program.okmWebservice.property.setSigned(nodeUuid, true);
                                        // The status row is found by the local path, because this
                                        // queue's table lists the entries by file.path.
                                        Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.SIGNED_UPDATED);
                                        // Set only after a successful upload, so entries left as
                                        // existing or failed keep their earlier flag.
                                        file.sign = true;
                                        // The DSFile is joined to the log text through its string
                                        // conversion.
                                        Logger.Instance.debug("Document " + file + " signed and updated to " + destPath);
                                        fileStreamAux.Close();
                                        if (File.Exists(tempPath + "\\OKMTempFile"))
                                        {
                                            File.Delete(tempPath + "\\OKMTempFile");
                                        }
                                    }
                                    else
                                    {
                                        if (Program.okmWebservice.repository.hasNode(destPath))
                                        {
                                            string nodeUuid = Program.okmWebservice.repository.getNodeUuid(destPath);
                                            DialogResult result;
                                            if (Program.uuid != string.Empty)
                                            {
                                                result = DialogResult.Yes;
                                            }
                                            else
                                            {
                                                result = MessageBox.Show(string.Format(Program.dictionary.getTranslation("message.change.existing.document"), destPath), Program.dictionary.getTranslation("message.warning.title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                            }
                                            if (result == DialogResult.Yes)
                                            {
                                                Program.okmWebservice.document.checkout(nodeUuid);
                                                checkedOutUuid = nodeUuid;
                                                FileStream tempFileStream = File.Create(tempPath + "\\OKMTempFile");
                                                tempFileStream.Write(m_DocumentOut.ToArray(), 0, m_DocumentOut.ToArray().Length);
                                                tempFileStream.Close();

                                                fileStreamAux = new FileStream(tempPath + "\\OKMTempFile", FileMode.Open);
                                                Program.okmWebservice.document.checkin(nodeUuid, fileStreamAux, "");
                                                checkedOutUuid = null;
                                                Program.okmWebservice.property.setSigned(nodeUuid, true);
                                                Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.SIGNED_UPDATED);
                                                file.sign = true;
                                                Logger.Instance.debug("Document " + file + " signed and updated to " + destPath);
                                                fileStreamAux.Close();
                                            }
                                            else
                                            {
                                                // The entry leaves the queue even though nothing was
                                                // uploaded.
                                                Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.DOCUMENT_EXISTS);
                                            }
                                        }
                                        else
                                        {
                                            // New documents always go into dstPath, even when the
                                            // destination came from the entry's own repository
                                            // path.
                                            string folderUuid = Program.okmWebservice.repository.getNodeUuid(dstPath);
                                            FileStream tempFileStream = File.Create(tempPath + "\\OKMTempFile");
                                            tempFileStream.Write(m_DocumentOut.ToArray(), 0, m_DocumentOut.ToArray().Length);
                                            tempFileStream.Close();

                                            fileStreamAux = new FileStream(tempPath + "\\OKMTempFile", FileMode.Open);
                                            // The document name is the last part of destPath.
                                            Document doc = Program.okmWebservice.document.createDocument(folderUuid, PathUtils.getName(destPath), fileStreamAux);
                                            Program.okmWebservice.property.setSigned(doc.uuid, true);
                                            Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.SIGNED);
                                            file.sign = true;
                                            Logger.Instance.debug("Document " + file + " signed and added to " + destPath);
                                            fileStreamAux.Close();
                                        }
                                        if (File.Exists(tempPath + "\\OKMTempFile"))
                                        {
                                            File.Delete(tempPath + "\\OKMTempFile");
                                        }
                                    }
                                }
                                catch (OKMRestException ex)
                                {
                                    // As in the other loops, a repository error affects only this
                                    // entry and the loop goes on.
                                    error = true;
                                    Logger.Instance.error("Error signing document from " + file + " to " + destPath, ex);
                                    if (fileStreamAux != null)
                                    {
                                        fileStreamAux.Close();
                                    }
                                    if (checkedOutUuid != null)
                                    {
                                        // Releases the lock only if checkout ran and checkin did
                                        // not.
                                        Program.okmWebservice.document.cancelCheckout(checkedOutUuid);
                                    }
                                    if (File.Exists(tempPath + "\\OKMTempFile"))
                                    {
                                        File.Delete(tempPath + "\\OKMTempFile");
                                    }

                                    // A downloaded copy in the temp folder is removed on failure;
                                    // a file outside it is kept.
                                    if (File.Exists(file.path) && file.path.StartsWith(tempPath))
                                    {
                                        File.Delete(file.path);
                                    }
                                }

                                if (error)
                                {
                                    // The error row uses the local path, matching the rows set
                                    // above.
                                    Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.ERROR);
                                }

                                // With 4 entries the reports are 25, 50, 75 and 100.
                                worker.ReportProgress(docCount * 100 / numFiles);
                            }
                            docCount++;
                        }
                    }
                    else
                    {//single file preview
                        // Single mode handles just the first queued entry; any others stay in the
                        // queue for later runs.
                        BackgroundWorker worker = sender as BackgroundWorker;
                        List<DSFile> filePaths = Program.mainForm.fileQuequ;

                        // Cleared by the preview thread when the user does not confirm the
                        // placement.
                        bool notCanceled = true;

                        string tempPath = Path.Combine((string)Program.myDocumentskey.GetValue(Program.REGISTRY_KEY_PERSONAL),
                            Program.DEFAULT_FOLDER_NAME);
                        int numFiles = filePaths.Count;
                        // With an empty queue nothing is signed and no progress is reported, but
                        // RunWorkerCompleted still runs and closes the alert.
                        if (numFiles > 0)
                        {
                            // Checked once, since there is only one entry.
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                            }
                            else
                            {
                                bool error = false;
                                DSFile file = filePaths.ElementAt(0);

                                string destPath = string.Empty;
                                // Same choice of destination as in the batch preview loop.
                                if (file.okmPath != string.Empty)
                                {
                                    destPath = file.okmPath;
                                }
                                else
                                {
                                    destPath = dstPath + "/" + file.path.Substring(file.path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                                }

                                pathError = destPath;

                                // The entry leaves the queue before signing, so even an abandoned
                                // or failed entry is not offered again in the queue.
                                filePaths.RemoveAt(0);
                                Program.mainForm.setStatuLabel(filePaths.Count);
                         
                                Settings.Default.Reload();
                                MemoryStream m_DocumentOut = new MemoryStream();
                                // Unlike the batch preview loop, this one honours sign_page 2 and
                                // opens the placement form.
                                if (Settings.Default.sign_page == 2)
                                {
                                    // Carries an exception from the form's thread back to this
                                    // thread for rethrowing.
                                    Exception signError = null;
                                    Thread thread = new Thread(() => {
                                        try
                                        {
                                            SignaturePreviewForm f = new SignaturePreviewForm(Program.dictionary);
                                            f.show(file.path, Settings.Default.sign_width, Settings.Default.sign_height, (Settings.Default.watermark_enable ? Settings.Default.watermark_image : string.Empty));

                                            float x = f.coordinateX;
                                            float y = f.coordinateY;
                                            int page = f.selectedPage;

                                            if (f.DialogResult == DialogResult.OK)
                                            {
                                                // Signs with the page and coordinates the user chose
                                                // in the form.
                                                m_DocumentOut = SignPDF.signHashed(file.path, LogicalCertificateStore.getCertificateByNameAndSerialNumber(certificate), "QuasaTo Digital Signature Client", System.Globalization.CultureInfo.CurrentCulture.DisplayName, Settings.Default.show_signature, false, string.Empty, Settings.Default.sign_page, Settings.Default.sign_expr_x, Settings.Default.sign_expr_y, Settings.Default.sign_width, Settings.Default.sign_height, Settings.Default.watermark_enable, Settings.Default.watermark_image, Settings.Default.watermark_opacity, Settings.Default.watermark_scale, page, x, y);
                                            }
                                            else
                                            {
                                                // The entry is already out of the queue, so
                                                // abandoning the preview drops it with no upload and
                                                // no progress report.
                                                notCanceled = false;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            signError = ex;
                                        }
                                    });
                                    // The form's thread needs a single-threaded apartment, set
                                    // before Start.
                                    thread.SetApartmentState(ApartmentState.STA);
                                    thread.Start();
                                    // Waits for the form to close before notCanceled and the
                                    // signed stream are read.
                                    thread.Join();
                                    // A failure on the preview's thread ends the run as one on the worker's
                                    // thread does.
                                    if (signError != null)
                                    {
                                        // Rethrown so the outer catch logs it and marks pathError
                                        // as failed.
                                        throw signError;
                                    }
                                }
                                else
                                {
                                    // Signs with the placement from the settings alone.
                                    m_DocumentOut = SignPDF.signHashed(file.path, LogicalCertificateStore.getCertificateByNameAndSerialNumber(certificate), "QuasaTo Digital Signature Client", System.Globalization.CultureInfo.CurrentCulture.DisplayName, Settings.Default.show_signature, false, string.Empty, Settings.Default.sign_page, Settings.Default.sign_expr_x, Settings.Default.sign_expr_y, Settings.Default.sign_width, Settings.Default.sign_height, Settings.Default.watermark_enable, Settings.Default.watermark_image, Settings.Default.watermark_opacity, Settings.Default.watermark_scale);
                                }


                                // Skipped when the user abandoned the preview.
                                if (notCanceled)
                                {
                                    // The upload's stream and checkout are kept here, so that a failed
                                    // upload closes the one and cancels the other.
                                    FileStream fileStreamAux = null;
                                    // Set between checkout and checkin so the catch can release
                                    // the lock.
                                    string checkedOutUuid = null;
                                    try
                                    {
                                        // Same upload steps as the other loops, keyed by the local
                                        // path in the table.
                                        if (Program.mainForm.PDF)
                                        {
                                            string nodeUuid = Program.okmWebservice.repository.getNodeUuid(destPath);
                                            Program.okmWebservice.document.checkout(nodeUuid);
                                            checkedOutUuid = nodeUuid;
                                            FileStream tempFileStream = File.Create(tempPath + "\\OKMTempFile");
                                            tempFileStream.Write(m_DocumentOut.ToArray(), 0, m_DocumentOut.ToArray().Length);
                                            tempFileStream.Close();

                                            // The temp file is reopened for reading as the checkin
                                            // content.
                                            fileStreamAux = new FileStream(tempPath + "\\OKMTempFile", FileMode.Open);
                                            Program.okmWebservice.document.checkin(nodeUuid, fileStreamAux, "");
                                            // Cleared after checkin so a later failure does not
                                            // cancel a finished checkout.
                                            checkedOutUuid = null;
                                            Program.okmWebservice.property.setSigned(nodeUuid, true);
                                            Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.SIGNED_UPDATED);
                                            file.sign = true;
                                            Logger.Instance.debug("Document " + file + " signed and updated to " + destPath);
                                            fileStreamAux.Close();
                                            if (File.Exists(tempPath + "\\OKMTempFile"))
                                            {
                                                File.Delete(tempPath + "\\OKMTempFile");
                                            }
                                        }
                                        else
                                        {
                                            if (Program.okmWebservice.repository.hasNode(destPath))
                                            {
                                                string nodeUuid = Program.okmWebservice.repository.getNodeUuid(destPath);
                                                DialogResult result;
                                                // A non-empty Program.uuid overwrites without
                                                // asking.
                                                if (Program.uuid != string.Empty)
                                                {
                                                    result = DialogResult.Yes;
                                                }
                                                else
                                                {
                                                    result = MessageBox.Show(string.Format(Program.dictionary.getTranslation("message.change.existing.document"), destPath), Program.dictionary.getTranslation("message.warning.title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                                }
                                                if (result == DialogResult.Yes)
                                                {
                                                    Program.okmWebservice.document.checkout(nodeUuid);
                                                    checkedOutUuid = nodeUuid;
                                                    FileStream tempFileStream = File.Create(tempPath + "\\OKMTempFile");
                                                    tempFileStream.Write(m_DocumentOut.ToArray(), 0, m_DocumentOut.ToArray().Length);
                                                    tempFileStream.Close();

                                                    fileStreamAux = new FileStream(tempPath + "\\OKMTempFile", FileMode.Open);
                                                    Program.okmWebservice.document.checkin(nodeUuid, fileStreamAux, "");
                                                    checkedOutUuid = null;
                                                    Program.okmWebservice.property.setSigned(nodeUuid, true);
                                                    Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.SIGNED_UPDATED);
                                                    file.sign = true;
                                                    Logger.Instance.debug("Document " + file + " signed and updated to " + destPath);
                                                    fileStreamAux.Close();

                                                }
                                                else
                                                {
                                                    // Nothing uploaded on No; the row shows the document
                                                    // exists.
                                                    Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.DOCUMENT_EXISTS);
                                                }
                                            }
                                            else
                                            {
                                                // The new document goes into the folder given by
                                                // dstPath.
                                                string folderUuid = Program.okmWebservice.repository.getNodeUuid(dstPath);
                                                FileStream tempFileStream = File.Create(tempPath + "\\OKMTempFile");
                                                tempFileStream.Write(m_DocumentOut.ToArray(), 0, m_DocumentOut.ToArray().Length);
                                                tempFileStream.Close();

                                                fileStreamAux = new FileStream(tempPath + "\\OKMTempFile", FileMode.Open);
                                                Document doc = Program.okmWebservice.document.createDocument(folderUuid, PathUtils.getName(destPath), fileStreamAux);
                                                Program.okmWebservice.property.setSigned(doc.uuid, true);
                                                Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.SIGNED);
                                                file.sign = true;
                                                Logger.Instance.debug("Document " + file + " signed and added to " + destPath);
                                                fileStreamAux.Close();
                                            }
                                            if (File.Exists(tempPath + "\\OKMTempFile"))
                                            {
                                                File.Delete(tempPath + "\\OKMTempFile");
                                            }
                                        }
                                    }
                                    catch (OKMRestException ex)
                                    {
                                        // Marks this entry failed; cleanup follows in the same
                                        // order as the other loops.
                                        error = true;
                                        Logger.Instance.error("Error signing document from " + file + " to " + destPath, ex);
                                        if (fileStreamAux != null)
                                        {
                                            fileStreamAux.Close();
                                        }
                                        if (checkedOutUuid != null)
                                        {
                                            // Releases a checkout that checkin did not complete.
                                            Program.okmWebservice.document.cancelCheckout(checkedOutUuid);
                                        }
                                        if (File.Exists(tempPath + "\\OKMTempFile"))
                                        {
                                            File.Delete(tempPath + "\\OKMTempFile");
                                        }

                                        // Only a copy inside the temp folder is deleted.
                                        if (File.Exists(file.path) && file.path.StartsWith(tempPath))
                                        {
                                            File.Delete(file.path);
                                        }
                                    }
                                    if (error)
                                    {
                                        Program.mainForm.setStatusFileTable(file.path, (int)Constants.docState.ERROR);
                                    }

                                    // One entry makes up the whole run, so its progress is 100 at
                                    // once.
                                    worker.ReportProgress(100);
                                }
                                // Reached whether or not the upload ran, as long as no exception
                                // left the block.
                                m_DocumentOut.Dispose();
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Even in preview mode the error goes through addFileToTable with pathError; the
                // exception is not rethrown, so RunWorkerCompleted runs as for a normal finish.
                Program.mainForm.addFileToTable(pathError, (int)Constants.docState.ERROR);
                Logger.Instance.error("Error signing document:", ex);
            }

        }


        /// <summary>
        /// BackgroundWorker raises this on the context that called RunWorkerAsync, so when sign()
        /// is called from the UI thread the alert is updated on that thread; the text is the
        /// translated message, a space and e.g. "50%".
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            alert.Message = Program.dictionary.getTranslation("message.alert.message") + " " + e.ProgressPercentage.ToString() + "%";
            alert.ProgressValue = e.ProgressPercentage;
        }



        /// <summary>
        /// Runs after DoWork ends normally, after a cancel or after the outer catch, and is the
        /// only place the alert is closed after a finished run.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
          // The PDF preview is hidden only once the queue has been fully drained; after a single
          // sign, a cancel or an error it stays open on the queue's first document.
          if (Program.mainForm.fileQuequ.Count == 0)
            {
                // With the queue empty there is nothing left to preview.
                Program.mainForm.hidePDFPreviewForm();
               
            }
            else
            {
                // Entries remain after single mode, a cancel or an early stop, so the preview is
                // reloaded for them.
                Program.mainForm.loadPDFPreviewForm();
            }
            // Closed last, after the preview form has been updated.
            alert.Close();
        }



        /// <summary>
        /// WorkerSupportsCancellation is always true from the constructor, so this always asks the
        /// worker to stop.
        /// </summary>
        private void buttonCancelWorker_Click(object sender, EventArgs e)
        {
            if (backgroundWorker.WorkerSupportsCancellation)
            {
                // Only a request: DoWork sees it at its next check between files, so the current
                // file still finishes before RunWorkerCompleted runs.
                backgroundWorker.CancelAsync();
                // The alert closes at once, before the worker has actually stopped.
                alert.Close();
            }
        }
    }
}
