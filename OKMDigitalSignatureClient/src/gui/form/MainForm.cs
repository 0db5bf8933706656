/*
 * Main window of the signing client: a two-column table of queued files, a status label with the
 * queue count, and menus that open the child forms it creates once and keeps. Files arrive by
 * drag-drop, by selection in the repository explorer, or by a document uuid handled shortly after
 * the form loads. The show_preview setting picks one of two queues. Without preview, local paths
 * go into the static filePaths list and Program.signManager is driven through certificate,
 * destination and sign() prompts. With preview, DSFile entries go into fileQuequ with a table row
 * each, and pdfPreviewForm takes over, updating rows through setStatusFileTable.
 */
using com.quasato.util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using com.quasato.bean;
using com.quasato.sdk4csharp.bean;
using com.quasato.sdk4csharp.util;
using System.Linq;
using OKMDigitalSignatureClient.Properties;
namespace com.quasato.gui.form
{
    public class MainForm : Form, TreeHandler, ConfigurationHandler, ExplorerHandler
    {
        /// <summary>
        /// Status codes stored in DSFile.status and used by addFileToTable and setStatusFileTable
        /// to pick the row text key and the colour of the date cell: ADDING leaves the colour
        /// alone, ADDED and UPDATED use GreenYellow, ERROR Red and SKIP OrangeRed. A value outside
        /// 1 to 5 matches no case, so no row changes, but the table is still repainted.
        /// </summary>
        public const int STATUS_ADDING = 1;
        public const int STATUS_ADDED = 2;
        public const int STATUS_ERROR = 3;
        public const int STATUS_SKIP = 4;
        public const int STATUS_UPDATED = 5;

        /// <summary>
        /// Child forms are built once in the constructor and shown again on each use. reload
        /// refreshes them in place, except treeForm, which reload replaces with a new instance.
        /// </summary>
        CertificateSelectForm certificaseSelectForm;
        ConfigurationForm configurationForm;
        AboutForm aboutForm;
        TreeForm treeForm;
        SignaturePreviewForm signaturePreviewForm;

        /// <summary>
        /// Built in code in the constructor rather than in InitializeComponent; langRefresh sets
        /// their header texts from the dictionary.
        /// </summary>
        private DataGridViewTextBoxColumn fileColumn, dateColumn;
        /// <summary>
        /// Replaced by Program.dictionary in reload. download, selectButtonAccepted and signFromURL
        /// declare a local named dictionary for path maps, so inside them translations are reached
        /// through this.dictionary.
        /// </summary>
        private DictionaryHelper dictionary = null;
        ExplorerForm explorerForm;
        SignConfigurationForm signConfigurationForm;
        PDFPreviewForm pdfPreviewForm;
        /// <summary>
        /// Passed unchanged to the ConfigurationForm constructor; nothing here changes it.
        /// </summary>
        int appRequets = 1;
        /// <summary>
        /// extension, multiSelct and nodeType are set again in the constructor to these values and
        /// passed unchanged to ExplorerForm on creation and on every reload.
        /// </summary>
        string extension = string.Empty;
        bool multiSelct = true; int nodeType = 1;
        /// <summary>
        /// Appended to a document's base name when signFromURL stores a converted PDF, so
        /// "contract.docx" becomes "contract.pdf".
        /// </summary>
        string PDF_EXTENSION = ".pdf";
        /// <summary>
        /// Set false in the constructor and on each drop without preview, and set true by download
        /// for every document it fetches.
        /// </summary>
        public bool PDF;
        /// <summary>
        /// Queue for runs without preview. It is static, so every MainForm instance shares one
        /// list. getFilePaths hands out this same list object, so a caller's changes change the
        /// queue. Only clearQueue, through its callers, empties it.
        /// </summary>
        public static List<string> filePaths = new List<string>();

        /// <summary>
        /// Queue for the preview mode. Each entry starts as STATUS_ADDING with sign false, and
        /// pdfPreviewForm.loadPdf is called after entries are added. Only clearAll empties it.
        /// </summary>
        public List<DSFile> fileQuequ = new List<DSFile>();

        private MenuStrip mainMenu;
        private ToolStripMenuItem mFileMenuItem;
        private ToolStripMenuItem mConfigurationMenuItem;
        private ToolStripMenuItem mExitMenuItem;
        private ToolStripMenuItem mHelpMenuItem;
        private ToolStripMenuItem mAboutMenuItem;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;
        private DataGridView dataGridView;
        private ToolStripMenuItem mSearchMenuItem;
        private ToolStripMenuItem mSignConfigurationMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mLogFileMenuItem;
        private ToolStripMenuItem mOnlineDocMenuItem;
        private ToolStripMenuItem testingToolStripMenuItem;
        private ToolStripMenuItem dinamicSignatureToolStripMenuItem;
        private IContainer components = null;

        /// <summary>
        /// InitializeComponent has to run first because it creates dataGridView and the status
        /// label that the following lines use. langRefresh has to come last because it calls
        /// langRefresh on every child form, and any form not yet built would cause a
        /// NullReferenceException.
        /// </summary>
        public MainForm(DictionaryHelper dictionary)
        {
            this.dictionary = dictionary;
            PDF = false;
            InitializeComponent();
            extension = ".pdf";
            multiSelct = true;
            nodeType = 1;
            this.AllowDrop = true;
            fileColumn = new DataGridViewTextBoxColumn();
            fileColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            fileColumn.Resizable = DataGridViewTriState.True;
            fileColumn.ReadOnly = true;
            fileColumn.ValueType = typeof(string);
            dateColumn = new DataGridViewTextBoxColumn();
            dateColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dateColumn.Resizable = DataGridViewTriState.False;
            dateColumn.ReadOnly = true;
            dateColumn.Width = 120;
            dateColumn.ValueType = typeof(DateTime);
            dataGridView.Columns.AddRange(new DataGridViewTextBoxColumn[] { fileColumn, dateColumn });
            certificaseSelectForm = new CertificateSelectForm();

            // Reads from the same place that configurationButtonAccepted writes to: a
            // DEFAULT_FOLDER_NAME folder under property_okm_folder_path when that is set,
            // otherwise the personal folder named by the registry key.
            ConfigBean configBean = new ConfigBean();
            ConfigXML conf;
            if (Program.property_okm_folder_path != string.Empty)
            {
                conf = new ConfigXML(Path.Combine(Program.property_okm_folder_path, Program.DEFAULT_FOLDER_NAME), Program.OKM_VERSION);
            }
            else
            {
                conf = new ConfigXML(Program.myDocumentskey, Program.REGISTRY_KEY_PERSONAL, Program.OKM_VERSION);
            }
            configBean.Host = conf.getHost();
            configBean.User = conf.getUser();
            configBean.Password = conf.getPassword();
            // int.Parse throws on a stored version that is not an integer. Nothing here catches
            // it, so the exception leaves the constructor.
            configBean.Version = int.Parse(conf.getVersion());
            configBean.Language = conf.getLanguage();
            configurationForm = new ConfigurationForm(this, this.dictionary, Program.okmWebservice, Program.getActualConfigBean(), Program.getLanguages(),appRequets );
            aboutForm = new AboutForm();
            treeForm = new TreeForm(this, this.dictionary, Program.okmWebservice);
            explorerForm = new ExplorerForm(this, this.dictionary, Program.okmWebservice, nodeType, multiSelct, extension);
            signConfigurationForm = new SignConfigurationForm(this.dictionary);
            pdfPreviewForm = new PDFPreviewForm(dictionary, Program.okmWebservice);
            signaturePreviewForm = new SignaturePreviewForm(dictionary);
            langRefresh();
        }

        /// <summary>
        /// Brings the window in line with a new Program.dictionary and web service after a
        /// configuration or language change. Child forms are reloaded in place, while the tree form
        /// is rebuilt. Queues and existing table rows are kept.
        /// </summary>
        public void reload()
        {
            this.dictionary = Program.dictionary;
            configurationForm.reload(this, this.dictionary, Program.okmWebservice, Program.getActualConfigBean(), Program.getLanguages());
            treeForm = new TreeForm(this, dictionary, Program.okmWebservice);
            explorerForm.reload(this, dictionary, Program.okmWebservice, nodeType, multiSelct, extension);
            pdfPreviewForm.reload(dictionary, Program.okmWebservice);
            signaturePreviewForm.reload(dictionary);
            langRefresh();
            // Reloaded after langRefresh, which empties the page choices that this reload fills
            // and selects again.
            signConfigurationForm.reload(dictionary);
        }

        /// <summary>
        /// Applies the current dictionary to the columns, title and menus, then passes the change
        /// on to every child form. The status label is reset to a count of 0 whatever either queue
        /// holds, until the next add or drop writes the real count.
        /// </summary>
        public void langRefresh()
        {
            fileColumn.HeaderText = dictionary.getTranslation("table.file");
            dateColumn.HeaderText = dictionary.getTranslation("table.date");
            this.Text = dictionary.getTranslation("form.main.title");
            statusLabel.Text = string.Format(this.dictionary.getTranslation("form.main.queue.status"), 0);
            mFileMenuItem.Text = dictionary.getTranslation("mainmenu.file");
            mConfigurationMenuItem.Text = dictionary.getTranslation("mainmenu.configuration.server");
            mSignConfigurationMenuItem.Text = dictionary.getTranslation("mainmenu.configuration.signature");
            mExitMenuItem.Text = dictionary.getTranslation("mainmenu.exit");
            mHelpMenuItem.Text = dictionary.getTranslation("mainmenu.help");
            mAboutMenuItem.Text = dictionary.getTranslation("mainmenu.about");
            mSearchMenuItem.Text = dictionary.getTranslation("button.search");
            mLogFileMenuItem.Text= dictionary.getTranslation("mainmenu.help.logfile");
            mOnlineDocMenuItem.Text = dictionary.getTranslation("mainmenu.help.documentation");
            certificaseSelectForm.langRefresh();
            configurationForm.langRefresh();
            aboutForm.langRefresh();
            treeForm.langRefresh();
            explorerForm.langRefresh();
            signConfigurationForm.langRefresh();
            pdfPreviewForm.langRefresh();
            signaturePreviewForm.langRefresh();
        }

        /// <summary>
        /// Only file drops get the Copy effect. Any other data leaves the effect at None, so
        /// Windows Forms does not raise DragDrop for it.
        /// </summary>
        private void Form1_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// The show_preview setting, read at drop time, picks the mode. Without preview, PDFs go
        /// into filePaths and signing is driven from here through the certificate and destination
        /// prompts. With preview, each PDF, also each one in a dropped folder, gets a DSFile in
        /// fileQuequ and a table row, and the preview form takes over. Exceptions from either
        /// path, including folders that cannot be read, are logged and not rethrown.
        /// </summary>
        private void Form1_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // The setting is read at each drop, so changing show_preview between drops
                // switches the queue in use.
                if(!OKMDigitalSignatureClient.Properties.Settings.Default.show_preview)
                {
                    Logger.Instance.info("Show preview: False");
                    PDF = false;
                    certificaseSelectForm.setUsingNavigatorTree(true);
                    // A run without preview signs filePaths, also after the preview form has
                    // signed in this session.
                    certificaseSelectForm.testSignMode = false;
                    Program.signManager.setPreviewMode(false);
                    // While the sign manager is busy the drop is refused with a warning, and none
                    // of its files are queued. The preview branch has no such check.
                    if (!Program.signManager.isBusy())
                    {
                        string[] droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                        foreach (string file in droppedFiles)
                        {
                            // Folders are searched recursively. On Windows the pattern is not
                            // case-sensitive, and a three-letter extension pattern also matches
                            // longer extensions that begin with pdf.
                            if (FileUtil.IsDirectorySimple(file))
                            {
                                Logger.Instance.debug("Looking for files into directory: " + file);
                                foreach (string insideFile in Directory.GetFiles(file, "*.pdf", SearchOption.AllDirectories))
                                {
                                    Logger.Instance.debug("Added file to queue: " + insideFile);
                                    // New paths are appended after any paths already queued from
                                    // earlier drops. The same file dropped twice is queued twice.
                                    filePaths.Add(insideFile);
                                }
                            }
                            else
                            {
                                // A single dropped file is accepted only when its name ends in
                                // .pdf in any letter case. For example, "Scan.PDF" is accepted and
                                // "scan.pdf.txt" is rejected.
                                if (file.ToLower().EndsWith(".pdf"))
                                {
                                    Logger.Instance.debug("Added file to queue: " + file);
                                    filePaths.Add(file);
                                }
                                else
                                {
                                    Logger.Instance.debug("Invalid file type: " + file);
                                }

                            }
                        }
                        statusLabel.Text = string.Format(this.dictionary.getTranslation("form.main.queue.status"), filePaths.Count);
                        // A drop that yields no PDF only updates the count, and no prompt follows.
                        if (filePaths.Count > 0)
                        {
                            // With no certificate chosen yet, the modal certificate dialog opens
                            // and sign() is not called from here.
                            if (!Program.signManager.isCertificate())
                            {
                                certificaseSelectForm.ShowDialog();
                            }
                            else
                            {
                                // With a certificate already set, Yes opens the certificate form
                                // without blocking and ends this handler. No keeps the certificate
                                // and goes on to the destination.
                                DialogResult dialogResult = MessageBox.Show(string.Format(dictionary.getTranslation("message.change.certificate.question"), Environment.NewLine + Program.signManager.getCertificateName()), dictionary.getTranslation("message.change.certificate"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (dialogResult == DialogResult.Yes)
                                {
                                    certificaseSelectForm.Show();
                                }
                                else
                                {
                                    // TreeForm was given this form as its handler:
                                    // treeButtonAccepted stores the chosen folder and signs, and
                                    // treeButtonCancelled empties filePaths.
                                    if (!Program.signManager.isDstPath())
                                    {
                                        showNavigatorTree();
                                    }
                                    else
                                    {
                                        dialogResult = MessageBox.Show(string.Format(dictionary.getTranslation("message.change.path.question"), Environment.NewLine + Program.signManager.getDstPath()), dictionary.getTranslation("message.change.path"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                        if (dialogResult == DialogResult.Yes)
                                        {
                                            showNavigatorTree();
                                        }
                                        else
                                        {
                                            // Signs the whole filePaths queue into the stored
                                            // destination path without opening the tree.
                                            Program.signManager.sign();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(dictionary.getTranslation("message.wait.until.finish"), dictionary.getTranslation("message.warning.title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }else
                {
                    Logger.Instance.info("Show preview: True");
                    // The preview branch ignores the busy state and adds files even while a
                    // signing run is in progress.
                    string[] droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                    foreach (string file in droppedFiles)
                    {
                        // Each PDF, also each one found in a dropped folder, is its own queue
                        // entry; the preview queue is fileQuequ alone, so filePaths is left to
                        // the runs without preview.
                        List<string> pdfFiles = new List<string>();
                        if (FileUtil.IsDirectorySimple(file))
                        {
                            Logger.Instance.debug("Looking for files into directory: " + file);
                            foreach (string insideFile in Directory.GetFiles(file, "*.pdf", SearchOption.AllDirectories))
                            {
                                Logger.Instance.debug("Added file to queue: " + insideFile);
                                pdfFiles.Add(insideFile);
                            }
                        }
                        else
                        {
                            if (file.ToLower().EndsWith(".pdf"))
                            {
                                Logger.Instance.debug("Added file to queue: " + file);
                                pdfFiles.Add(file);
                            }
                            else
                            {
                                Logger.Instance.debug("Invalid file type: " + file);
                            }
                        }
                        // Each row starts with the translated adding text, a space and the full
                        // path. setStatusFileTable later finds the row by exactly this text.
                        foreach (string pdfFile in pdfFiles)
                        {
                            DSFile fileToSign = new DSFile();
                            fileToSign.status = STATUS_ADDING;
                            fileToSign.sign = false;
                            fileToSign.path = pdfFile;
                            addFileToTable(pdfFile, STATUS_ADDING);
                            fileQuequ.Add(fileToSign);
                        }
                    }
                    // The preview count comes from fileQuequ, which overwrites the filePaths count
                    // that addFileToTable wrote for each row.
                    setStatuLabel(fileQuequ.Count);

                    // Reads sign_page before the preview loads, so the apply-all control matches
                    // the saved signature settings.
                    validateApplyAll();

                    if (!pdfPreviewForm.Visible)
                    {
                        // The preview form is shown without blocking and stays open across drops.
                        // loadPdf runs on every drop, even one that adds no PDF.
                        pdfPreviewForm.Show();
                    }
                    pdfPreviewForm.loadPdf();
                }
            }
            catch (Exception ex)
            {
                // Errors from either branch, such as an unreadable folder or a failed dialog, are
                // logged here and the drop ends.
                Logger.Instance.error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Settings.Default.Reload drops unsaved in-memory values and reads the stored ones again,
        /// so a sign_page saved by another form is seen here. A sign_page of 2 disables apply-all;
        /// every other value enables it.
        /// </summary>
        public void validateApplyAll()
        {
            Settings.Default.Reload();
            if (Settings.Default.sign_page == 2)
            {
                pdfPreviewForm.enableApplyAll(false);
            }
            else
            {
                pdfPreviewForm.enableApplyAll(true);
            }
        }

        /// <summary>
        /// Modal server settings dialog. Accepting it comes back through
        /// configurationButtonAccepted, which saves and reloads.
        /// </summary>
        private void configuraciónToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                configurationForm.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Instance.error("configuration", ex);
            }
        }

        /// <summary>
        /// Only an OK result clears both queues and the table, so files queued under the old
        /// signature settings are never signed with the new ones. Cancel keeps everything.
        /// </summary>
        private void mSignConfigurationMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                signConfigurationForm.ShowDialog();
                if(signConfigurationForm.DialogResult == DialogResult.OK)
                {
                    clearAll();
                }
            }catch(Exception ex)
            {
                Logger.Instance.error("Sign configuration", ex);
            }
        }

        /// <summary>
        /// Application.Exit still raises FormClosing on this form, so Program.logout runs through
        /// MainForm_FormClosing.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Logger.Instance.info( "Aplication exit normally");
            Application.Exit();
        }

        /// <summary>
        /// The About form is modal and is reused on each open.
        /// </summary>
        private void mAboutMenuItem_Click(object sender, EventArgs e)
        {
            aboutForm.ShowDialog();
        }

        /// <summary>
        /// Adds a row for STATUS_ADDING. Every other status replaces the last row instead, so it
        /// assumes the last row belongs to this file. On an empty table RemoveAt(-1) throws
        /// ArgumentOutOfRangeException. Off the UI thread every step is posted with BeginInvoke.
        /// Posted delegates run in order on the UI thread, so remove, add and colour run in
        /// sequence, each reading Rows.Count when it runs, and the method returns before they do.
        /// </summary>
        public void addFileToTable(string file, int status)
        {
            if (dataGridView.InvokeRequired)
            {
                switch (status)
                {
                    case STATUS_ADDING:
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.adding") + " " + file, DateTime.Now })));
                        break;
                    case STATUS_ADDED:
                        // Replacing the row instead of editing it gives the new status a fresh
                        // timestamp at the bottom of the table.
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows.RemoveAt(dataGridView.Rows.Count - 1)));
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.added") + " " + file, DateTime.Now })));
                        // Cells[1] is the date column, so the colour marks the timestamp cell and
                        // not the file text.
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[1].Style.BackColor = Color.GreenYellow));
                        break;
                    case STATUS_ERROR:
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows.RemoveAt(dataGridView.Rows.Count - 1)));
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.error") + " " + file, DateTime.Now })));
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[1].Style.BackColor = Color.Red));
                        break;
                    case STATUS_SKIP:
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows.RemoveAt(dataGridView.Rows.Count - 1)));
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.skip") + " " + file, DateTime.Now })));
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[1].Style.BackColor = Color.OrangeRed));
                        break;
                    case STATUS_UPDATED:
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows.RemoveAt(dataGridView.Rows.Count - 1)));
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.update") + " " + file, DateTime.Now })));
                        dataGridView.BeginInvoke(new Action(() => dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[1].Style.BackColor = Color.GreenYellow));
                        break;
                }
                // Update and Refresh are posted after the row changes, so the repaint shows the
                // finished row.
                dataGridView.BeginInvoke(new Action(() => dataGridView.Update()));
                dataGridView.BeginInvoke(new Action(() => dataGridView.Refresh()));
            }
            else
            {
                // Same steps done directly on the UI thread, where the change is visible as soon
                // as the method returns.
                switch (status)
                {
                    case STATUS_ADDING:
                        dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.adding") + " " + file, DateTime.Now });
                        break;
                    case STATUS_ADDED:
                        dataGridView.Rows.RemoveAt(dataGridView.Rows.Count - 1);
                        dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.added") + " " + file, DateTime.Now });
                        dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[1].Style.BackColor = Color.GreenYellow;
                        break;
                    case STATUS_ERROR:
                        dataGridView.Rows.RemoveAt(dataGridView.Rows.Count - 1);
                        dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.error") + " " + file, DateTime.Now });
                        dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[1].Style.BackColor = Color.Red;
                        break;
                    case STATUS_SKIP:
                        dataGridView.Rows.RemoveAt(dataGridView.Rows.Count - 1);
                        dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.skip") + " " + file, DateTime.Now });
                        dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[1].Style.BackColor = Color.OrangeRed;
                        break;
                    case STATUS_UPDATED:
                        dataGridView.Rows.RemoveAt(dataGridView.Rows.Count - 1);
                        dataGridView.Rows.Add(new object[] { dictionary.getTranslation("table.file.updated") + " " + file, DateTime.Now });
                        dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[1].Style.BackColor = Color.GreenYellow;
                        break;
                }
                dataGridView.Update();
                dataGridView.Refresh();
            }
            // Shows the filePaths count even in preview mode. Preview callers then overwrite it
            // with the fileQuequ count.
            statusLabel.Text = string.Format(this.dictionary.getTranslation("form.main.queue.status"), filePaths.Count);
        }

        /// <summary>
        /// When the connection test passes, the explorer is reloaded with the current web service
        /// before it opens. It opens modally either way. A selection comes back through
        /// selectButtonAccepted.
        /// </summary>
        private void searchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (Util.testConfiguration(Program.okmWebservice))
                {
                    explorerForm.reload(this, dictionary, Program.okmWebservice, nodeType, multiSelct, extension);
                }
                explorerForm.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Instance.error("explorer", ex);
            }
        }

        /// <summary>
        /// Returns the shared static list itself, not a copy.
        /// </summary>
        public List<string> getFilePaths()
        {
            return filePaths;
        }

        /// <summary>
        /// Empties only filePaths. fileQuequ and the table rows stay, which clearAll also clears.
        /// </summary>
        public void clearQueue()
        {
            filePaths.Clear();
            statusLabel.Text = string.Format(this.dictionary.getTranslation("form.main.queue.status"), filePaths.Count);
        }

        /// <summary>
        /// setFirstTime(true) is called before each modal showing. Errors while showing are logged
        /// and not rethrown, so callers go on as if the tree had closed.
        /// </summary>
        public void showNavigatorTree()
        {
            try
            {
                treeForm.setFirstTime(true);
                treeForm.ShowDialog();
            }
            catch(Exception ex)
            {
                Logger.Instance.error("treeForm", ex);
            }
        }


        /// <summary>
        /// Writes each document's content into a DEFAULT_FOLDER_NAME folder under the personal
        /// folder taken from the registry key. It returns a map from repository path to local file
        /// path. A document whose name is already present there overwrites the local file. Two
        /// documents with the same name in different folders therefore share one local path, and
        /// the same repository path given twice makes Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> download(List<Document> documents)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (Document doc in documents)
            {
                
                // Set through Program.mainForm, not this, on each document; both point to the same
                // form only when this is the program's main form.
                Program.mainForm.PDF = true;
                Stream stream = Program.okmWebservice.document.getContent(doc.uuid);
                string downloadFolder = Path.Combine((string)Program.myDocumentskey.GetValue(Program.REGISTRY_KEY_PERSONAL), Program.DEFAULT_FOLDER_NAME);
                string downloadDocName = PathUtils.getDocumentName(doc.path);
                
                // The file name is split into base and extension and joined again, so the result
                // is downloadFolder, a backslash and the unchanged name. For example, "report.pdf"
                // gives downloadFolder + "\report.pdf".
                string destination = downloadFolder + "\\" + Path.GetFileNameWithoutExtension(downloadFolder + "\\" + downloadDocName) + Path.GetExtension(downloadFolder + "\\" + downloadDocName);

                // Both streams are disposed after the copy, also when CopyTo throws. The exception
                // still leaves the method, and the documents after it are not downloaded.
                using (stream)
                using (FileStream destinationFile = new FileStream(destination, FileMode.Create, FileAccess.ReadWrite))
                {
                    stream.CopyTo(destinationFile);
                }
                dictionary.Add(doc.path, destination);
            }

            return dictionary;
        }

        /// <summary>
        /// Returns the largest number formed from the digits of file names in path that contain
        /// fileName. With "report", the files "report.pdf", "report_1.pdf" and "report_3.pdf" give
        /// "", "1" and "3", so the result is 3. A name with no digits reuses the previous file's
        /// number, and with no matching file the result is 0.
        /// </summary>
        private int findLastFile(string path, string fileName)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            int last = 0;
            int signedFile = 0;
            foreach (FileInfo file in dir.GetFiles())
            {
                if (file.Name.Contains(fileName))
                {
                    string number = getNumberFromString(file.Name);
                     
                    if (number != "")
                    {
                        // Digits are joined across the whole name, so "report7_12.pdf" gives 712.
                        // More digits than int can hold make int.Parse throw OverflowException.
                        signedFile = int.Parse(number);
                    }

                    // Keeps a running maximum: last moves up on equal or larger numbers and never
                    // moves down.
                    if (!(signedFile < last))
                    {
                        last = signedFile;
                    }
                }
            }
            return last;
        }

        /// <summary>
        /// Joins every digit of the text in order, not just the first run. For example, "a1b2.pdf"
        /// gives "12", and a name with no digits gives an empty string.
        /// </summary>
        private string getNumberFromString(string texto)
        {
            char[] caracteres = texto.ToCharArray();
            string numericos = "";
            foreach (char item in caracteres)
            {
                if (Char.IsDigit(item))
                {
                    numericos +=item.ToString();
                }
            }
            return numericos;
        }

        

        /// <summary>
        /// Starts a run without preview after files came from the repository. It follows the same
        /// certificate prompt as a drop, but with setUsingNavigatorTree(false), and No signs at
        /// once without asking about the path, because callers have set the destination already. An
        /// empty queue does nothing, and a busy manager only shows a warning.
        /// </summary>
        private void signed()
        {
            if (!Program.signManager.isBusy())
            {
                if(filePaths.Count > 0)
                {
                    certificaseSelectForm.setUsingNavigatorTree(false);
                    certificaseSelectForm.testSignMode = false;
                    Program.signManager.setPreviewMode(false);
                    if (!Program.signManager.isCertificate())
                    {
                        certificaseSelectForm.ShowDialog();
                    }
                    else
                    {
                        DialogResult dialogResult = MessageBox.Show(string.Format(dictionary.getTranslation("message.change.certificate.question"), Environment.NewLine + Program.signManager.getCertificateName()), dictionary.getTranslation("message.change.certificate"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (dialogResult == DialogResult.Yes)
                        {
                            certificaseSelectForm.Show();
                        }
                        else
                        {
                            Program.signManager.sign();
                        }
                    }
                }
                
            }
            else
            {
                MessageBox.Show(dictionary.getTranslation("message.wait.until.finish"), dictionary.getTranslation("message.warning.title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Closing the tree without a folder drops every queued path, so the next drop starts from
        /// an empty queue.
        /// </summary>
        public void treeButtonCancelled()
        {
            clearQueue();
        }

        /// <summary>
        /// The destination is the repository folder path; fldUuid is not used. sign() then
        /// processes the whole filePaths queue.
        /// </summary>
        public void treeButtonAccepted(string fldPath, string fldUuid)
        {
            Program.signManager.setDstPath(fldPath);
            Program.signManager.sign();
        }

        /// <summary>
        /// The grouped flag is ignored; both overloads behave the same.
        /// </summary>
        public void treeButtonAccepted(string fldPath, string fldUuid, bool grouped)
        {
            treeButtonAccepted(fldPath, fldUuid);
        }

        /// <summary>
        /// Nothing is saved or reloaded when the server settings are cancelled.
        /// </summary>
        public void configurationButtonCancelled()
        {
           
        }

        /// <summary>
        /// Writes the accepted values to the same file or registry location the constructor reads,
        /// then calls Program.reload. If writing throws, the error is logged and the reload is
        /// skipped, so the running session keeps its old settings.
        /// </summary>
        public void configurationButtonAccepted(ConfigBean configBean)
        {
            try
            {
                ConfigXML conf;
                if (Program.property_okm_folder_path != string.Empty)
                {
                    conf = new ConfigXML(Path.Combine(Program.property_okm_folder_path, Program.DEFAULT_FOLDER_NAME), Program.OKM_VERSION);
                }
                else
                {
                    conf = new ConfigXML(Program.myDocumentskey, Program.REGISTRY_KEY_PERSONAL, Program.OKM_VERSION);
                }
                conf.setHost(configBean.Host);
                conf.setUser(configBean.User);
                conf.setPassword(configBean.Password);
                conf.setVersion(configBean.Version.ToString());
                conf.setOkmDigitalSignatureLanguage(configBean.OKMDigitalSignatureLanguage);
                conf.CreateConfigurationFile();
                Program.reload();
            }
            catch (Exception ex)
            {
                Logger.Instance.error(ex.Message, ex);
            }
        }

        /// <summary>
        /// No action is taken for the explorer's single-document callbacks. Selections are handled
        /// in selectButtonAccepted.
        /// </summary>
        public void explorerButtonCancelled()
        {
        }

        public void explorerButtonAccepted(String docPath, String docUuid)
        {
        }

        /// <summary>
        /// Downloads first, then queues like a drop. Without preview the destination is set to each
        /// document's repository parent folder. With several documents the last one in the loop
        /// sets the folder for the whole run. With preview the map is inverted, so DSFile.path is
        /// the local copy and okmPath is the repository path. The preview opens only when fileQuequ
        /// is not empty.
        /// </summary>
        public void selectButtonAccepted(List<com.quasato.sdk4csharp.bean.Document> documents)
        {
            Dictionary<string, string> dictionary = download(documents);
            if(!OKMDigitalSignatureClient.Properties.Settings.Default.show_preview)
            {
                foreach (KeyValuePair<string, string> file in dictionary)
                {
                    Logger.Instance.debug("Added file to queue: " + Path.GetFileName(file.Value));
                    filePaths.Add(file.Value);
                    string dstPath = PathUtils.getParentPath(file.Key);
                    Program.signManager.setDstPath(dstPath);
                    statusLabel.Text = string.Format(this.dictionary.getTranslation("form.main.queue.status"), filePaths.Count);
                }
                signed();
            }else
            {
                foreach (KeyValuePair<string, string> file in invertDictionary(dictionary))
                {
                    DSFile fileToSign = new DSFile();
                    fileToSign.path = file.Key;
                    fileToSign.okmPath = file.Value;
                    fileToSign.sign = false;
                    fileToSign.status = STATUS_ADDING;
                    addFileToTable(file.Key, STATUS_ADDING);
                    fileQuequ.Add(fileToSign);
                }

                if(fileQuequ.Count > 0)
                {
                    if (!pdfPreviewForm.Visible)
                    {
                        pdfPreviewForm.Show();
                    }
                    pdfPreviewForm.loadPdf();
                }
                statusLabel.Text = string.Format(this.dictionary.getTranslation("form.main.queue.status"), fileQuequ.Count);
            }
        }
        /// <summary>
        /// Folder, mail and record selections are accepted and ignored.
        /// </summary>
        public void selectButtonAccepted(List<com.quasato.sdk4csharp.bean.Folder> folders) { }
        public void selectButtonAccepted(List<com.quasato.sdk4csharp.bean.Mail> mails) { }
        public void selectButtonAccepted(List<com.quasato.sdk4csharp.bean.Record> records) {
            
        }

        /// <summary>
        /// Swaps keys and values. Two keys sharing one value, such as two downloads with the same
        /// local path, make Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> invertDictionary(Dictionary<string, string> old)
        {
            Dictionary<string, string> invert = new Dictionary<string, string>();
            foreach (var item in old)
            {
                invert.Add(item.Value, item.Key);
            }
            return invert;
        }

        /// <summary>
        /// Returns the single certificate form made in the constructor.
        /// </summary>
        public CertificateSelectForm getCertificateSelectForm()
        {
            return certificaseSelectForm;
        }

        /// <summary>
        /// Updates the row in place instead of replacing the last one, so it works for files
        /// anywhere in the table. A row is found only when its first cell reads exactly the adding
        /// text followed by the file. Once a row holds other text it is not found again, and a file with
        /// no such row leaves the table unchanged. Each update also resets the timestamp column to
        /// the current time.
        /// </summary>
        public void setStatusFileTable(string file, int status)
        {
            // The prefix uses the translation active at call time. A row added before a language
            // change keeps the old wording and is no longer matched.
            string prefix = dictionary.getTranslation("table.file.adding") + " ";
            if (dataGridView.InvokeRequired)
            {
                switch (status)
                {
                    case STATUS_ADDING:
                        // The lambda captures file and prefix and runs later on the UI thread.
                        // Only the first matching row is changed, so a file queued twice updates
                        // its earliest row first.
                        dataGridView.BeginInvoke(new Action(() => {
                            foreach (DataGridViewRow row in dataGridView.Rows)
                            {
                                if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                                {
                                    // For STATUS_ADDING the written text equals the matched text,
                                    // so only the timestamp changes and the row can still be
                                    // matched later.
                                    dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.adding") + " " + file;
                                    dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                    break;
                                }
                            }
                        }));
                        break;
                    case STATUS_ADDED:
                        dataGridView.BeginInvoke(new Action(() => {
                            foreach (DataGridViewRow row in dataGridView.Rows)
                            {
                                if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                                {
                                    // After this the row no longer starts with the adding text, so
                                    // later calls for the same file look for another row still
                                    // marked adding.
                                    dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.added") + " " + file;
                                    dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                    dataGridView.Rows[row.Index].Cells[1].Style.BackColor = Color.GreenYellow;
                                    break;
                                }
                            }
                        }));
                        break;
                    case STATUS_ERROR:
                        dataGridView.BeginInvoke(new Action(() => {
                            foreach (DataGridViewRow row in dataGridView.Rows)
                            {
                                if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                                {
                                    dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.error") + " " + file;
                                    dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                    dataGridView.Rows[row.Index].Cells[1].Style.BackColor = Color.Red;
                                    break;
                                }
                            }
                        }));
                        break;
                    case STATUS_SKIP:
                        dataGridView.BeginInvoke(new Action(() => {
                            foreach (DataGridViewRow row in dataGridView.Rows)
                            {
                                if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                                {
                                    dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.skip") + " " + file;
                                    dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                    dataGridView.Rows[row.Index].Cells[1].Style.BackColor = Color.OrangeRed;
                                    break;
                                }
                            }
                        }));
                        break;
                    case STATUS_UPDATED:
                        dataGridView.BeginInvoke(new Action(() => {
                            foreach (DataGridViewRow row in dataGridView.Rows)
                            {
                                if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                                {
                                    dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.update") + " " + file;
                                    dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                    dataGridView.Rows[row.Index].Cells[1].Style.BackColor = Color.GreenYellow;
                                    break;
                                }
                            }
                        }));
                        break;
                }
                // Posted after the status update so the repaint runs once the row has changed.
                dataGridView.BeginInvoke(new Action(() => dataGridView.Update()));
                dataGridView.BeginInvoke(new Action(() => dataGridView.Refresh()));
            }
            else
            {
                // Same search on the UI thread, where the row is updated before the method
                // returns.
                switch (status)
                {
                    case STATUS_ADDING:
                        foreach (DataGridViewRow row in dataGridView.Rows)
                        {
                            if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                            {
                                dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.adding") + " " + file;
                                dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                break;
                            }
                        }
                        break;
                    case STATUS_ADDED:
                        foreach (DataGridViewRow row in dataGridView.Rows)
                        {
                            if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                            {
                                dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.added") + " " + file;
                                dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                dataGridView.Rows[row.Index].Cells[1].Style.BackColor = Color.GreenYellow;
                                break;
                            }
                        }
                        break;
                    case STATUS_ERROR:
                        foreach (DataGridViewRow row in dataGridView.Rows)
                        {
                            if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                            {
                                dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.error") + " " + file;
                                dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                dataGridView.Rows[row.Index].Cells[1].Style.BackColor = Color.Red;
                                break;
                            }
                        }
                        break;
                    case STATUS_SKIP:
                        foreach (DataGridViewRow row in dataGridView.Rows)
                        {
                            if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                            {
                                dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.skip") + " " + file;
                                dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                dataGridView.Rows[row.Index].Cells[1].Style.BackColor = Color.OrangeRed;
                                break;
                            }
                        }
                        break;
                    case STATUS_UPDATED:
                        foreach (DataGridViewRow row in dataGridView.Rows)
                        {
                            if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() == prefix + file)
                            {
                                dataGridView.Rows[row.Index].Cells[0].Value = dictionary.getTranslation("table.file.update") + " " + file;
                                dataGridView.Rows[row.Index].Cells[1].Value = DateTime.Now;
                                dataGridView.Rows[row.Index].Cells[1].Style.BackColor = Color.GreenYellow;
                                break;
                            }
                        }
                        break;
                }
                dataGridView.Update();
                dataGridView.Refresh();
            }
        }

        /// <summary>
        /// Writes the given count into the translated queue text. Callers pass the size of
        /// whichever queue they use.
        /// </summary>
        public void setStatuLabel(int count)
        {
            statusLabel.Text = string.Format(this.dictionary.getTranslation("form.main.queue.status"), count);
        }

        /// <summary>
        /// Hides the preview form without disposing it, so a later Show or loadPdf can reuse it.
        /// </summary>
        public void hidePDFPreviewForm()
        {
            pdfPreviewForm.Hide();
        }

        /// <summary>
        /// Lets other forms reload the preview, for example after they change fileQuequ.
        /// </summary>
        public void loadPDFPreviewForm()
        {
            pdfPreviewForm.loadPdf();
        }

        /// <summary>
        /// Empties both queues and every table row. The three steps do not depend on each other's
        /// order.
        /// </summary>
        public void clearAll()
        {
            clearQueue();
            fileQuequ.Clear();
            dataGridView.Rows.Clear();
        }

        private void mLogFileMenuItem_Click(object sender, EventArgs e)
        {
            openLogFile();
        }

        /// <summary>
        /// Opens the log in Program.path with the program the shell associates with .log files. If
        /// that fails, the logger's message box is turned on just for this error, so the user sees
        /// it, then turned off again.
        /// </summary>
        public void openLogFile()
        {
            try
            {
                string path = Program.path + "\\DigitalSignature.log";
                Logger.Instance.info("MainForm (openLogFile): " +  path);
                Process.Start(path);
            }catch(Exception ex)
            {
                Logger.Instance.enableMessageBox(true);
                Logger.Instance.error("MainForm (openLogFile):", ex);
                Logger.Instance.enableMessageBox(false);
            }
        }

        /// <summary>
        /// Logs the action and opens the online documentation page in the default browser.
        /// Process.Start exceptions are not caught here.
        /// </summary>
        private void mOnlineDocMenuItem_Click(object sender, EventArgs e)
        {
            Logger.Instance.info( "QuasaTo[Office Access] User action: press help button" );
            Process.Start( "https://docs.example/kcenter/view/digital-signature-tool/" );
        }

        /// <summary>
        /// A one-shot timer delays signFromURL by 2000 ms after Load, which lets the window finish
        /// appearing first. A Windows Forms timer ticks on the UI thread, so signFromURL can show
        /// dialogs and touch the table. Stopping in the first tick makes it run once.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            if (Program.uuid != string.Empty)
            {
                Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 2000;
                timer.Tick += (s, ee) => {
                    timer.Stop();
                    signFromURL(Program.uuid);
                };
                timer.Start();
            }
        }

        /// <summary>
        /// Handles a uuid passed to the program. If the document is not a PDF, its PDF rendition is
        /// downloaded to the temp folder and stored next to it. If a PDF of that name exists, it is
        /// stored as a new version after a Yes; otherwise it becomes a new document. doc then
        /// refers to that PDF. From there the document is queued exactly as selectButtonAccepted
        /// does. For example, "/a/b/contract.docx" becomes "/a/b/contract.pdf".
        /// </summary>
        private void signFromURL(string uuid)
        {
            try
            {
                Logger.Instance.info("MainForm (signFromURL): uuid= " + uuid);
                if (Util.testConfiguration(Program.okmWebservice))
                {
                    Document doc = Program.okmWebservice.document.getDocumentProperties(uuid);
                    if (!(isPDF(doc.path)))
                    {
                        if (Program.okmWebservice.document.getDocumentProperties(doc.uuid).convertibleToPdf)
                        {
                            string parentUuid = Program.okmWebservice.repository.getNodeUuid(PathUtils.getParentPath(doc.path));
                            string documentName = Path.GetFileNameWithoutExtension(PathUtils.getName(doc.path)) + PDF_EXTENSION;
                            string destino = PathUtils.getParentPath(doc.path) + "/" + documentName;
                            Stream stream = Program.okmWebservice.document.getDocumentPdf(doc.uuid);
                            string tempDest = Path.GetTempPath() + "\\" + documentName;
                            using (stream)
                            using (FileStream destinationFile = new FileStream(tempDest, FileMode.Create, FileAccess.ReadWrite))
                            {
                                stream.CopyTo(destinationFile);
                            }
                            // The repository is checked by full path, so only a PDF with the same
                            // base name in the same folder counts as existing.
                            if (Program.okmWebservice.repository.hasNode(destino))
                            {
                                DialogResult result = MessageBox.Show( string.Format( Program.dictionary.getTranslation( "message.change.existing.document" ), destino ), Program.dictionary.getTranslation( "message.warning.title" ), MessageBoxButtons.YesNo, MessageBoxIcon.Question );
                                if (result == DialogResult.Yes)
                                {
                                    string docUui = Program.okmWebservice.repository.getNodeUuid(destino);
                                    doc = Program.okmWebservice.document.getDocumentProperties(docUui);
                                    // Checkout comes before checkin so the converted file is added
                                    // as a new version of the existing document, with an empty
                                    // version comment.
                                    Program.okmWebservice.document.checkout(docUui);
                                    using (FileStream fileStream = new FileStream(tempDest, FileMode.Open, FileAccess.Read))
                                    {
                                        Program.okmWebservice.document.checkin(docUui, fileStream, "");
                                    }
                                }
                                else
                                {
                                    // No leaves both documents as they are.
                                    return;
                                }
                            }
                            else
                            {
                                using (FileStream fileStream = new FileStream(tempDest, FileMode.Open, FileAccess.Read))
                                {
                                    // The new document is created in the source document's parent
                                    // folder, and its returned properties replace doc.
                                    doc = Program.okmWebservice.document.createDocument(parentUuid, documentName, fileStream);
                                }
                            }
                            
                        }
                        else
                        {
                            // A document that cannot be converted ends the run with a warning, and
                            // nothing is queued.
                            MessageBox.Show(dictionary.getTranslation("message.document.not.convertible.pdf"), "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        
                    }
                    // The list always holds exactly the one document, which is either the original
                    // PDF or its converted copy.
                    List<Document> documents = new List<Document>() { doc };
                    if (documents.Count > 0)
                    {
                        Dictionary<string, string> dictionary = download(documents);
                        // Same two queue branches as selectButtonAccepted, including the
                        // destination set from the repository parent folder.
                        if (!OKMDigitalSignatureClient.Properties.Settings.Default.show_preview)
                        {
                            foreach (KeyValuePair<string, string> file in dictionary)
                            {
                                Logger.Instance.debug("Added file to queue: " + Path.GetFileName(file.Value));
                                filePaths.Add(file.Value);
                                string dstPath = PathUtils.getParentPath(file.Key);
                                Program.signManager.setDstPath(dstPath);
                                statusLabel.Text = string.Format(this.dictionary.getTranslation("form.main.queue.status"), filePaths.Count);
                            }
                            signed();
                        }
                        else
                        {
                            foreach (KeyValuePair<string, string> file in invertDictionary(dictionary))
                            {
                                DSFile fileToSign = new DSFile();
                                fileToSign.path = file.Key;
                                fileToSign.okmPath = file.Value;
                                fileToSign.sign = false;
                                fileToSign.status = MainForm.STATUS_ADDING;
                                addFileToTable(file.Key, MainForm.STATUS_ADDING);
                                fileQuequ.Add(fileToSign);
                            }

                            if (fileQuequ.Count > 0)
                            {
                                if (!pdfPreviewForm.Visible)
                                {
                                    pdfPreviewForm.Show();
                                }
                                pdfPreviewForm.loadPdf();
                            }

                            statusLabel.Text = string.Format(this.dictionary.getTranslation("form.main.queue.status"), fileQuequ.Count);
                        }
                    }
                }else
                {
                    // A failed connection test only warns and logs, and no document is fetched.
                    MessageBox.Show(dictionary.getTranslation("message.connection.error"), "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Logger.Instance.error("MainForm (signFromURL):" + dictionary.getTranslation("message.connection.error"));
                }
            }
            catch (Exception ex)
            {
                // As in openLogFile, the message box is on only while this error is logged, so a
                // failure in the uuid run is visible to the user.
                Logger.Instance.enableMessageBox(true);
                Logger.Instance.error("MainForm (signFromURL):", ex);
                Logger.Instance.enableMessageBox(false);
            }
            
        }

        /// <summary>
        /// Looks for "pdf" anywhere in the lowercased extension, so ".pdf" and ".PDF" match,
        /// ".pdfa" also matches, and a name without an extension does not.
        /// </summary>
        private Boolean isPDF(String filePath)
        {
            if( Path.GetExtension(filePath).ToLower().Contains( "pdf" )) return true;
            else return false;
        }

        /// <summary>
        /// Handler for the item under the Testing menu, which InitializeComponent hides. It opens
        /// the signature preview on fixed sample files and sizes, then shows the X, Y and page
        /// values the preview form holds once show returns.
        /// </summary>
        private void dinamicSignatureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            signaturePreviewForm.show(@"D:\Testing\PDFs\sample.pdf", "200", "100",@"D:\Testing\PDFs\stamp.png");

            float x = signaturePreviewForm.coordinateX;
            float y = signaturePreviewForm.coordinateY;
            int page = signaturePreviewForm.selectedPage;

            MessageBox.Show("x= " + x.ToString() + "y= " + y.ToString() + "Page= " + page.ToString());
        }

        /// <summary>
        /// Every close, including one caused by Application.Exit, logs the session out through
        /// Program.logout.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Program.logout();
        }

        /// <summary>
        /// Disposes the designer components container when disposing is true. The child forms
        /// created in the constructor are not added to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus, status strip and read-only table, and wires the Load, FormClosing,
        /// DragEnter and DragDrop events. Users cannot add or delete rows, so rows come only from
        /// code. The fixed menu texts set here are replaced by langRefresh in the constructor.
        /// AllowDrop is turned on in the constructor, not here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.mainMenu = new MenuStrip();
            this.mFileMenuItem = new ToolStripMenuItem();
            this.mConfigurationMenuItem = new ToolStripMenuItem();
            this.mSignConfigurationMenuItem = new ToolStripMenuItem();
            this.mSearchMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.mExitMenuItem = new ToolStripMenuItem();
            this.mHelpMenuItem = new ToolStripMenuItem();
            this.mAboutMenuItem = new ToolStripMenuItem();
            this.mOnlineDocMenuItem = new ToolStripMenuItem();
            this.mLogFileMenuItem = new ToolStripMenuItem();
            this.testingToolStripMenuItem = new ToolStripMenuItem();
            this.dinamicSignatureToolStripMenuItem = new ToolStripMenuItem();
            this.statusStrip = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.dataGridView = new DataGridView();
            this.mainMenu.SuspendLayout();
            this.statusStrip.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new ToolStripItem[] {
            this.mFileMenuItem,
            this.mHelpMenuItem,
            this.testingToolStripMenuItem});
            this.mainMenu.Location = new Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new Size(424, 24);
            this.mainMenu.TabIndex = 0;
            this.mainMenu.Text = "menuStrip1";
            // 
            // mFileMenuItem
            // 
            this.mFileMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.mConfigurationMenuItem,
            this.mSignConfigurationMenuItem,
            this.mSearchMenuItem,
            this.toolStripSeparator1,
            this.mExitMenuItem});
            this.mFileMenuItem.Name = "mFileMenuItem";
            this.mFileMenuItem.Size = new Size(60, 20);
            this.mFileMenuItem.Text = "Archivo";
            // 
            // mConfigurationMenuItem
            // 
            this.mConfigurationMenuItem.Image = Resources.config;
            this.mConfigurationMenuItem.Name = "mConfigurationMenuItem";
            this.mConfigurationMenuItem.Size = new Size(214, 22);
            this.mConfigurationMenuItem.Text = "Configuración del servidor";
            this.mConfigurationMenuItem.Click += new EventHandler(this.configuraciónToolStripMenuItem_Click);
            // 
            // mSignConfigurationMenuItem
            // 
            this.mSignConfigurationMenuItem.Image = Resources.signature;
            this.mSignConfigurationMenuItem.Name = "mSignConfigurationMenuItem";
            this.mSignConfigurationMenuItem.Size = new Size(214, 22);
            this.mSignConfigurationMenuItem.Text = "Configuración de la firma";
            this.mSignConfigurationMenuItem.Click += new EventHandler(this.mSignConfigurationMenuItem_Click);
            // 
            // mSearchMenuItem
            // 
            this.mSearchMenuItem.Image = Resources.search;
            this.mSearchMenuItem.Name = "mSearchMenuItem";
            this.mSearchMenuItem.Size = new Size(214, 22);
            this.mSearchMenuItem.Text = "Search";
            this.mSearchMenuItem.Click += new EventHandler(this.searchToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(211, 6);
            // 
            // mExitMenuItem
            // 
            this.mExitMenuItem.Image = Resources.exit;
            this.mExitMenuItem.Name = "mExitMenuItem";
            this.mExitMenuItem.Size = new Size(214, 22);
            this.mExitMenuItem.Text = "Salir";
            this.mExitMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // mHelpMenuItem
            // 
            this.mHelpMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.mAboutMenuItem,
            this.mOnlineDocMenuItem,
            this.mLogFileMenuItem});
            this.mHelpMenuItem.Name = "mHelpMenuItem";
            this.mHelpMenuItem.Size = new Size(53, 20);
            this.mHelpMenuItem.Text = "Ayuda";
            // 
            // mAboutMenuItem
            // 
            this.mAboutMenuItem.Image = Resources.information;
            this.mAboutMenuItem.Name = "mAboutMenuItem";
            this.mAboutMenuItem.Size = new Size(300, 22);
            this.mAboutMenuItem.Text = "Acerca de QuasaTo Digital Signature Client";
            this.mAboutMenuItem.Click += new EventHandler(this.mAboutMenuItem_Click);
            // 
            // mOnlineDocMenuItem
            // 
            this.mOnlineDocMenuItem.Image = Resources.documentation;
            this.mOnlineDocMenuItem.Name = "mOnlineDocMenuItem";
            this.mOnlineDocMenuItem.Size = new Size(300, 22);
            this.mOnlineDocMenuItem.Text = "Online documentation";
            this.mOnlineDocMenuItem.Click += new EventHandler(this.mOnlineDocMenuItem_Click);
            // 
            // mLogFileMenuItem
            // 
            this.mLogFileMenuItem.Image = Resources.log_file;
            this.mLogFileMenuItem.Name = "mLogFileMenuItem";
            this.mLogFileMenuItem.Size = new Size(300, 22);
            this.mLogFileMenuItem.Text = "Open log file";
            this.mLogFileMenuItem.Click += new EventHandler(this.mLogFileMenuItem_Click);
            // 
            // testingToolStripMenuItem
            // 
            this.testingToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.dinamicSignatureToolStripMenuItem});
            this.testingToolStripMenuItem.Name = "testingToolStripMenuItem";
            this.testingToolStripMenuItem.Size = new Size(56, 20);
            this.testingToolStripMenuItem.Text = "Testing";
            this.testingToolStripMenuItem.Visible = false;
            // 
            // dinamicSignatureToolStripMenuItem
            // 
            this.dinamicSignatureToolStripMenuItem.Name = "dinamicSignatureToolStripMenuItem";
            this.dinamicSignatureToolStripMenuItem.Size = new Size(180, 22);
            this.dinamicSignatureToolStripMenuItem.Text = "DynamicSignature";
            this.dinamicSignatureToolStripMenuItem.Click += new EventHandler(this.dinamicSignatureToolStripMenuItem_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new ToolStripItem[] {
            this.statusLabel});
            this.statusStrip.Location = new Point(0, 240);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new Size(424, 22);
            this.statusStrip.TabIndex = 2;
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(39, 17);
            this.statusLabel.Text = "Status";
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Dock = DockStyle.Fill;
            this.dataGridView.Location = new Point(0, 24);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.ScrollBars = ScrollBars.Vertical;
            this.dataGridView.Size = new Size(424, 216);
            this.dataGridView.TabIndex = 1;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(424, 262);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.mainMenu);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mainMenu;
            this.MaximizeBox = false;
            this.MinimumSize = new Size(440, 300);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new EventHandler(this.MainForm_Load);
            this.DragDrop += new DragEventHandler(this.Form1_DragDrop);
            this.DragEnter += new DragEventHandler(this.Form1_DragEnter);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            ((ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
