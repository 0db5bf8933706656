/*
 * Shows the repository's folder tree and reports the chosen folder, or a cancel, to the
 * TreeHandler. Each time the form becomes visible, it reloads the root through BeginInvoke if
 * firstTime is set or the tree is empty. createNode and loadChildren build nodes lazily: a dummy
 * child stands for unread children until BeforeExpand reads them from the server. Any read failure
 * shows a warning, sets firstTime so the next showing retries, and ends the dialog as a cancel.
 * closedByButton stops the close box from reporting a cancel once a button or an error has already
 * reported a result.
 */
using com.quasato.sdk4csharp.bean;
using com.quasato.sdk4csharp.impl;
using PathUtils = com.quasato.sdk4csharp.util.PathUtils;
using com.quasato.util;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.quasato.gui.form
{
    /// <summary>
    /// Folder tree of the repository, for choosing the destination folder. Children are read from
    /// the server when a node is first expanded.
    /// </summary>
    public class TreeForm : Form
    {
        private TreeHandler handler;
        private DictionaryHelper dictionary;
        private OKMWebservices webservice;
        // True: the tree is read from the server the next time the form is shown.
        private bool firstTime = true;
        // Set when a button or a load error ended the dialog, so closing by the window's X counts
        // as a cancel.
        private bool closedByButton = false;

        private TreeView treeView;
        private Panel panelButtons;
        private Button buttonAccept;
        private Button buttonCancel;

        public TreeForm(TreeHandler handler, DictionaryHelper dictionary, OKMWebservices webservice)
        {
            this.handler = handler;
            this.dictionary = dictionary;
            this.webservice = webservice;
            InitializeComponent();
            langRefresh();
        }

        public void langRefresh()
        {
            this.Text = dictionary.getTranslation("form.tree.title");
            buttonAccept.Text = dictionary.getTranslation("button.accept");
            buttonCancel.Text = dictionary.getTranslation("button.cancel");
        }

        public void setFirstTime(bool firstTime)
        {
            this.firstTime = firstTime;
        }

        private void TreeForm_VisibleChanged(object sender, EventArgs e)
        {
            if (!Visible) return;
            // Reset on every showing, so a result reported during an earlier showing does not
            // suppress the close-box cancel this time.
            closedByButton = false;
            buttonAccept.Enabled = treeView.SelectedNode != null;
            if (firstTime || treeView.Nodes.Count == 0)
            {
                // Loaded once the window is up, so a failure can close it.
                BeginInvoke(new Action(loadRoot));
            }
        }

        private void loadRoot()
        {
            // The form may have been hidden before this queued call ran. In that case nothing is
            // loaded and firstTime stays set.
            if (!Visible) return;
            treeView.Nodes.Clear();
            buttonAccept.Enabled = false;
            try
            {
                Folder root = webservice.repository.getRootFolder();
                TreeNode rootNode = createNode(root);
                // The root's children are read before the node is added, so a failure leaves the
                // tree empty and Accept disabled.
                loadChildren(webservice, rootNode);
                treeView.Nodes.Add(rootNode);
                rootNode.Expand();
                // Cleared only after a full load, so a failed load is retried on the next showing.
                firstTime = false;
                Logger.Instance.debug("TreeForm (loadRoot): " + root.path);
            }
            catch (Exception ex)
            {
                loadFailed("TreeForm (loadRoot):", ex);
            }
        }

        // Also builds the explorer's folder tree.
        internal static TreeNode createNode(Folder folder)
        {
            TreeNode node = new TreeNode(PathUtils.getName(folder.path));
            // Tag holds the Folder. BeforeExpand relies on the dummy child's null Tag to tell it
            // apart from real children.
            node.Tag = folder;
            // Dummy child, so the node can be expanded before its children are read.
            node.Nodes.Add(new TreeNode());
            return node;
        }

        internal static void loadChildren(OKMWebservices webservice, TreeNode node)
        {
            Folder folder = (Folder)node.Tag;
            // Clearing removes the dummy child. A folder with no children ends with no nodes, so
            // it shows no expand sign and is not read again.
            node.Nodes.Clear();
            foreach (Folder child in webservice.folder.getFolderChildren(folder.uuid))
            {
                node.Nodes.Add(createNode(child));
            }
        }

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Exactly one child with a null Tag means the children are still unread; otherwise the
            // expand goes ahead with the nodes already there.
            if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
            {
                try
                {
                    loadChildren(webservice, e.Node);
                }
                catch (Exception ex)
                {
                    e.Cancel = true;
                    loadFailed("TreeForm (treeView_BeforeExpand):", ex);
                }
            }
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            buttonAccept.Enabled = treeView.SelectedNode != null;
        }

        private void loadFailed(string where, Exception ex)
        {
            Logger.Instance.error(where, ex);
            MessageBox.Show(dictionary.getTranslation("message.connection.error"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Forces a full reload on the next showing, so a partly read tree is discarded.
            firstTime = true;
            cancel();
        }

        private void buttonAccept_Click(object sender, EventArgs e)
        {
            if (treeView.SelectedNode == null) return;
            Folder folder = (Folder)treeView.SelectedNode.Tag;
            closedByButton = true;
            // Setting DialogResult closes a modal dialog. A modeless one is hidden instead, before
            // the handler is told.
            DialogResult = DialogResult.OK;
            if (!Modal) Hide();
            handler.treeButtonAccepted(folder.path, folder.uuid);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            cancel();
        }

        private void cancel()
        {
            closedByButton = true;
            DialogResult = DialogResult.Cancel;
            if (!Modal) Hide();
            handler.treeButtonCancelled();
        }

        private void TreeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A hidden form closed with the application is not a cancel.
            if (!closedByButton && Visible)
            {
                // Reports a cancel when the close box is used on a visible form that no button or
                // error has already ended.
                closedByButton = true;
                DialogResult = DialogResult.Cancel;
                handler.treeButtonCancelled();
            }
        }

        private void InitializeComponent()
        {
            this.treeView = new TreeView();
            this.panelButtons = new Panel();
            this.buttonAccept = new Button();
            this.buttonCancel = new Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();

            this.treeView.Dock = DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Name = "treeView";
            this.treeView.TabIndex = 0;
            this.treeView.BeforeExpand += new TreeViewCancelEventHandler(this.treeView_BeforeExpand);
            this.treeView.AfterSelect += new TreeViewEventHandler(this.treeView_AfterSelect);

            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new Size(360, 40);
            this.panelButtons.Controls.Add(this.buttonAccept);
            this.panelButtons.Controls.Add(this.buttonCancel);

            this.buttonAccept.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonAccept.Enabled = false;
            this.buttonAccept.Location = new Point(192, 9);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new Size(75, 23);
            this.buttonAccept.TabIndex = 1;
            this.buttonAccept.Text = "accept";
            this.buttonAccept.UseVisualStyleBackColor = true;
            this.buttonAccept.Click += new EventHandler(this.buttonAccept_Click);

            this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCancel.Location = new Point(273, 9);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(360, 400);
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.panelButtons);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(300, 250);
            this.Name = "TreeForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Tree";
            this.VisibleChanged += new EventHandler(this.TreeForm_VisibleChanged);
            this.FormClosing += new FormClosingEventHandler(this.TreeForm_FormClosing);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
