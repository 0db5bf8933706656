/*
 * Lets the user pick documents from the repository. The folder tree is read from the server when
 * the form is shown and nothing is loaded yet, and a folder reads its children only when it is
 * first expanded. Selecting a folder fills the list with its documents, filtered by extension.
 * Cancel, a failed server call or closing by the window's X reports a cancel to the handler. A
 * server failure also clears both views and sets firstTime, so the next showing starts over.
 */
using com.quasato.sdk4csharp.bean;
using com.quasato.sdk4csharp.impl;
using PathUtils = com.quasato.sdk4csharp.util.PathUtils;
using com.quasato.util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace com.quasato.gui.form
{
    /// <summary>
    /// Repository explorer: the folder tree on the left, the selected folder's documents with the
    /// wanted extension on the right. Select hands the chosen documents to the handler.
    /// </summary>
    public class ExplorerForm : Form
    {
        private ExplorerHandler handler;
        private DictionaryHelper dictionary;
        private OKMWebservices webservice;
        // 1 means documents, the only kind listed.
        private int nodeType;
        private string extension;
        // True: the tree is read from the server the next time the form is shown.
        private bool firstTime = true;
        // Set when a button or a load error ended the dialog, so closing by the window's X counts
        // as a cancel.
        private bool closedByButton = false;

        private SplitContainer splitContainer;
        private TreeView treeView;
        private ListView listView;
        private ColumnHeader columnName;
        private ColumnHeader columnPath;
        private Panel panelButtons;
        private Button buttonSelect;
        private Button buttonCancel;

        public ExplorerForm(ExplorerHandler handler, DictionaryHelper dictionary, OKMWebservices webservice, int nodeType, bool multiSelect, string extension)
        {
            InitializeComponent();
            reload(handler, dictionary, webservice, nodeType, multiSelect, extension);
        }

        public void reload(ExplorerHandler handler, DictionaryHelper dictionary, OKMWebservices webservice, int nodeType, bool multiSelect, string extension)
        {
            this.handler = handler;
            this.dictionary = dictionary;
            this.webservice = webservice;
            this.nodeType = nodeType;
            // Null is taken as an empty extension, which lists every document.
            this.extension = extension ?? string.Empty;
            listView.MultiSelect = multiSelect;
            listView.Items.Clear();
            treeView.Nodes.Clear();
            buttonSelect.Enabled = false;
            // Clearing the views and setting firstTime makes the next showing read the tree anew
            // with the new service.
            firstTime = true;
            langRefresh();
        }

        public void langRefresh()
        {
            this.Text = dictionary.getTranslation("form.explorer.title");
            columnName.Text = dictionary.getTranslation("form.explorer.name");
            columnPath.Text = dictionary.getTranslation("form.explorer.path");
            buttonSelect.Text = dictionary.getTranslation("button.select");
            buttonCancel.Text = dictionary.getTranslation("button.cancel");
        }

        private void ExplorerForm_VisibleChanged(object sender, EventArgs e)
        {
            if (!Visible) return;
            closedByButton = false;
            // Keeps Select in step with a selection left from the previous showing.
            buttonSelect.Enabled = listView.SelectedItems.Count > 0;
            // An empty tree also triggers a load, so a tree cleared after a failure is read again.
            if (firstTime || treeView.Nodes.Count == 0)
            {
                // Loaded once the window is up, so a failure can close it.
                BeginInvoke(new Action(loadRoot));
            }
        }

        private void loadRoot()
        {
            // Checked again because the form may have been hidden between BeginInvoke and this
            // call running.
            if (!Visible) return;
            treeView.Nodes.Clear();
            listView.Items.Clear();
            buttonSelect.Enabled = false;
            try
            {
                Folder root = webservice.repository.getRootFolder();
                TreeNode rootNode = TreeForm.createNode(root);
                // The root's children are read at once, so it can be expanded straight away.
                TreeForm.loadChildren(webservice, rootNode);
                treeView.Nodes.Add(rootNode);
                rootNode.Expand();
                firstTime = false;
                Logger.Instance.debug("ExplorerForm (loadRoot): " + root.path);
            }
            catch (Exception ex)
            {
                // loadFailed has already cleared the views and ended the dialog, so returning here
                // skips selecting a node that is gone.
                loadFailed("ExplorerForm (loadRoot):", ex);
                return;
            }
            // Shows the root folder's documents.
            treeView.SelectedNode = treeView.Nodes[0];
        }

        private void loadDocuments(Folder folder)
        {
            // BeginUpdate stops repaints while the list is rebuilt; EndUpdate sits in finally, so
            // the list redraws even when the server call throws to the caller.
            listView.BeginUpdate();
            try
            {
                listView.Items.Clear();
                foreach (Document document in webservice.document.getDocumentChildren(folder.uuid))
                {
                    // The extension is matched as a case-insensitive suffix of the path: ".pdf"
                    // keeps "report.PDF" but drops "report.pdf.txt". Documents with no path are
                    // dropped whenever a filter is set.
                    if (extension == string.Empty || (document.path != null && document.path.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The first column is the name that PathUtils.getName takes from the path,
                        // the second the full path; the Document is kept in Tag for
                        // buttonSelect_Click.
                        ListViewItem item = new ListViewItem(new string[] { PathUtils.getName(document.path), document.path });
                        item.Tag = document;
                        listView.Items.Add(item);
                    }
                }
            }
            finally
            {
                listView.EndUpdate();
            }
            // A rebuilt list has no selection, so Select stays off until the user picks again.
            buttonSelect.Enabled = false;
        }

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // A node whose only child has no Tag is taken as not yet read, and its children are
            // loaded just before it opens; nodes already read are left alone.
            if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
            {
                try
                {
                    TreeForm.loadChildren(webservice, e.Node);
                }
                catch (Exception ex)
                {
                    // Cancelling keeps the node shut when its children could not be read.
                    e.Cancel = true;
                    loadFailed("ExplorerForm (treeView_BeforeExpand):", ex);
                }
            }
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A node with no Tag, such as that untagged child, carries no folder and is ignored.
            if (e.Node == null || e.Node.Tag == null) return;
            try
            {
                loadDocuments((Folder)e.Node.Tag);
            }
            catch (Exception ex)
            {
                loadFailed("ExplorerForm (treeView_AfterSelect):", ex);
            }
        }

        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonSelect.Enabled = listView.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Shared by every server call in the form. It logs the error and warns the user, empties
        /// both views and sets firstTime so the next showing reloads, then ends the dialog as a
        /// cancel.
        /// </summary>
        private void loadFailed(string where, Exception ex)
        {
            Logger.Instance.error(where, ex);
            MessageBox.Show(dictionary.getTranslation("message.connection.error"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            treeView.Nodes.Clear();
            listView.Items.Clear();
            firstTime = true;
            cancel();
        }

        private void buttonSelect_Click(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count == 0) return;
            List<Document> documents = new List<Document>();
            foreach (ListViewItem item in listView.SelectedItems)
            {
                // Documents are collected in the order the list reports its selected items.
                documents.Add((Document)item.Tag);
            }
            Logger.Instance.debug("ExplorerForm (buttonSelect_Click): " + documents.Count + " documents");
            // Set before the form closes or hides, so FormClosing does not report a cancel as
            // well.
            closedByButton = true;
            DialogResult = DialogResult.OK;
            if (!Modal) Hide();
            handler.selectButtonAccepted(documents);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            cancel();
        }

        /// <summary>
        /// Used by both the Cancel button and loadFailed, so each reports the cancel to the handler
        /// the same way.
        /// </summary>
        private void cancel()
        {
            closedByButton = true;
            DialogResult = DialogResult.Cancel;
            if (!Modal) Hide();
            handler.explorerButtonCancelled();
        }

        private void ExplorerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A hidden form closed with the application is not a cancel.
            if (!closedByButton && Visible)
            {
                closedByButton = true;
                DialogResult = DialogResult.Cancel;
                handler.explorerButtonCancelled();
            }
        }

        private void InitializeComponent()
        {
            this.splitContainer = new SplitContainer();
            this.treeView = new TreeView();
            this.listView = new ListView();
            this.columnName = new ColumnHeader();
            this.columnPath = new ColumnHeader();
            this.panelButtons = new Panel();
            this.buttonSelect = new Button();
            this.buttonCancel = new Button();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();

            this.treeView.Dock = DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Name = "treeView";
            this.treeView.TabIndex = 0;
            this.treeView.BeforeExpand += new TreeViewCancelEventHandler(this.treeView_BeforeExpand);
            this.treeView.AfterSelect += new TreeViewEventHandler(this.treeView_AfterSelect);

            this.columnName.Text = "name";
            this.columnName.Width = 180;
            this.columnPath.Text = "path";
            this.columnPath.Width = 240;

            this.listView.Columns.AddRange(new ColumnHeader[] { this.columnName, this.columnPath });
            this.listView.Dock = DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.HideSelection = false;
            this.listView.Name = "listView";
            this.listView.TabIndex = 1;
            this.listView.View = View.Details;
            this.listView.SelectedIndexChanged += new EventHandler(this.listView_SelectedIndexChanged);

            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Size = new Size(640, 380);
            this.splitContainer.SplitterDistance = 200;
            this.splitContainer.Panel1.Controls.Add(this.treeView);
            this.splitContainer.Panel2.Controls.Add(this.listView);

            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new Size(640, 40);
            this.panelButtons.Controls.Add(this.buttonSelect);
            this.panelButtons.Controls.Add(this.buttonCancel);

            this.buttonSelect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSelect.Enabled = false;
            this.buttonSelect.Location = new Point(472, 9);
            this.buttonSelect.Name = "buttonSelect";
            this.buttonSelect.Size = new Size(75, 23);
            this.buttonSelect.TabIndex = 2;
            this.buttonSelect.Text = "select";
            this.buttonSelect.UseVisualStyleBackColor = true;
            this.buttonSelect.Click += new EventHandler(this.buttonSelect_Click);

            this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCancel.Location = new Point(553, 9);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(640, 420);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.panelButtons);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(480, 300);
            this.Name = "ExplorerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Explorer";
            this.VisibleChanged += new EventHandler(this.ExplorerForm_VisibleChanged);
            this.FormClosing += new FormClosingEventHandler(this.ExplorerForm_FormClosing);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
