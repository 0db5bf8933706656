/*
 * Lets the user choose a page of a PDF and drag a signature box onto it, keeping the box position
 * in PDF points. show reads every page size with iTextSharp into pages, loads the optional box
 * image, puts the box DEFAULT_OFFSET points from the current page's lower-left corner and then
 * opens the dialog modally. The scale and pageOnScreen properties map the selected page into
 * pageView, and screenToPdf inverts that mapping for mouse input. Within this class coordinateX
 * and coordinateY are set only by moveBox, which clamps the box onto the page and asks for a
 * repaint. The paint handler draws the box from those two fields alone.
 */
using com.quasato.util;
using iTextSharp.text.pdf;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace com.quasato.gui.form {

    /// <summary>
    /// Modal dialog where the user picks the page and places the signature box on it. No PDF
    /// renderer is available, so the page is drawn as a white sheet of the right proportions.
    /// Results are read after show returns: coordinateX/coordinateY (lower-left corner of the box
    /// in PDF points, origin bottom-left of the page), selectedPage (1-based), changeImage and
    /// DialogResult.
    /// </summary>
    public class SignaturePreviewForm : Form {

        private const float DEFAULT_OFFSET = 36;  // points from the page's lower-left corner
        private const int MARGIN = 10;            // pixels around the drawn page

        private DictionaryHelper dictionary;

        public float coordinateX;
        public float coordinateY;
        public int selectedPage = 1;
        public string changeImage = string.Empty;

        /// <summary>
        /// Page sizes indexed by page number minus one. The array is empty until show succeeds, and
        /// the handlers that need a page return early while it is empty.
        /// </summary>
        private iTextSharp.text.Rectangle[] pages = new iTextSharp.text.Rectangle[0];
        private float signWidth;
        private float signHeight;
        private Image boxImage;
        /// <summary>
        /// True from a left-button press on pageView until the next button release, so mouse moves
        /// reposition the box only while the button is held.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Records whether the user has placed the box since show. pageSelector_ValueChanged uses
        /// it to decide whether a page change resets the box to the default corner.
        /// </summary>
        private bool boxMoved;

        private Label labelPage;
        private NumericUpDown pageSelector;
        private Button buttonImage;
        private Label labelHelp;
        private PictureBox pageView;
        private Button buttonAccept;
        private Button buttonCancel;

        public SignaturePreviewForm(DictionaryHelper dictionary) {
            this.dictionary = dictionary;
            InitializeComponent();
            langRefresh();
        }

        public void reload(DictionaryHelper dictionary) {
            this.dictionary = dictionary;
            langRefresh();
        }

        public void langRefresh() {
            this.Text = dictionary.getTranslation("form.signature.preview.title");
            labelPage.Text = dictionary.getTranslation("form.signature.preview.page");
            buttonImage.Text = dictionary.getTranslation("form.signature.preview.image");
            labelHelp.Text = dictionary.getTranslation("form.signature.preview.help");
            buttonAccept.Text = dictionary.getTranslation("button.accept");
            buttonCancel.Text = dictionary.getTranslation("button.cancel");
        }

        /// <summary>
        /// Shows the dialog modally. width and height are the signature size in PDF points and
        /// image an optional picture drawn inside the box.
        /// </summary>
        public void show(string file, string width, string height, string image) {
            Logger.Instance.debug("SignaturePreviewForm (show): " + file);
            PdfReader reader = null;
            try {
                // width and height must be integer strings. A parse failure lands in the catch
                // below just like an unreadable file, so the dialog is not shown.
                signWidth = int.Parse(width);
                signHeight = int.Parse(height);
                reader = new PdfReader(file);
                pages = new iTextSharp.text.Rectangle[reader.NumberOfPages];
                for (int i = 0; i < pages.Length; i++) {
                    // GetPageSize takes a 1-based page number, hence i + 1. Each rectangle keeps
                    // the page's own Left and Bottom, which need not be zero.
                    pages[i] = reader.GetPageSize(i + 1);
                }
            } catch (Exception ex) {
                Logger.Instance.error("SignaturePreviewForm (show): cannot read " + file, ex);
                MessageBox.Show(dictionary.getTranslation("form.signature.preview.error") + Environment.NewLine + file,
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The dialog is never opened on this path. Callers read Cancel, and the coordinate
                // fields keep whatever values they held before.
                DialogResult = DialogResult.Cancel;
                return;
            } finally {
                // Closes the reader on both paths; only the page sizes are kept after this.
                if (reader != null) reader.Close();
            }

            setImage(image);
            selectedPage = 1;
            // Math.Max keeps Maximum at or above the selector's Minimum of 1. Maximum is raised
            // before Value is set, so 1 is always in range.
            pageSelector.Maximum = Math.Max(1, pages.Length);
            pageSelector.Value = 1;
            boxMoved = false;
            // The box starts at the default corner with boxMoved cleared, so it follows page
            // changes until the user clicks. For example, on a page with Left = 0 and Bottom = 0
            // the box starts at (36, 36).
            moveBox(page.Left + DEFAULT_OFFSET, page.Bottom + DEFAULT_OFFSET);
            ShowDialog();
        }

        private iTextSharp.text.Rectangle page {
            get { return pages[selectedPage - 1]; }
        }

        /// <summary>
        /// Pixels per PDF point, so that the whole page fits in pageView.
        /// </summary>
        private float scale {
            get {
                // Example: an A4 page of 595 x 842 points in a 456 x 540 client area gives sx =
                // 436/595 ≈ 0.733 and sy = 520/842 ≈ 0.618. The smaller value, 0.618, is used, so
                // the page fills the height. The 0.01 floor keeps the scale positive when the view
                // is smaller than twice the margin.
                float sx = (pageView.ClientSize.Width - 2 * MARGIN) / page.Width;
                float sy = (pageView.ClientSize.Height - 2 * MARGIN) / page.Height;
                return Math.Max(0.01f, Math.Min(sx, sy));
            }
        }

        /// <summary>
        /// The page as drawn on screen (pixels), centred in pageView.
        /// </summary>
        private RectangleF pageOnScreen {
            get {
                float w = page.Width * scale;
                float h = page.Height * scale;
                // Continuing the example, w ≈ 367.5 and h = 520, so the page is drawn at x ≈ 44
                // and y = 10. The full MARGIN appears only along the tighter axis.
                return new RectangleF((pageView.ClientSize.Width - w) / 2, (pageView.ClientSize.Height - h) / 2, w, h);
            }
        }

        /// <summary>
        /// Screen point (pixels, origin top-left of pageView) to PDF point (points, origin
        /// bottom-left of the page, y growing upwards).
        /// </summary>
        private PointF screenToPdf(Point p) {
            RectangleF r = pageOnScreen;
            // Y is measured up from the drawn page's bottom edge because screen y grows downwards.
            // Adding page.Left and page.Bottom handles pages whose box does not start at zero. A
            // point outside the drawn page maps outside the page, and moveBox then clamps it.
            return new PointF(page.Left + (p.X - r.Left) / scale,
                              page.Bottom + (r.Bottom - p.Y) / scale);
        }

        /// <summary>
        /// Puts the box's lower-left corner at (x, y) in PDF points, keeping the box on the page.
        /// </summary>
        private void moveBox(float x, float y) {
            // Clamping applies the upper bound (Right - signWidth) first and the lower bound last.
            // A box wider than the page therefore ends at page.Left rather than past the left
            // edge. Example: on a 595-point wide page with signWidth 200, x = 500 becomes 395.
            coordinateX = Math.Max(page.Left, Math.Min(x, page.Right - signWidth));
            coordinateY = Math.Max(page.Bottom, Math.Min(y, page.Top - signHeight));
            pageView.Invalidate();
        }

        /// <summary>
        /// The mouse point becomes the centre of the box.
        /// </summary>
        private void placeBoxAt(Point mouse) {
            // Once set, any later page change keeps the user's position instead of resetting it.
            boxMoved = true;
            PointF p = screenToPdf(mouse);
            // Half the box size is subtracted so the box is centred on the pointer. Near an edge,
            // moveBox shifts it back onto the page.
            moveBox(p.X - signWidth / 2, p.Y - signHeight / 2);
        }

        private void setImage(string path) {
            if (boxImage != null) {
                boxImage.Dispose();
                boxImage = null;
            }
            // changeImage is cleared first and set only after a successful load, so it is empty
            // whenever no image is drawn in the box.
            changeImage = string.Empty;
            if (!string.IsNullOrEmpty(path) && File.Exists(path)) {
                try {
                    // A copy is kept so the file itself is not locked.
                    using (Image img = Image.FromFile(path)) {
                        boxImage = new Bitmap(img);
                    }
                    changeImage = path;
                } catch (Exception ex) {
                    // A failed load is only logged, and the box is then drawn without an image.
                    Logger.Instance.error("SignaturePreviewForm (setImage): cannot load " + path, ex);
                }
            }
            pageView.Invalidate();
        }

        private void pageView_Paint(object sender, PaintEventArgs e) {
            if (pages.Length == 0) return;
            RectangleF r = pageOnScreen;
            e.Graphics.FillRectangle(Brushes.White, r);
            e.Graphics.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);

            // Box: its top edge on screen is y + height in PDF points.
            float s = scale;
            // Example: with coordinateY = 36, page Bottom 0, signHeight 50 and scale 0.5, the
            // box's top is drawn at r.Bottom - 43.
            RectangleF box = new RectangleF(r.Left + (coordinateX - page.Left) * s,
                                            r.Bottom - (coordinateY - page.Bottom + signHeight) * s,
                                            signWidth * s, signHeight * s);
            if (boxImage != null) {
                // The image is stretched to fill the box, so its aspect ratio follows signWidth to
                // signHeight.
                e.Graphics.DrawImage(boxImage, box);
            }
            e.Graphics.DrawRectangle(Pens.Blue, box.X, box.Y, box.Width, box.Height);
        }

        private void pageView_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left || pages.Length == 0) return;
            dragging = true;
            placeBoxAt(e.Location);
        }

        private void pageView_MouseMove(object sender, MouseEventArgs e) {
            if (dragging) placeBoxAt(e.Location);
        }

        private void pageView_MouseUp(object sender, MouseEventArgs e) {
            // Releasing any button ends a drag, although only the left button starts one.
            dragging = false;
        }

        private void pageSelector_ValueChanged(object sender, EventArgs e) {
            if (pages.Length == 0) return;
            // The selector's range is 1 to pages.Length, so the page property always finds an
            // entry.
            selectedPage = (int)pageSelector.Value;
            // An unmoved box starts again at the new page's corner; a placed one is kept on the page.
            if (boxMoved) {
                // Passing the current coordinates back through moveBox clamps the box onto a page
                // of a different size.
                moveBox(coordinateX, coordinateY);
            } else {
                moveBox(page.Left + DEFAULT_OFFSET, page.Bottom + DEFAULT_OFFSET);
            }
        }

        private void buttonImage_Click(object sender, EventArgs e) {
            using (OpenFileDialog dialog = new OpenFileDialog()) {
                // Two filter entries: common image extensions first, then all files.
                dialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif|*.*|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    setImage(dialog.FileName);
                }
            }
        }

        protected override void Dispose(bool disposing) {
            // boxImage is the copy made in setImage, so the form disposes it along with itself.
            if (disposing && boxImage != null) {
                boxImage.Dispose();
                boxImage = null;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.labelPage = new Label();
            this.pageSelector = new NumericUpDown();
            this.buttonImage = new Button();
            this.labelHelp = new Label();
            this.pageView = new PictureBox();
            this.buttonAccept = new Button();
            this.buttonCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pageSelector)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pageView)).BeginInit();
            this.SuspendLayout();
            // 
            // labelPage
            // 
            this.labelPage.AutoSize = true;
            this.labelPage.Location = new Point(12, 15);
            this.labelPage.Name = "labelPage";
            this.labelPage.Text = "Page";
            // 
            // pageSelector
            // 
            this.pageSelector.Location = new Point(80, 12);
            this.pageSelector.Minimum = 1;
            this.pageSelector.Maximum = 1;
            this.pageSelector.Name = "pageSelector";
            this.pageSelector.Size = new Size(60, 20);
            this.pageSelector.TabIndex = 0;
            this.pageSelector.ValueChanged += new EventHandler(this.pageSelector_ValueChanged);
            // 
            // buttonImage
            // 
            this.buttonImage.Location = new Point(160, 10);
            this.buttonImage.Name = "buttonImage";
            this.buttonImage.Size = new Size(120, 23);
            this.buttonImage.TabIndex = 1;
            this.buttonImage.Text = "Image";
            this.buttonImage.UseVisualStyleBackColor = true;
            this.buttonImage.Click += new EventHandler(this.buttonImage_Click);
            // 
            // labelHelp
            // 
            this.labelHelp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelHelp.Location = new Point(12, 40);
            this.labelHelp.Name = "labelHelp";
            this.labelHelp.Size = new Size(456, 16);
            this.labelHelp.Text = "help";
            // 
            // pageView
            // 
            this.pageView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pageView.BackColor = Color.DarkGray;
            this.pageView.Location = new Point(12, 60);
            this.pageView.Name = "pageView";
            this.pageView.Size = new Size(456, 540);
            this.pageView.TabStop = false;
            this.pageView.Paint += new PaintEventHandler(this.pageView_Paint);
            this.pageView.MouseDown += new MouseEventHandler(this.pageView_MouseDown);
            this.pageView.MouseMove += new MouseEventHandler(this.pageView_MouseMove);
            this.pageView.MouseUp += new MouseEventHandler(this.pageView_MouseUp);
            this.pageView.Resize += (sender, e) => this.pageView.Invalidate();
            // 
            // buttonAccept
            // 
            this.buttonAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonAccept.DialogResult = DialogResult.OK;
            this.buttonAccept.Location = new Point(312, 610);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new Size(75, 23);
            this.buttonAccept.TabIndex = 2;
            this.buttonAccept.Text = "accept";
            this.buttonAccept.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(393, 610);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // SignaturePreviewForm
            // 
            this.AcceptButton = this.buttonAccept;
            this.CancelButton = this.buttonCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(480, 645);
            this.Controls.Add(this.labelPage);
            this.Controls.Add(this.pageSelector);
            this.Controls.Add(this.buttonImage);
            this.Controls.Add(this.labelHelp);
            this.Controls.Add(this.pageView);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.buttonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(300, 300);
            this.Name = "SignaturePreviewForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SignaturePreview";
            ((System.ComponentModel.ISupportInitialize)(this.pageSelector)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pageView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
