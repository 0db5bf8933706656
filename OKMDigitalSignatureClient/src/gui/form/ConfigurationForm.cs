/*
 * Edits the server and language settings in a dialog that may be shown many times. Each time it
 * becomes visible it refills the boxes from the current ConfigBean, so edits that were not
 * accepted are dropped. Accept and Cancel both report through the handler, and closedByButton
 * makes closing by the window's X report exactly one cancel. reload swaps the handler, dictionary,
 * service and bean without building a new form.
 */
using com.quasato.sdk4csharp.impl;
using com.quasato.util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace com.quasato.gui.form
{
    /// <summary>
    /// Server configuration: host (repository folder or URL), user, password and language. Accept
    /// hands a new ConfigBean to the handler, which saves it.
    /// </summary>
    public class ConfigurationForm : Form
    {
        private ConfigurationHandler handler;
        private DictionaryHelper dictionary;
        private OKMWebservices webservice;
        private ConfigBean configBean;
        private List<ComboboxItem> languages;
        private int appRequets;
        // Set when a button ended the dialog, so closing by the window's X counts as a cancel.
        private bool closedByButton = false;

        private Label labelHost;
        private Label labelUser;
        private Label labelPassword;
        private Label labelLanguage;
        private TextBox textHost;
        private TextBox textUser;
        private TextBox textPassword;
        private ComboBox comboLanguage;
        private Button buttonAccept;
        private Button buttonCancel;

        public ConfigurationForm(ConfigurationHandler handler, DictionaryHelper dictionary, OKMWebservices webservice, ConfigBean configBean, List<ComboboxItem> languages, int appRequets)
        {
            InitializeComponent();
            this.appRequets = appRequets;
            reload(handler, dictionary, webservice, configBean, languages);
        }

        public void reload(ConfigurationHandler handler, DictionaryHelper dictionary, OKMWebservices webservice, ConfigBean configBean, List<ComboboxItem> languages)
        {
            this.handler = handler;
            this.dictionary = dictionary;
            this.webservice = webservice;
            // A null bean or language list is replaced by an empty one, so showValues runs without
            // further checks.
            this.configBean = configBean ?? new ConfigBean();
            this.languages = languages ?? new List<ComboboxItem>();
            showValues();
            langRefresh();
        }

        public void langRefresh()
        {
            this.Text = dictionary.getTranslation("form.configuration.title");
            labelHost.Text = dictionary.getTranslation("form.configuration.host");
            labelUser.Text = dictionary.getTranslation("form.configuration.user");
            labelPassword.Text = dictionary.getTranslation("form.configuration.password");
            labelLanguage.Text = dictionary.getTranslation("form.configuration.language");
            buttonAccept.Text = dictionary.getTranslation("button.accept");
            buttonCancel.Text = dictionary.getTranslation("button.cancel");
        }

        /// <summary>
        /// Puts the current bean's values into the boxes.
        /// </summary>
        private void showValues()
        {
            textHost.Text = configBean.Host;
            textUser.Text = configBean.User;
            textPassword.Text = configBean.Password;
            comboLanguage.Items.Clear();
            foreach (ComboboxItem item in languages)
            {
                comboLanguage.Items.Add(item);
            }
            // Cleared first, so a code not in the list leaves no earlier choice selected; if
            // several items share the code, the last one wins.
            comboLanguage.SelectedIndex = -1;
            for (int i = 0; i < languages.Count; i++)
            {
                if (Convert.ToString(languages[i].Value) == configBean.OKMDigitalSignatureLanguage)
                {
                    comboLanguage.SelectedIndex = i;
                }
            }
            // Example: a saved code "fr" against the English and Spanish items matches nothing, so
            // English, the first item, is shown and would be saved on Accept.
            if (comboLanguage.SelectedIndex < 0 && comboLanguage.Items.Count > 0)
            {
                comboLanguage.SelectedIndex = 0;
            }
        }

        private void ConfigurationForm_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                // Reset on each showing, because the flag left by the previous close would
                // otherwise swallow a later close by X.
                closedByButton = false;
                showValues();
            }
        }

        private void buttonAccept_Click(object sender, EventArgs e)
        {
            ComboboxItem language = comboLanguage.SelectedItem as ComboboxItem;
            // With nothing selected, as with an empty language list, the previous code is kept.
            string code = language != null ? Convert.ToString(language.Value) : configBean.OKMDigitalSignatureLanguage;
            ConfigBean bean = new ConfigBean();
            // Host and user are trimmed, but the password is kept exactly as typed.
            bean.Host = textHost.Text.Trim();
            bean.User = textUser.Text.Trim();
            bean.Password = textPassword.Text;
            // The version is not shown in the form and is carried over from the bean being edited.
            bean.Version = configBean.Version;
            bean.Language = code;
            bean.OKMDigitalSignatureLanguage = code;
            Logger.Instance.debug("ConfigurationForm (buttonAccept_Click): host= " + bean.Host + " language= " + code);
            // Set before the form closes or hides, so FormClosing sees it and does not report a
            // cancel as well.
            closedByButton = true;
            DialogResult = DialogResult.OK;
            if (!Modal) Hide();
            // The handler is called last, once the dialog has been put away.
            handler.configurationButtonAccepted(bean);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            closedByButton = true;
            DialogResult = DialogResult.Cancel;
            if (!Modal) Hide();
            handler.configurationButtonCancelled();
        }

        private void ConfigurationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A hidden form closed with the application is not a cancel.
            if (!closedByButton && Visible)
            {
                // Set so that a further closing event cannot report the cancel again.
                closedByButton = true;
                DialogResult = DialogResult.Cancel;
                handler.configurationButtonCancelled();
            }
        }

        private void InitializeComponent()
        {
            this.labelHost = new Label();
            this.labelUser = new Label();
            this.labelPassword = new Label();
            this.labelLanguage = new Label();
            this.textHost = new TextBox();
            this.textUser = new TextBox();
            this.textPassword = new TextBox();
            this.comboLanguage = new ComboBox();
            this.buttonAccept = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.labelHost.AutoSize = true;
            this.labelHost.Location = new Point(12, 15);
            this.labelHost.Name = "labelHost";
            this.labelHost.Text = "host";

            this.textHost.Location = new Point(180, 12);
            this.textHost.Name = "textHost";
            this.textHost.Size = new Size(280, 20);
            this.textHost.TabIndex = 0;

            this.labelUser.AutoSize = true;
            this.labelUser.Location = new Point(12, 41);
            this.labelUser.Name = "labelUser";
            this.labelUser.Text = "user";

            this.textUser.Location = new Point(180, 38);
            this.textUser.Name = "textUser";
            this.textUser.Size = new Size(280, 20);
            this.textUser.TabIndex = 1;

            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new Point(12, 67);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Text = "password";

            this.textPassword.Location = new Point(180, 64);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new Size(280, 20);
            this.textPassword.TabIndex = 2;

            this.labelLanguage.AutoSize = true;
            this.labelLanguage.Location = new Point(12, 93);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.Text = "language";

            this.comboLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboLanguage.Location = new Point(180, 90);
            this.comboLanguage.Name = "comboLanguage";
            this.comboLanguage.Size = new Size(150, 21);
            this.comboLanguage.TabIndex = 3;

            this.buttonAccept.Location = new Point(304, 125);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new Size(75, 23);
            this.buttonAccept.TabIndex = 4;
            this.buttonAccept.Text = "accept";
            this.buttonAccept.UseVisualStyleBackColor = true;
            this.buttonAccept.Click += new EventHandler(this.buttonAccept_Click);

            this.buttonCancel.Location = new Point(385, 125);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);

            this.AcceptButton = this.buttonAccept;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(472, 160);
            this.Controls.Add(this.labelHost);
            this.Controls.Add(this.textHost);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.textUser);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.labelLanguage);
            this.Controls.Add(this.comboLanguage);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Configuration";
            this.VisibleChanged += new EventHandler(this.ConfigurationForm_VisibleChanged);
            this.FormClosing += new FormClosingEventHandler(this.ConfigurationForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
