/*
 * A fixed-size progress dialog with no window controls, so its Cancel button is the user's only
 * way to act. The owner sets the message and the progress value.
 */
using com.quasato;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BackgroundWorkerDemo
{
    /// <summary>
    /// Progress window shown while the sign manager works. Cancel raises Canceled; the owner
    /// closes the window.
    /// </summary>
    public class AlertForm : Form
    {
        public event EventHandler<EventArgs> Canceled;

        private Label labelMessage;
        private ProgressBar progressBar;
        private Button buttonCancel;

        public AlertForm()
        {
            InitializeComponent();
            if (Program.dictionary != null)
            {
                this.Text = Program.dictionary.getTranslation("form.alert.title");
                labelMessage.Text = Program.dictionary.getTranslation("form.alert.message");
                buttonCancel.Text = Program.dictionary.getTranslation("button.cancel");
            }
        }

        public string Message
        {
            set { labelMessage.Text = value; }
        }

        public int ProgressValue
        {
            // Clamped to the bar's 0 to 100 range, since ProgressBar throws outside it: 150 shows
            // as 100 and -5 as 0.
            set { progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value)); }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Copied to a local first, so a handler removed between the null check and the call
            // cannot leave a null delegate.
            EventHandler<EventArgs> canceled = Canceled;
            if (canceled != null)
            {
                canceled(this, e);
            }
        }

        private void InitializeComponent()
        {
            this.labelMessage = new Label();
            this.progressBar = new ProgressBar();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Text = "";

            this.progressBar.Location = new Point(12, 36);
            this.progressBar.Maximum = 100;
            this.progressBar.Minimum = 0;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(310, 23);

            this.buttonCancel.Location = new Point(247, 70);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(334, 105);
            this.ControlBox = false;
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AlertForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Alert";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
