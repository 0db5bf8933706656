namespace com.quasato.gui.form
{
    partial class PDFPreviewForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PDFPreviewForm));
            this.statusStripMain = new System.Windows.Forms.StatusStrip();
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.labelCountDocs = new System.Windows.Forms.Label();
            this.labelDocumentName = new System.Windows.Forms.Label();
            this.buttonBack = new System.Windows.Forms.Button();
            this.buttonNext = new System.Windows.Forms.Button();
            this.flowLayoutPanelUpButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonSing = new System.Windows.Forms.Button();
            this.checkBoxApplyAll = new System.Windows.Forms.CheckBox();
            this.axAcroPDFView = new AxAcroPDFLib.AxAcroPDF();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanelUpButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axAcroPDFView)).BeginInit();
            this.SuspendLayout();
            // 
            // statusStripMain
            // 
            this.statusStripMain.Location = new System.Drawing.Point(0, 509);
            this.statusStripMain.Name = "statusStripMain";
            this.statusStripMain.Size = new System.Drawing.Size(969, 22);
            this.statusStripMain.TabIndex = 0;
            this.statusStripMain.Text = "statusStrip1";
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerMain.Panel1.Controls.Add(this.flowLayoutPanel1);
            this.splitContainerMain.Panel1.Controls.Add(this.flowLayoutPanelUpButtons);
            this.splitContainerMain.Panel2.Controls.Add(this.axAcroPDFView);
            this.splitContainerMain.Size = new System.Drawing.Size(969, 509);
            this.splitContainerMain.SplitterDistance = 45;
            this.splitContainerMain.SplitterWidth = 1;
            this.splitContainerMain.TabIndex = 1;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.labelCountDocs);
            this.flowLayoutPanel1.Controls.Add(this.labelDocumentName);
            this.flowLayoutPanel1.Controls.Add(this.buttonBack);
            this.flowLayoutPanel1.Controls.Add(this.buttonNext);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(542, 39);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // labelCountDocs
            // 
            this.labelCountDocs.AutoSize = true;
            this.labelCountDocs.Location = new System.Drawing.Point(3, 5);
            this.labelCountDocs.Name = "labelCountDocs";
            this.labelCountDocs.Padding = new System.Windows.Forms.Padding(0, 9, 20, 0);
            this.labelCountDocs.Size = new System.Drawing.Size(170, 22);
            this.labelCountDocs.TabIndex = 0;
            this.labelCountDocs.Text = "[Documents to sign: {1} of {n}]";
            // 
            // labelDocumentName
            // 
            this.labelDocumentName.AutoSize = true;
            this.labelDocumentName.Location = new System.Drawing.Point(179, 5);
            this.labelDocumentName.Name = "labelDocumentName";
            this.labelDocumentName.Padding = new System.Windows.Forms.Padding(0, 9, 20, 0);
            this.labelDocumentName.Size = new System.Drawing.Size(111, 22);
            this.labelDocumentName.TabIndex = 2;
            this.labelDocumentName.Text = "[Document name]";
            // 
            // buttonBack
            // 
            this.buttonBack.Location = new System.Drawing.Point(296, 8);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(53, 23);
            this.buttonBack.TabIndex = 3;
            this.buttonBack.Text = "<";
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            // 
            // buttonNext
            // 
            this.buttonNext.Location = new System.Drawing.Point(355, 8);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(53, 23);
            this.buttonNext.TabIndex = 4;
            this.buttonNext.Text = ">";
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            // 
            // flowLayoutPanelUpButtons
            // 
            this.flowLayoutPanelUpButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanelUpButtons.Controls.Add(this.buttonSing);
            this.flowLayoutPanelUpButtons.Controls.Add(this.checkBoxApplyAll);
            this.flowLayoutPanelUpButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanelUpButtons.Location = new System.Drawing.Point(796, 3);
            this.flowLayoutPanelUpButtons.Name = "flowLayoutPanelUpButtons";
            this.flowLayoutPanelUpButtons.Size = new System.Drawing.Size(168, 39);
            this.flowLayoutPanelUpButtons.TabIndex = 1;
            // 
            // buttonSing
            // 
            this.buttonSing.Location = new System.Drawing.Point(112, 3);
            this.buttonSing.Name = "buttonSing";
            this.buttonSing.Size = new System.Drawing.Size(53, 31);
            this.buttonSing.TabIndex = 0;
            this.buttonSing.Text = "Sign";
            this.buttonSing.UseVisualStyleBackColor = true;
            this.buttonSing.Click += new System.EventHandler(this.buttonSing_Click);
            // 
            // checkBoxApplyAll
            // 
            this.checkBoxApplyAll.AutoSize = true;
            this.checkBoxApplyAll.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxApplyAll.Location = new System.Drawing.Point(9, 3);
            this.checkBoxApplyAll.Name = "checkBoxApplyAll";
            this.checkBoxApplyAll.Padding = new System.Windows.Forms.Padding(0, 8, 20, 0);
            this.checkBoxApplyAll.Size = new System.Drawing.Size(97, 25);
            this.checkBoxApplyAll.TabIndex = 2;
            this.checkBoxApplyAll.Text = "Apply to all";
            this.checkBoxApplyAll.UseVisualStyleBackColor = true;
            this.checkBoxApplyAll.CheckedChanged += new System.EventHandler(this.checkBoxApplyAll_CheckedChanged);
            // 
            // axAcroPDFView
            // 
            this.axAcroPDFView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axAcroPDFView.Enabled = true;
            this.axAcroPDFView.Location = new System.Drawing.Point(0, 0);
            this.axAcroPDFView.Name = "axAcroPDFView";
            this.axAcroPDFView.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axAcroPDFView.OcxState")));
            this.axAcroPDFView.Size = new System.Drawing.Size(969, 463);
            this.axAcroPDFView.TabIndex = 0;
            // 
            // PDFPreviewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(969, 531);
            this.Controls.Add(this.splitContainerMain);
            this.Controls.Add(this.statusStripMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PDFPreviewForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PDF Preview";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PDFPreviewForm_FormClosing);
            this.Load += new System.EventHandler(this.PDFPreviewForm_Load);
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanelUpButtons.ResumeLayout(false);
            this.flowLayoutPanelUpButtons.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axAcroPDFView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.StatusStrip statusStripMain;
        private System.Windows.Forms.SplitContainer splitContainerMain;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelUpButtons;
        private System.Windows.Forms.Button buttonSing;
        private System.Windows.Forms.Label labelCountDocs;
        private AxAcroPDFLib.AxAcroPDF axAcroPDFView;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label labelDocumentName;
        private System.Windows.Forms.CheckBox checkBoxApplyAll;
        private System.Windows.Forms.Button buttonBack;
        private System.Windows.Forms.Button buttonNext;
    }
}
