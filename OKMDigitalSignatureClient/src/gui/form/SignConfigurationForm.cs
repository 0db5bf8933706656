/*
 * Edits the signature settings kept in Properties.Settings.Default: preview and signature flags,
 * page mode, X/Y expressions, size, watermark image, opacity and scale. On load, and again through
 * reload, the combo items are rebuilt first and then readConfig copies the stored values into the
 * controls. Save runs the field checks, writes the values back and hides the form with an OK
 * result. The test button signs a temporary sample PDF with a certificate picked in the child
 * certificate form, going through the child preview form in dynamic page mode, and opens the
 * signed copy. The child forms are created once, reused and refreshed together with this form.
 */
using com.quasato.pdf;
using com.quasato.signature;
using com.quasato.util;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Properties = OKMDigitalSignatureClient.Properties;

namespace com.quasato.gui.form {

	/// <summary>
	/// Digital Sign Configuration form
	/// </summary>
	public class SignConfigurationForm : System.Windows.Forms.Form {
		// Digital Certificate Select Form
		private CertificateSelectForm certificaseSelectForm = null;

		// Digital Preview Select Form
		private SignaturePreviewForm signaturePreviewForm = null;

		// Necessary for manage the language
		private DictionaryHelper dictionary = null;

		#region Controls

		private System.Windows.Forms.CheckBox checkBoxShowPreview;
		private System.Windows.Forms.CheckBox checkBoxShowSign;
		private System.Windows.Forms.Label labelPage;
		private System.Windows.Forms.Label labelPosX;
		private System.Windows.Forms.GroupBox groupBoxShowSignature;
		private System.Windows.Forms.TextBox textBoxHeightSign;
		private System.Windows.Forms.TextBox textBoxWidthSign;
		private System.Windows.Forms.TextBox textBoxExprY;
		private System.Windows.Forms.TextBox textBoxExprX;
		private System.Windows.Forms.Label labelHeightSign;
		private System.Windows.Forms.Label labelPosY;
		private System.Windows.Forms.Label labelWidthSign;
		private System.Windows.Forms.OpenFileDialog openFileDialogSelectWatermark;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.Button buttonSave;
		/// <summary>
		/// Items are, in order, first page, last page and dynamic. The selected index is what gets
		/// saved as sign_page and what the test branch compares with 2.
		/// </summary>
		private System.Windows.Forms.ComboBox comboBoxPages;
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// Marks a problem next to each control. Save and test clear it before the full check,
		/// while the Validating handlers set or clear single fields as focus leaves them.
		/// </summary>
		private System.Windows.Forms.ErrorProvider errorProvider;
		private Button buttonHelp;

		private System.Windows.Forms.GroupBox groupBoxWatermark;
		/// <summary>
		/// Its BackgroundImage belongs to this form. Each time it is replaced, the previous image
		/// is disposed.
		/// </summary>
		private PictureBox pictureBoxWatermark;
		private Label labelOpacity;
		/// <summary>
		/// Both spinners have one decimal place, an increment of 0.1 and a maximum of 1. The
		/// minimum stays at the control's default of 0.
		/// </summary>
		private NumericUpDown numericUpDownOpacity;
		private TextBox textBoxWatermarkPath;
		private Button buttonWaterMarkExplorer;
		private CheckBox checkBoxAddWatermark;
		private Label labelScale;
		private NumericUpDown numericUpDownScale;
		private Button buttonGeneratePDF;

		/// <summary>
		/// Holds toolTip1 and errorProvider, which are disposed through it in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components=null;

		#endregion

		#region Constructor

		/// <summary>
		/// SignConfigurationForm constructor
		/// </summary>
		public SignConfigurationForm(DictionaryHelper dictionary) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Kept for the combo item texts and the message boxes. The captions in langRefresh
			// come from Program.dictionary instead.
			this.dictionary = dictionary;

			// Built once here, so a certificate or preview state left from one test run is still
			// held by these instances on the next run.
			certificaseSelectForm = new CertificateSelectForm();
			signaturePreviewForm = new SignaturePreviewForm(dictionary);
			// The certificate form is used here only to sign the sample document.
			certificaseSelectForm.testSignMode = true;
		}
		#endregion

		public void langRefresh() {
			// Each caption is looked up by key on every call, so switching the language and
			// calling this again retranslates the whole form.
			this.Text = Program.dictionary.getTranslation("form.signature.configuration.title");
			checkBoxShowPreview.Text = Program.dictionary.getTranslation("form.signature.configuration.show.preview");
			checkBoxShowSign.Text = Program.dictionary.getTranslation("form.signature.configuration.show.signature");
			labelPage.Text = Program.dictionary.getTranslation("form.signature.configuration.page");

			// Runs between caption updates and empties the combo, so its selection is lost until
			// readConfig runs.
			loadComboBoxPageOptions();

			labelPosX.Text = Program.dictionary.getTranslation("form.signature.configuration.expr.x");
			labelPosY.Text = Program.dictionary.getTranslation("form.signature.configuration.expr.y");
			labelWidthSign.Text = Program.dictionary.getTranslation("form.signature.configuration.width");
			labelHeightSign.Text = Program.dictionary.getTranslation("form.signature.configuration.height");
			checkBoxAddWatermark.Text = Program.dictionary.getTranslation("form.signature.configuration.watermark.add");
			groupBoxWatermark.Text = Program.dictionary.getTranslation("form.signature.configuration.watermark.select");
			labelOpacity.Text = Program.dictionary.getTranslation("form.signature.configuration.watermark.opacity");
			labelScale.Text = Program.dictionary.getTranslation("form.signature.configuration.watermark.scale");
			buttonWaterMarkExplorer.Text = Program.dictionary.getTranslation("form.signature.configuration.button.explorer");
			buttonClose.Text = Program.dictionary.getTranslation("button.close");
			buttonSave.Text = Program.dictionary.getTranslation("button.save");
			buttonGeneratePDF.Text = Program.dictionary.getTranslation("form.signature.configuration.button.generate.pdf");

			// The child forms hold their own texts, so they are refreshed with this form.
			certificaseSelectForm.langRefresh();
			signaturePreviewForm.langRefresh();
		}

		/// <summary>
		/// Reload configuration language
		/// </summary>
		public void reload(DictionaryHelper dictionary) {
			// Replaced before langRefresh, so the rebuilt combo items use the new language rather
			// than the old one.
			this.dictionary = dictionary;
			// langRefresh refills the page combo before readConfig sets its SelectedIndex.
			// Reversing the two calls would lose the selection.
			langRefresh();
			readConfig();
			// The preview form gets the same dictionary, so its texts match the language of this
			// form.
			signaturePreviewForm.reload(dictionary);
		}

		private void buttonWaterMarkExplorer_Click(object sender, System.EventArgs e) {
			try {
				if (openFileDialogSelectWatermark.ShowDialog() == DialogResult.OK) {
					textBoxWatermarkPath.Text = openFileDialogSelectWatermark.FileName;
					// The tooltip is set before the image load, so the tooltip keeps the chosen
					// path even if loading fails and the catch then clears the box.
					toolTip1.SetToolTip(textBoxWatermarkPath, textBoxWatermarkPath.Text);
					// Image.FromFile throws for a file that is not a readable image. The catch
					// then clears the path.
					loadSignImage();
				}
			} catch (Exception) {
				// Any exception from the dialog or the image load ends up here, not just a bad
				// image.
				MessageBox.Show(dictionary.getTranslation("form.message.validate.invalid.file"));
				textBoxWatermarkPath.Clear();
			}
		}

		/// <summary>
		/// load sign image
		/// </summary>
		private void loadSignImage() {
			// An empty path clears the thumbnail instead of trying to load a file.
			Image previous = pictureBoxWatermark.BackgroundImage;
			// Only an exactly empty string counts as no image, so a path of blanks still reaches
			// Image.FromFile and fails there.
			if (textBoxWatermarkPath.Text != string.Empty) {
				// Image.FromFile keeps the file open while the image lives, which is why the
				// replaced image is disposed below.
				pictureBoxWatermark.BackgroundImage = Image.FromFile(textBoxWatermarkPath.Text);
			} else {
				pictureBoxWatermark.BackgroundImage = null;
			}
			// Disposed only after the control holds the new image, so the control never paints a
			// disposed one.
			if (previous != null) previous.Dispose();
		}

		private void SignConfiguration_Load(object sender, System.EventArgs e) {
			// Same order as reload: the combo items must exist before readConfig selects one.
			langRefresh();
			readConfig();
			// CheckedChanged fires only when a value actually changes. When the stored flag equals
			// the designer default, no event runs, so the group states are set here explicitly.
			checkedBoxShowSign();
			checkedBoxShowWaterMark();
			// The tooltip shows the full path, which may not fit in the text box.
			toolTip1.SetToolTip(textBoxWatermarkPath, textBoxWatermarkPath.Text);
			// Clears marks that Validating may have set while the controls were filled.
			clearErrorProvider();
		}

		private void loadComboBoxPageOptions() {
			// Clearing first keeps repeated langRefresh calls from adding duplicates. It also
			// resets SelectedIndex to -1, so readConfig must run afterwards to restore the saved
			// page choice.
			comboBoxPages.Items.Clear();
			// These three Add calls define the index meanings used by save, readConfig,
			// comboBoxPages_SelectedIndexChanged and the test button.
			comboBoxPages.Items.Add(dictionary.getTranslation("form.signature.configuration.page.first"));
			comboBoxPages.Items.Add(dictionary.getTranslation("form.signature.configuration.page.last"));
			comboBoxPages.Items.Add(dictionary.getTranslation("form.signature.configuration.page.dynamic"));
		}

		/// <summary>
		/// Close form
		/// </summary>
		private void buttonClose_Click(object sender, System.EventArgs e) {
			// Ended by its result, so the main window is given back under Mono as well.
			DialogResult = DialogResult.Cancel;
			// The form is hidden, not closed, so this instance and its child forms keep their
			// state and can be shown again.
			this.Hide();
		}

		/// <summary>
		/// Check fields and save configuration
		/// </summary>
		private void buttonSave_Click(object sender, System.EventArgs e) {
			// Old error marks are removed so only the current problems are shown.
			clearErrorProvider();
			// When the check fails, nothing is saved and the form stays open showing the marks.
			if (validateFlieds()) {
				save();
				// The caller of ShowDialog can tell a save from a close by this value.
				DialogResult = DialogResult.OK;
				this.Hide();
			}
		}

		/// <summary>
		/// Save configuration form
		/// </summary>
		private void save() {
			Properties.Settings.Default.show_preview = checkBoxShowPreview.Checked;
			Properties.Settings.Default.show_signature = checkBoxShowSign.Checked;
			// With no item selected this stores -1, which readConfig can set back without error.
			Properties.Settings.Default.sign_page = comboBoxPages.SelectedIndex;
			// The X/Y expressions are stored as typed. Only the width and height are checked to be
			// whole numbers before saving.
			Properties.Settings.Default.sign_expr_x = textBoxExprX.Text;
			Properties.Settings.Default.sign_expr_y = textBoxExprY.Text;
			Properties.Settings.Default.sign_width = textBoxWidthSign.Text;
			Properties.Settings.Default.sign_height = textBoxHeightSign.Text;
			Properties.Settings.Default.watermark_enable = checkBoxAddWatermark.Checked;
			Properties.Settings.Default.watermark_image = textBoxWatermarkPath.Text;
			// Opacity and scale run from 0.0 to 1.0 in steps of 0.1, as set on the controls.
			Properties.Settings.Default.watermark_opacity = (float)numericUpDownOpacity.Value;
			Properties.Settings.Default.watermark_scale = (float)numericUpDownScale.Value;
			// Writes the values to the user settings store. Without this call the changes live
			// only in memory for this run.
			Properties.Settings.Default.Save();
			// The settings are reloaded after Save so later reads see the persisted values.
			Properties.Settings.Default.Reload();
		}

		/// <summary>
		/// Read configuration form
		/// </summary>
		private void readConfig() {
			// Reload drops unsaved in-memory setting changes, so the form always shows what is
			// stored.
			Properties.Settings.Default.Reload();
			checkBoxShowPreview.Checked = Properties.Settings.Default.show_preview;
			checkBoxShowSign.Checked = Properties.Settings.Default.show_signature;
			// Setting SelectedIndex raises SelectedIndexChanged, which enables or disables the X/Y
			// expression boxes to match the saved page mode.
			comboBoxPages.SelectedIndex = Properties.Settings.Default.sign_page;
			textBoxExprX.Text = Properties.Settings.Default.sign_expr_x;
			textBoxExprY.Text = Properties.Settings.Default.sign_expr_y;
			textBoxWidthSign.Text = Properties.Settings.Default.sign_width;
			textBoxHeightSign.Text = Properties.Settings.Default.sign_height;
			checkBoxAddWatermark.Checked = Properties.Settings.Default.watermark_enable;
			// Setting the text does not load the thumbnail. The image is loaded below straight
			// from the stored path.
			textBoxWatermarkPath.Text = Properties.Settings.Default.watermark_image;
			// NumericUpDown rejects values outside Minimum..Maximum (0 to 1 here) with
			// ArgumentOutOfRangeException. The stored opacity and scale must therefore stay in
			// that range.
			numericUpDownOpacity.Value = (decimal)Properties.Settings.Default.watermark_opacity;
			numericUpDownScale.Value = (decimal)Properties.Settings.Default.watermark_scale;
			Image previous = pictureBoxWatermark.BackgroundImage;
			// A saved image that was moved or deleted since shows no thumbnail.
			if (Properties.Settings.Default.watermark_image != string.Empty && File.Exists(Properties.Settings.Default.watermark_image)) {
				pictureBoxWatermark.BackgroundImage = Image.FromFile(Properties.Settings.Default.watermark_image);
			} else {
				pictureBoxWatermark.BackgroundImage = null;
			}
			// The same dispose-after-replace order as in loadSignImage.
			if (previous != null) previous.Dispose();
		}

		private void checkBoxShowSign_CheckedChanged(object sender, EventArgs e) {
			checkedBoxShowSign();
		}

		private void checkBoxAddWatermark_CheckedChanged(object sender, EventArgs e) {
			checkedBoxShowWaterMark();
		}

		private void checkedBoxShowSign() {
			// Disabling this group also disables everything inside it, including the nested
			// watermark group.
			if (checkBoxShowSign.Checked) {
				// Controls inside the group keep their own values while disabled, and those values
				// are still saved and validated.
				groupBoxShowSignature.Enabled = true;
			} else {
				groupBoxShowSignature.Enabled = false;
			}
		}

		private void checkedBoxShowWaterMark() {
			if (checkBoxAddWatermark.Checked) {
				// The path, opacity and scale stay editable only while the watermark is enabled.
				// Disabled controls cannot take focus, so their Validating handlers do not run
				// then.
				groupBoxWatermark.Enabled = true;
			} else {
				groupBoxWatermark.Enabled = false;
			}
		}

		/// <summary>
		/// Every field is checked, so all errors are marked at once rather than only the first one.
		/// </summary>
		private bool validateFlieds() {
			// Cleared by any failing field and never set back, so one failure makes the whole
			// result false.
			bool ok = true;

			// Trim makes a box with only blanks count as empty. The expressions are only required,
			// not parsed here.
			if (String.IsNullOrEmpty(textBoxExprX.Text.Trim())) {
				ok = false;
				errorProvider.SetError(textBoxExprX, dictionary.getTranslation("form.message.validate.field.required"));
			}

			if (String.IsNullOrEmpty(textBoxExprY.Text.Trim())) {
				ok = false;
				errorProvider.SetError(textBoxExprY, dictionary.getTranslation("form.message.validate.field.required"));
			}

			if (String.IsNullOrEmpty(textBoxWidthSign.Text.Trim())) {
				ok = false;
				errorProvider.SetError(textBoxWidthSign, dictionary.getTranslation("form.message.validate.field.required"));
			} else {
				int intWidth;
				// Width and height are kept as text but must parse as a whole number.
				if (!int.TryParse(textBoxWidthSign.Text, out intWidth)) {
					ok = false;
					errorProvider.SetError(textBoxWidthSign, dictionary.getTranslation("form.message.validate.integer.value"));
				} else {
					// Removes any mark a Validating handler set earlier on this box.
					errorProvider.SetError(textBoxWidthSign, "");
				}
			}

			if (String.IsNullOrEmpty(textBoxHeightSign.Text.Trim())) {
				ok = false;
				errorProvider.SetError(textBoxHeightSign, dictionary.getTranslation("form.message.validate.field.required"));
			} else {
				int intHeight;
				if (!int.TryParse(textBoxHeightSign.Text, out intHeight)) {
					ok = false;
					errorProvider.SetError(textBoxHeightSign, dictionary.getTranslation("form.message.validate.integer.value"));
				} else {
					errorProvider.SetError(textBoxHeightSign, "");
				}
			}

			// The watermark path is required, and must exist on disk, only when the watermark is
			// enabled.
			if (checkBoxAddWatermark.Checked) {
				// Skipped entirely when the watermark is off, so an empty or stale path is then
				// accepted and saved.
				if (string.IsNullOrEmpty(textBoxWatermarkPath.Text.Trim())) {
					ok = false;
					errorProvider.SetError(textBoxWatermarkPath, dictionary.getTranslation("form.message.validate.field.required"));
				} else {
					if (!File.Exists(textBoxWatermarkPath.Text)) {
						ok = false;
						errorProvider.SetError(textBoxWatermarkPath, dictionary.getTranslation("form.message.validate.invalid.file"));
					} else {
						errorProvider.SetError(textBoxWatermarkPath, "");
					}
				}
			}

			// The caller saves or signs only when this is true.
			return ok;
		}

		/// <summary>
		/// clear error provider inputs
		/// </summary>
		private void clearErrorProvider(){
			errorProvider.Clear();
		}

		/// <summary>
		/// e.Cancel is never set, so focus can always leave the box. The marks are only shown, not
		/// enforced.
		/// </summary>
		private void textBoxExprX_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			if (!String.IsNullOrEmpty(textBoxExprX.Text.Trim())) {
				errorProvider.SetError(textBoxExprX, "");
			} else {
				errorProvider.SetError(textBoxExprX, dictionary.getTranslation("form.message.validate.field.required"));
			}
		}

		private void textBoxExprY_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			if (!String.IsNullOrEmpty(textBoxExprY.Text.Trim())) {
				errorProvider.SetError(textBoxExprY, "");
			} else {
				errorProvider.SetError(textBoxExprY, dictionary.getTranslation("form.message.validate.field.required"));
			}
		}

		private void textBoxWidthSign_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			int intSize;
			// An empty box fails TryParse, so it gets the integer message here rather than the
			// required message from validateFlieds.
			if (!int.TryParse(textBoxWidthSign.Text, out intSize)) {
				errorProvider.SetError(textBoxWidthSign, dictionary.getTranslation("form.message.validate.integer.value"));
			} else {
				errorProvider.SetError(textBoxWidthSign, "");
			}
		}

		private void textBoxHeightSign_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			int intSize;
			if (!int.TryParse(textBoxHeightSign.Text, out intSize)) {
				errorProvider.SetError(textBoxHeightSign, dictionary.getTranslation("form.message.validate.integer.value"));
			} else {
				errorProvider.SetError(textBoxHeightSign, "");
			}
		}

		private void textBoxWatermarkPath_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			// File.Exists is false for an empty path, so an empty box is marked as an invalid
			// file.
			if (!File.Exists(textBoxWatermarkPath.Text)) {
				errorProvider.SetError(textBoxWatermarkPath, dictionary.getTranslation("form.message.validate.invalid.file"));
			} else {
				errorProvider.SetError(textBoxWatermarkPath, "");
			}
		}

		private void buttonHelp_Click(object sender, EventArgs e) {
			// Logged before the page opens, so the entry is written even if the launch fails.
			Logger.Instance.info("DigitalSignature(buttonHelp_Click) User action: press help button");
			// Process.Start passes the address to the shell, which opens it in the default
			// browser.
			Process.Start("https://help.example/digital-signature-tool/");
		}

		private void buttonGeneratePDF_Click(object sender, EventArgs e) {
			// Testing needs the Adobe Reader check to pass; otherwise only a message is shown.
			if (Program.adobeReaderItsInstalled()) {
				// Cleared only when the dynamic preview is cancelled. The static branch always
				// opens its result.
				bool showPreview = true;
				clearErrorProvider();
				// The sample PDF is created only after every field passes, so a failed check
				// leaves no temporary file.
				if (validateFlieds()) {
					// GetTempFileName creates an empty file, which generateTestPDF then fills with
					// the sample document.
					String fileTest = Path.GetTempFileName();
					// GENERATE PDF TEST FILE
					PDFHelper.generateTestPDF(fileTest);
					// The dialog blocks until a certificate is chosen. A null certificate or an
					// empty name means nothing is signed and no file is written.
					certificaseSelectForm.ShowDialog();
					// The certificate form's selection decides everything below. Without a named
					// certificate, the sample is simply deleted.
					if (certificaseSelectForm.certificate != null && certificaseSelectForm.certificate.certificateName != string.Empty) {
						
						// The signed bytes replace this stream in whichever branch signs.
						MemoryStream datosFirmados = new MemoryStream();

						// Index 2 is the third entry that loadComboBoxPageOptions adds
						// ("dynamic"). Index 0 is first page and 1 is last page. The same index is
						// saved as sign_page, so the order of those Add calls must not change.
						if (comboBoxPages.SelectedIndex == 2) { // 2 IS SELECTED A DYNAMIC PAGE
							// The watermark path is passed to the preview only when the watermark
							// is enabled, otherwise an empty string.
							signaturePreviewForm.show(fileTest, textBoxWidthSign.Text, textBoxHeightSign.Text, checkBoxAddWatermark.Checked ? textBoxWatermarkPath.Text : string.Empty);
							// Filled from the preview's public fields after its dialog has closed.
							float x, y;
							int page;
							string changeImg;

							x = signaturePreviewForm.coordinateX;
							y = signaturePreviewForm.coordinateY;
							page = signaturePreviewForm.selectedPage;
							// The preview's coordinates, page and image are read before its result
							// is checked. They are only used when the preview returned OK.
							changeImg = signaturePreviewForm.changeImage;

							if (signaturePreviewForm.DialogResult == DialogResult.OK) {
								// A different, non-empty image chosen inside the preview replaces
								// the watermark path, and the thumbnail is reloaded. An empty
								// result keeps the current image.
								if(textBoxWatermarkPath.Text != changeImg && changeImg != string.Empty) {
									textBoxWatermarkPath.Text = changeImg;
									loadSignImage();
								}
								// Only the dynamic branch passes the page and x/y picked in the
								// preview. The other branch relies on the X/Y expressions alone.
								datosFirmados = SignPDF.signHashed(fileTest, LogicalCertificateStore.getCertificateByNameAndSerialNumber(certificaseSelectForm.certificate), "QuasaTo Digital Signature Client", System.Globalization.CultureInfo.CurrentCulture.DisplayName, checkBoxShowSign.Checked, false, string.Empty, comboBoxPages.SelectedIndex, textBoxExprX.Text, textBoxExprY.Text, textBoxWidthSign.Text, textBoxHeightSign.Text, checkBoxAddWatermark.Checked, textBoxWatermarkPath.Text, (float)numericUpDownOpacity.Value, (float)numericUpDownScale.Value, page, x, y);
							} else {
								// A cancelled preview means the result is not opened.
								showPreview = false;
							}
						} else {
							// The static call: the client label, the current culture's display
							// name, the show-signature flag, a fixed false and an empty string,
							// then the page index, the expressions, the size strings and the
							// watermark settings taken straight from the controls.
							datosFirmados = SignPDF.signHashed(fileTest, LogicalCertificateStore.getCertificateByNameAndSerialNumber(certificaseSelectForm.certificate), "QuasaTo Digital Signature Client", System.Globalization.CultureInfo.CurrentCulture.DisplayName, checkBoxShowSign.Checked, false, string.Empty, comboBoxPages.SelectedIndex, textBoxExprX.Text, textBoxExprY.Text, textBoxWidthSign.Text, textBoxHeightSign.Text, checkBoxAddWatermark.Checked, textBoxWatermarkPath.Text, (float)numericUpDownOpacity.Value, (float)numericUpDownScale.Value);// IS NOT DYNAMIC
						}

						// The returned name is only used to get a unique base name, and the file
						// it creates is deleted next.
						String fileResut = Path.GetTempFileName();
						// GetTempFileName returns a ".tmp" path, e.g. "tmp1A2B.tmp" becomes
						// "tmp1A2B.pdf". The ".pdf" extension lets Process.Start open the result
						// in the PDF viewer; the empty ".tmp" file is deleted.
						File.Delete(fileResut);
						fileResut = fileResut.Replace(Path.GetExtension(fileResut), ".pdf");
						// File.Create overwrites any existing file with that .pdf name.
						FileStream outStr = System.IO.File.Create(fileResut);
						// The whole signed buffer is written, from offset 0 to its full length.
						outStr.Write(datosFirmados.ToArray(), 0, datosFirmados.ToArray().Length);
						outStr.Close();
						if (showPreview) {
							// The .pdf path is handed to the shell, which opens it with the
							// program set for that extension.
							System.Diagnostics.Process.Start(fileResut);
						}
					}
					// The sample is signed by now, or not signed at all, and not needed any more.
					File.Delete(fileTest);
				}
			} else {
				// No sample is created and nothing else runs without the reader check passing.
				System.Windows.Forms.MessageBox.Show(dictionary.getTranslation("form.signature.configuration.message.requirement.adobe"));
			}
		}

		private void comboBoxPages_SelectedIndexChanged(object sender, EventArgs e) {
			// In dynamic mode the position comes from the preview, so the X/Y expressions are
			// disabled. They are still validated as required, though.
			if(comboBoxPages.SelectedIndex == 2) {
				// Disabled boxes keep their text, which validation still requires and the static
				// branch passes to signing.
				textBoxExprX.Enabled = false;
				textBoxExprY.Enabled = false;
			} else {
				textBoxExprX.Enabled = true;
				textBoxExprY.Enabled = true;
			}
		}

		/// <summary>
		/// components holds the tooltip and the error provider. The child controls are disposed by
		/// the base Form through its Controls collection.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignConfigurationForm));
            this.checkBoxShowPreview = new System.Windows.Forms.CheckBox();
            this.checkBoxShowSign = new System.Windows.Forms.CheckBox();
            this.labelPage = new System.Windows.Forms.Label();
            this.labelPosX = new System.Windows.Forms.Label();
            this.groupBoxShowSignature = new System.Windows.Forms.GroupBox();
            this.groupBoxWatermark = new System.Windows.Forms.GroupBox();
            this.pictureBoxWatermark = new System.Windows.Forms.PictureBox();
            this.labelScale = new System.Windows.Forms.Label();
            this.labelOpacity = new System.Windows.Forms.Label();
            this.numericUpDownScale = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownOpacity = new System.Windows.Forms.NumericUpDown();
            this.textBoxWatermarkPath = new System.Windows.Forms.TextBox();
            this.buttonWaterMarkExplorer = new System.Windows.Forms.Button();
            this.checkBoxAddWatermark = new System.Windows.Forms.CheckBox();
            this.comboBoxPages = new System.Windows.Forms.ComboBox();
            this.textBoxHeightSign = new System.Windows.Forms.TextBox();
            this.textBoxWidthSign = new System.Windows.Forms.TextBox();
            this.textBoxExprY = new System.Windows.Forms.TextBox();
            this.textBoxExprX = new System.Windows.Forms.TextBox();
            this.labelHeightSign = new System.Windows.Forms.Label();
            this.labelPosY = new System.Windows.Forms.Label();
            this.labelWidthSign = new System.Windows.Forms.Label();
            this.openFileDialogSelectWatermark = new System.Windows.Forms.OpenFileDialog();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.buttonHelp = new System.Windows.Forms.Button();
            this.buttonGeneratePDF = new System.Windows.Forms.Button();
            this.groupBoxShowSignature.SuspendLayout();
            this.groupBoxWatermark.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWatermark)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOpacity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxShowPreview
            // 
            this.checkBoxShowPreview.AutoSize = true;
            this.checkBoxShowPreview.Location = new System.Drawing.Point(21, 12);
            this.checkBoxShowPreview.Name = "checkBoxShowPreview";
            this.checkBoxShowPreview.Size = new System.Drawing.Size(143, 17);
            this.checkBoxShowPreview.TabIndex = 0;
            this.checkBoxShowPreview.Text = "Show document preview";
            this.checkBoxShowPreview.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowSign
            // 
            this.checkBoxShowSign.AutoSize = true;
            this.checkBoxShowSign.Location = new System.Drawing.Point(21, 45);
            this.checkBoxShowSign.Name = "checkBoxShowSign";
            this.checkBoxShowSign.Size = new System.Drawing.Size(99, 17);
            this.checkBoxShowSign.TabIndex = 1;
            this.checkBoxShowSign.Text = "Show signature";
            this.checkBoxShowSign.UseVisualStyleBackColor = true;
            this.checkBoxShowSign.CheckedChanged += new System.EventHandler(this.checkBoxShowSign_CheckedChanged);
            // 
            // labelPage
            // 
            this.labelPage.AutoSize = true;
            this.labelPage.Location = new System.Drawing.Point(8, 16);
            this.labelPage.Name = "labelPage";
            this.labelPage.Size = new System.Drawing.Size(35, 13);
            this.labelPage.TabIndex = 3;
            this.labelPage.Text = "Page:";
            // 
            // labelPosX
            // 
            this.labelPosX.AutoSize = true;
            this.labelPosX.Location = new System.Drawing.Point(8, 47);
            this.labelPosX.Name = "labelPosX";
            this.labelPosX.Size = new System.Drawing.Size(44, 13);
            this.labelPosX.TabIndex = 4;
            this.labelPosX.Text = "Expr. X:";
            // 
            // groupBoxShowSignature
            // 
            this.groupBoxShowSignature.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxShowSignature.Controls.Add(this.groupBoxWatermark);
            this.groupBoxShowSignature.Controls.Add(this.checkBoxAddWatermark);
            this.groupBoxShowSignature.Controls.Add(this.comboBoxPages);
            this.groupBoxShowSignature.Controls.Add(this.textBoxHeightSign);
            this.groupBoxShowSignature.Controls.Add(this.textBoxWidthSign);
            this.groupBoxShowSignature.Controls.Add(this.textBoxExprY);
            this.groupBoxShowSignature.Controls.Add(this.textBoxExprX);
            this.groupBoxShowSignature.Controls.Add(this.labelHeightSign);
            this.groupBoxShowSignature.Controls.Add(this.labelPosY);
            this.groupBoxShowSignature.Controls.Add(this.labelPage);
            this.groupBoxShowSignature.Controls.Add(this.labelWidthSign);
            this.groupBoxShowSignature.Controls.Add(this.labelPosX);
            this.groupBoxShowSignature.Location = new System.Drawing.Point(21, 68);
            this.groupBoxShowSignature.Name = "groupBoxShowSignature";
            this.groupBoxShowSignature.Size = new System.Drawing.Size(474, 354);
            this.groupBoxShowSignature.TabIndex = 5;
            this.groupBoxShowSignature.TabStop = false;
            // 
            // groupBoxWatermark
            // 
            this.groupBoxWatermark.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxWatermark.Controls.Add(this.pictureBoxWatermark);
            this.groupBoxWatermark.Controls.Add(this.labelScale);
            this.groupBoxWatermark.Controls.Add(this.labelOpacity);
            this.groupBoxWatermark.Controls.Add(this.numericUpDownScale);
            this.groupBoxWatermark.Controls.Add(this.numericUpDownOpacity);
            this.groupBoxWatermark.Controls.Add(this.textBoxWatermarkPath);
            this.groupBoxWatermark.Controls.Add(this.buttonWaterMarkExplorer);
            this.groupBoxWatermark.Location = new System.Drawing.Point(13, 191);
            this.groupBoxWatermark.Name = "groupBoxWatermark";
            this.groupBoxWatermark.Size = new System.Drawing.Size(450, 152);
            this.groupBoxWatermark.TabIndex = 13;
            this.groupBoxWatermark.TabStop = false;
            this.groupBoxWatermark.Text = "Select an image ";
            // 
            // pictureBoxWatermark
            // 
            this.pictureBoxWatermark.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBoxWatermark.Location = new System.Drawing.Point(8, 19);
            this.pictureBoxWatermark.Name = "pictureBoxWatermark";
            this.pictureBoxWatermark.Size = new System.Drawing.Size(138, 57);
            this.pictureBoxWatermark.TabIndex = 8;
            this.pictureBoxWatermark.TabStop = false;
            // 
            // labelScale
            // 
            this.labelScale.AutoSize = true;
            this.labelScale.Location = new System.Drawing.Point(173, 123);
            this.labelScale.Name = "labelScale";
            this.labelScale.Size = new System.Drawing.Size(37, 13);
            this.labelScale.TabIndex = 4;
            this.labelScale.Text = "Scale:";
            // 
            // labelOpacity
            // 
            this.labelOpacity.AutoSize = true;
            this.labelOpacity.Location = new System.Drawing.Point(5, 123);
            this.labelOpacity.Name = "labelOpacity";
            this.labelOpacity.Size = new System.Drawing.Size(43, 13);
            this.labelOpacity.TabIndex = 4;
            this.labelOpacity.Text = "Opacity";
            // 
            // numericUpDownScale
            // 
            this.numericUpDownScale.DecimalPlaces = 1;
            this.numericUpDownScale.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDownScale.Location = new System.Drawing.Point(226, 121);
            this.numericUpDownScale.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownScale.Name = "numericUpDownScale";
            this.numericUpDownScale.Size = new System.Drawing.Size(55, 20);
            this.numericUpDownScale.TabIndex = 3;
            // 
            // numericUpDownOpacity
            // 
            this.numericUpDownOpacity.DecimalPlaces = 1;
            this.numericUpDownOpacity.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDownOpacity.Location = new System.Drawing.Point(60, 121);
            this.numericUpDownOpacity.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownOpacity.Name = "numericUpDownOpacity";
            this.numericUpDownOpacity.Size = new System.Drawing.Size(55, 20);
            this.numericUpDownOpacity.TabIndex = 3;
            // 
            // textBoxWatermarkPath
            // 
            this.textBoxWatermarkPath.Location = new System.Drawing.Point(8, 83);
            this.textBoxWatermarkPath.Name = "textBoxWatermarkPath";
            this.textBoxWatermarkPath.Size = new System.Drawing.Size(382, 20);
            this.textBoxWatermarkPath.TabIndex = 1;
            this.textBoxWatermarkPath.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxWatermarkPath_Validating);
            // 
            // buttonWaterMarkExplorer
            // 
            this.buttonWaterMarkExplorer.Location = new System.Drawing.Point(396, 81);
            this.buttonWaterMarkExplorer.Name = "buttonWaterMarkExplorer";
            this.buttonWaterMarkExplorer.Size = new System.Drawing.Size(45, 23);
            this.buttonWaterMarkExplorer.TabIndex = 0;
            this.buttonWaterMarkExplorer.Text = "...";
            this.buttonWaterMarkExplorer.UseVisualStyleBackColor = true;
            this.buttonWaterMarkExplorer.Click += new System.EventHandler(this.buttonWaterMarkExplorer_Click);
            // 
            // checkBoxAddWatermark
            // 
            this.checkBoxAddWatermark.AutoSize = true;
            this.checkBoxAddWatermark.Location = new System.Drawing.Point(11, 168);
            this.checkBoxAddWatermark.Name = "checkBoxAddWatermark";
            this.checkBoxAddWatermark.Size = new System.Drawing.Size(155, 17);
            this.checkBoxAddWatermark.TabIndex = 12;
            this.checkBoxAddWatermark.Text = "Add watermark to signature";
            this.checkBoxAddWatermark.UseVisualStyleBackColor = true;
            this.checkBoxAddWatermark.CheckedChanged += new System.EventHandler(this.checkBoxAddWatermark_CheckedChanged);
            // 
            // comboBoxPages
            // 
            this.comboBoxPages.FormattingEnabled = true;
            this.comboBoxPages.Location = new System.Drawing.Point(73, 13);
            this.comboBoxPages.Name = "comboBoxPages";
            this.comboBoxPages.Size = new System.Drawing.Size(170, 21);
            this.comboBoxPages.TabIndex = 11;
            this.comboBoxPages.SelectedIndexChanged += new System.EventHandler(this.comboBoxPages_SelectedIndexChanged);
            // 
            // textBoxHeightSign
            // 
            this.textBoxHeightSign.Location = new System.Drawing.Point(73, 133);
            this.textBoxHeightSign.Name = "textBoxHeightSign";
            this.textBoxHeightSign.Size = new System.Drawing.Size(170, 20);
            this.textBoxHeightSign.TabIndex = 10;
            this.textBoxHeightSign.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxHeightSign_Validating);
            // 
            // textBoxWidthSign
            // 
            this.textBoxWidthSign.Location = new System.Drawing.Point(73, 104);
            this.textBoxWidthSign.Name = "textBoxWidthSign";
            this.textBoxWidthSign.Size = new System.Drawing.Size(170, 20);
            this.textBoxWidthSign.TabIndex = 9;
            this.textBoxWidthSign.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxWidthSign_Validating);
            // 
            // textBoxExprY
            // 
            this.textBoxExprY.Location = new System.Drawing.Point(73, 73);
            this.textBoxExprY.Name = "textBoxExprY";
            this.textBoxExprY.Size = new System.Drawing.Size(254, 20);
            this.textBoxExprY.TabIndex = 8;
            this.textBoxExprY.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxExprY_Validating);
            // 
            // textBoxExprX
            // 
            this.textBoxExprX.Location = new System.Drawing.Point(73, 44);
            this.textBoxExprX.Name = "textBoxExprX";
            this.textBoxExprX.Size = new System.Drawing.Size(254, 20);
            this.textBoxExprX.TabIndex = 7;
            this.textBoxExprX.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxExprX_Validating);
            // 
            // labelHeightSign
            // 
            this.labelHeightSign.AutoSize = true;
            this.labelHeightSign.Location = new System.Drawing.Point(8, 136);
            this.labelHeightSign.Name = "labelHeightSign";
            this.labelHeightSign.Size = new System.Drawing.Size(41, 13);
            this.labelHeightSign.TabIndex = 5;
            this.labelHeightSign.Text = "Height:";
            // 
            // labelPosY
            // 
            this.labelPosY.AutoSize = true;
            this.labelPosY.Location = new System.Drawing.Point(8, 76);
            this.labelPosY.Name = "labelPosY";
            this.labelPosY.Size = new System.Drawing.Size(44, 13);
            this.labelPosY.TabIndex = 5;
            this.labelPosY.Text = "Expr. Y:";
            // 
            // labelWidthSign
            // 
            this.labelWidthSign.AutoSize = true;
            this.labelWidthSign.Location = new System.Drawing.Point(8, 107);
            this.labelWidthSign.Name = "labelWidthSign";
            this.labelWidthSign.Size = new System.Drawing.Size(38, 13);
            this.labelWidthSign.TabIndex = 4;
            this.labelWidthSign.Text = "Width:";
            // 
            // openFileDialogSelectWatermark
            // 
            this.openFileDialogSelectWatermark.Filter = "Image files|*.bmp;*.jpg;*.gif;*.png;*.jpeg|Bitmaps|*.bmp|PNG files|*.png|JPEG files|" +
    "*.jpg|GIF files|*.gif|All files|*.*";
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonClose.AutoSize = true;
            this.buttonClose.Location = new System.Drawing.Point(21, 428);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(94, 23);
            this.buttonClose.TabIndex = 7;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSave.AutoSize = true;
            this.buttonSave.Location = new System.Drawing.Point(402, 428);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(94, 23);
            this.buttonSave.TabIndex = 7;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.IsBalloon = true;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // buttonHelp
            // 
            this.buttonHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonHelp.BackColor = System.Drawing.Color.Transparent;
            this.buttonHelp.BackgroundImage = global::OKMDigitalSignatureClient.Properties.Resources.help;
            this.buttonHelp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.buttonHelp.Cursor = System.Windows.Forms.Cursors.Help;
            this.buttonHelp.Location = new System.Drawing.Point(473, 6);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(26, 23);
            this.buttonHelp.TabIndex = 8;
            this.buttonHelp.UseVisualStyleBackColor = false;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // buttonGeneratePDF
            // 
            this.buttonGeneratePDF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonGeneratePDF.AutoSize = true;
            this.buttonGeneratePDF.Location = new System.Drawing.Point(302, 428);
            this.buttonGeneratePDF.Name = "buttonGeneratePDF";
            this.buttonGeneratePDF.Size = new System.Drawing.Size(94, 23);
            this.buttonGeneratePDF.TabIndex = 7;
            this.buttonGeneratePDF.Text = "Test";
            this.buttonGeneratePDF.UseVisualStyleBackColor = true;
            this.buttonGeneratePDF.Click += new System.EventHandler(this.buttonGeneratePDF_Click);
            // 
            // SignConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(507, 457);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonGeneratePDF);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.groupBoxShowSignature);
            this.Controls.Add(this.checkBoxShowSign);
            this.Controls.Add(this.checkBoxShowPreview);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(523, 495);
            this.Name = "SignConfigurationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SignConfiguration";
            this.Load += new System.EventHandler(this.SignConfiguration_Load);
            this.groupBoxShowSignature.ResumeLayout(false);
            this.groupBoxShowSignature.PerformLayout();
            this.groupBoxWatermark.ResumeLayout(false);
            this.groupBoxWatermark.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWatermark)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOpacity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
