/*
 * Drives the client's main window end to end through ClientRun: the menu texts in the configured
 * language, server settings entered in the configuration dialog, an unreachable repository,
 * signature layout settings with their validation, and the help, log and exit items. Each test
 * starts its own client and ends it when the using block closes. Input for a dialog is queued with
 * When before the menu item that opens it is clicked, because Menu returns without waiting.
 * Results are read back from private fields, the saved config file, Settings.Default and the
 * client's log.
 */
using com.quasato;
using com.quasato.util;
using OKMDigitalSignatureClient.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class ClientTests
    {
        private static T Field<T>(object target, string name)
        {
            return ClientRun.Field<T>(target, name);
        }

        /// <summary>
        /// Reads a tool strip item by field name; it touches controls, so callers run it inside
        /// OnUi.
        /// </summary>
        private static string MainText(string control)
        {
            return Field<ToolStripItem>(Program.mainForm, control).Text;
        }

        [Fact]
        public void MainWindowOpensInTheConfiguredLanguage()
        {
            using (var run = new ClientRun("es"))
            {
                // All texts are read in one Invoke, so they reflect a single state of the window.
                var texts = run.OnUi(() => new[] {
                    MainText("mFileMenuItem"), MainText("mConfigurationMenuItem"), MainText("mHelpMenuItem"), MainText("statusLabel"),
                    Field<DataGridView>(Program.mainForm, "dataGridView").Columns[0].HeaderText });
                // The status label counts queued files, which is 0 at start; the first grid
                // column's header has the same translation as the File menu.
                Assert.Equal(new[] { "Archivo", "Configuración del servidor", "Ayuda", "Archivos en cola: 0", "Archivo" }, texts);
            }
        }

        [Fact]
        public void ServerConfigurationIsShownSavedAndTakenUp()
        {
            using (var run = new ClientRun("en"))
            {
                // A fresh empty folder serves as the new repository, so the connection check at
                // the end only passes if the client took up the new host.
                string newRepo = TestSupport.NewFolder();
                string shownHost = null, shownUser = null;
                // The current values are read before they are overwritten, which shows the dialog
                // loads the saved configuration.
                run.When("ConfigurationForm", f => {
                    shownHost = Field<TextBox>(f, "textHost").Text;
                    shownUser = Field<TextBox>(f, "textUser").Text;
                    Field<TextBox>(f, "textHost").Text = newRepo;
                    Field<TextBox>(f, "textUser").Text = "ana";
                    Field<TextBox>(f, "textPassword").Text = "other";
                    // Index 1 is the language that the assertions below expect to be saved as
                    // "es".
                    Field<ComboBox>(f, "comboLanguage").SelectedIndex = 1;
                    Field<Button>(f, "buttonAccept").PerformClick();
                });
                run.Menu("mConfigurationMenuItem");
                // Menu does not wait, so the test waits until the File menu reads Spanish, which
                // shows the new language reached the main window.
                ClientRun.Wait(() => run.OnUi(() => MainText("mFileMenuItem")) == "Archivo");
                // The signature configuration form kept by the main window is relabelled too; its
                // first page option is checked here.
                Assert.Equal("Primera página", run.OnUi(() => Field<ComboBox>(Field<Form>(Program.mainForm, "signConfigurationForm"), "comboBoxPages").Items[0]));

                Assert.Equal(run.Repo, shownHost);
                Assert.Equal("user", shownUser);
                // A new ConfigXML reads the file from disk, so the values checked are the ones
                // actually saved.
                ConfigXML saved = new ConfigXML(run.QuasaTo, Program.OKM_VERSION);
                Assert.Equal(new[] { newRepo, "ana", "other", "es" }, new[] { saved.getHost(), saved.getUser(), saved.getPassword(), saved.getLanguage() });
                // The client's web service object must now connect to the new folder.
                Assert.True(Util.testConfiguration(Program.okmWebservice));
            }
        }

        [Fact]
        public void UnreachableServerReportsTheConnectionError()
        {
            using (var run = new ClientRun("en"))
            {
                // With its folder gone, the repository cannot be reached.
                Directory.Delete(run.Repo);
                // The failure is confirmed before the menu is used, so the message below comes
                // from that state.
                Assert.False(Util.testConfiguration(Program.okmWebservice));
                run.Menu("mSearchMenuItem");
                ClientRun.Wait(() => run.SawMessage("Cannot connect to the server"));
                // The explorer closes again, before the client is ended.
                ClientRun.Wait(() => run.OnUi(() => Application.OpenForms.Count == 1));
            }
        }

        /// <summary>
        /// exprX and width are parameters so the same fill can give valid or invalid values; page
        /// index 1 is the option shown later as "Last page".
        /// </summary>
        private static void FillSignatureForm(Form f, string exprX, string width, string watermark)
        {
            Field<CheckBox>(f, "checkBoxShowPreview").Checked = true;
            Field<CheckBox>(f, "checkBoxShowSign").Checked = true;
            Field<ComboBox>(f, "comboBoxPages").SelectedIndex = 1;
            Field<TextBox>(f, "textBoxExprX").Text = exprX;
            Field<TextBox>(f, "textBoxExprY").Text = "50";
            Field<TextBox>(f, "textBoxWidthSign").Text = width;
            Field<TextBox>(f, "textBoxHeightSign").Text = "60";
            Field<CheckBox>(f, "checkBoxAddWatermark").Checked = true;
            Field<TextBox>(f, "textBoxWatermarkPath").Text = watermark;
            Field<NumericUpDown>(f, "numericUpDownOpacity").Value = 0.3m;
            Field<NumericUpDown>(f, "numericUpDownScale").Value = 0.8m;
        }

        [Fact]
        public void SignatureConfigurationIsSavedAndShownAgain()
        {
            using (var run = new ClientRun("en"))
            {
                string image = Path.Combine(run.Home, "stamp.png");
                // A small image file, so that the watermark path points to a file that exists.
                new Bitmap(40, 20).Save(image);
                run.When("SignConfigurationForm", f => {
                    FillSignatureForm(f, "100", "150", image);
                    Field<Button>(f, "buttonSave").PerformClick();
                });
                run.Menu("mSignConfigurationMenuItem");
                // The client saves on its UI thread, so the test keeps reloading the stored
                // settings until the watermark path appears.
                ClientRun.Wait(() => { Settings.Default.Reload(); return Settings.Default.watermark_image == image; });
                Assert.True(Settings.Default.show_preview);
                Assert.Equal(1, Settings.Default.sign_page);
                Assert.Equal(new[] { "50", "150", "60", image }, new[] { Settings.Default.sign_expr_y, Settings.Default.sign_width, Settings.Default.sign_height, Settings.Default.watermark_image });
                // The single values are compared to three decimals.
                Assert.Equal(0.3f, Settings.Default.watermark_opacity, 3);
                Assert.Equal(0.8f, Settings.Default.watermark_scale, 3);

                // Hidden for long enough to be seen hidden, so that its next showing is acted on.
                ClientRun.Wait(() => !run.OnUi(() => Field<Form>(Program.mainForm, "signConfigurationForm").Visible));
                // The watcher polls every 100 ms; this pause lets it see the form hidden and
                // forget it, or the next showing would be ignored.
                System.Threading.Thread.Sleep(500);
                string[] shown = null;
                run.When("SignConfigurationForm", f => {
                    shown = new[] { Field<TextBox>(f, "textBoxExprX").Text, Field<TextBox>(f, "textBoxWidthSign").Text, Field<ComboBox>(f, "comboBoxPages").Text, Field<NumericUpDown>(f, "numericUpDownOpacity").Value.ToString(System.Globalization.CultureInfo.InvariantCulture) };
                    Field<Button>(f, "buttonClose").PerformClick();
                });
                run.Menu("mSignConfigurationMenuItem");
                ClientRun.Wait(() => shown != null);
                // The X and width values, the page and the opacity come back as saved, shown with
                // the invariant decimal point.
                Assert.Equal(new[] { "100", "150", "Last page", "0.3" }, shown);
            }
        }

        [Fact]
        public void InvalidSignatureConfigurationIsMarkedAndNotSaved()
        {
            using (var run = new ClientRun("en"))
            {
                // Reload first, so the width kept is the stored one and not an in-memory value.
                Settings.Default.Reload();
                string widthBefore = Settings.Default.sign_width;
                // The saved watermark image has been moved away since: the form still opens.
                Settings.Default.watermark_image = Path.Combine(run.Home, "missing.png");
                Settings.Default.Save();
                string[] errors = null;
                run.When("SignConfigurationForm", f => {
                    // A blank X expression, a width that is not a number and a watermark file that
                    // does not exist give one error each.
                    FillSignatureForm(f, " ", "wide", Path.Combine(run.Home, "missing.png"));
                    Field<Button>(f, "buttonSave").PerformClick();
                    ErrorProvider provider = Field<ErrorProvider>(f, "errorProvider");
                    // Visible is read after Save: the form stays open while errors are shown.
                    errors = new[] { provider.GetError(Field<TextBox>(f, "textBoxExprX")), provider.GetError(Field<TextBox>(f, "textBoxWidthSign")), provider.GetError(Field<TextBox>(f, "textBoxWatermarkPath")), f.Visible.ToString() };
                    Field<Button>(f, "buttonClose").PerformClick();
                });
                run.Menu("mSignConfigurationMenuItem");
                ClientRun.Wait(() => errors != null);
                Assert.Equal(new[] { "This field is required", "Enter a whole number", "The file does not exist or cannot be read", "True" }, errors);
                Settings.Default.Reload();
                // The stored width is unchanged, so nothing was saved.
                Assert.Equal(widthBefore, Settings.Default.sign_width);
            }
        }

        [Fact]
        public void HelpMenuAndExit()
        {
            using (var run = new ClientRun("en"))
            {
                bool about = false;
                // Closing the About window at once lets the next menu item run.
                run.When("AboutForm", f => { about = true; f.Close(); });
                run.Menu("mAboutMenuItem");
                ClientRun.Wait(() => about);

                // This machine has no program that opens addresses or files for Process.Start,
                // so the hand-over is seen in the log and the failure in its message.
                string log = Path.Combine(run.QuasaTo, "DigitalSignature.log");
                // Closes the dialog shown for an exception on the UI thread, so the client keeps
                // running for the next steps.
                run.When("ThreadExceptionDialog", f => f.Close());
                run.Menu("mOnlineDocMenuItem");
                Assert.Contains("User action: press help button", TestSupport.WaitFor(log, "press help button"));
                run.Menu("mLogFileMenuItem");
                // The log path passed to the system is the QuasaTo folder's DigitalSignature.log.
                Assert.Contains("MainForm (openLogFile): " + run.QuasaTo + "\\DigitalSignature.log", TestSupport.WaitFor(log, "openLogFile"));
                // The failure to open it is also shown in a message box with the same prefix.
                ClientRun.Wait(() => run.SawMessage("MainForm (openLogFile):"));

                // Exit logs the logout and hides the main window; Dispose then ends the
                // application.
                run.Menu("mExitMenuItem");
                Assert.Contains("Program (logout)", TestSupport.WaitFor(log, "Program (logout)"));
                ClientRun.Wait(() => !Program.mainForm.Visible);
            }
        }
    }
}
