/*
 * A WinForms button that paints its own content: a title line, a smaller and lighter description
 * line under it, and an image, all placed by TextAlign and TextImageRelation. OnPaint first draws
 * the background in one of three ways: a plain button in the designer, a faded 60%-opaque button
 * when GhostUnlessHovered is on and the cursor is outside, or normal base painting otherwise. It
 * then calls PaintTextAndImage inside a saved graphics state. Text and Image hide the base
 * properties and keep their values in private fields. DescriptionFont is kept in step with Font
 * through the FontChanged handler that InitializeComponent wires up, so both constructors call it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Sollaza.Controls
{
    /// <summary>A button that ouptuts text with a description and an image.</summary> 
    public class CommandButton : Button
    {
        /// <summary>
        /// When true, and outside the designer, the button body is painted faded whenever the
        /// cursor is not over the control at paint time.
        /// </summary>
        [Category("Appearance")]
        public bool GhostUnlessHovered { get; set; }

        public CommandButton() {
            InitializeComponent();
        }

        public CommandButton(IContainer container) {
            // Adding the button to the container ties its lifetime to the container, which
            // disposes its components when it is disposed.
            container.Add(this);
            InitializeComponent();
        }

        private bool IsCursorInBounds {
            // ClientRectangle is converted to screen coordinates because Cursor.Position is
            // reported in screen coordinates.
            get { return RectangleToScreen(ClientRectangle).Contains(Cursor.Position); }
        }
        protected override void OnPaint(PaintEventArgs pevent) {
            var rectangle = new Rectangle(0, 0, Width, Height);
            // The designer path never calls base.OnPaint, so the base Text and Image mirrored by
            // the setters are not painted a second time; the custom content is drawn below in
            // every case.
            if (IsInDesigner) {
                ButtonRenderer.DrawParentBackground(pevent.Graphics, rectangle, this);
                ButtonRenderer.DrawButton(pevent.Graphics, rectangle, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
            }
            else if (GhostUnlessHovered && !IsCursorInBounds) {
                // An opaque Control-colored fill goes down first, so the parent background and the
                // translucent button blend over a known base.
                pevent.Graphics.FillRectangle(SystemBrushes.Control, rectangle);
                ButtonRenderer.DrawParentBackground(pevent.Graphics, rectangle, this);
                // Some contortions to get transparency blending working right with ButtonRenderer.DrawButton().
                using (var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb)) {
                    using (Graphics buttonGraphics = Graphics.FromImage(bitmap)) {
                        // The button is rendered into an off-screen 32-bit ARGB bitmap so its
                        // alpha can be scaled as a whole when it is copied to the screen.
                        ButtonRenderer.DrawParentBackground(buttonGraphics, rectangle, this);
                        ButtonRenderer.DrawButton(buttonGraphics, rectangle, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
                    }
                    var matrix = new ColorMatrix();
                    // Matrix33 scales alpha: a fully opaque pixel (alpha 255) comes out at about
                    // 153, so 40% of what lies beneath shows through.
                    matrix.Matrix33 = 0.6f;
                    var imageAttributes = new ImageAttributes();
                    imageAttributes.SetColorMatrix(matrix);
                    pevent.Graphics.DrawImage(bitmap, rectangle, 0, 0, Width, Height, GraphicsUnit.Pixel, imageAttributes);
                }
            }
            else {
                base.OnPaint(pevent);
            }
            // Save and Restore keep the smoothing and interpolation modes set in PaintTextAndImage
            // from leaking into later painting on this Graphics, even if drawing throws.
            GraphicsState graphicsState = pevent.Graphics.Save();
            try {
                PaintTextAndImage(pevent.Graphics);
            }
            finally {
                pevent.Graphics.Restore(graphicsState);
            }
        }

        private bool IsInDesigner {
            get {
                // Site is null for a control that is not hosted on a design surface, so this is
                // false at run time.
                return Site != null && Site.DesignMode;
            }
        }

        [SettingsBindable(true)]
        [Category("Appearance")]
        public new string Text {
            get {
                return (_text);
            }
            set {
                _text = value;
                if (IsInDesigner) {
                    base.Text = value;
                }
                OnTextChanged(new EventArgs());
            }
        }

        [Category("Appearance")]
        [SettingsBindable(true)]
        public new Image Image {
            get {
                return (_image);
            }
            set {
                _image = value;
                if (IsInDesigner) {
                    base.Image = value;
                }
                Invalidate();
            }
        }

        [Localizable(true)]
        [Category("Appearance")]
        public string Description {
            get {
                return _description;
            }
            set {
                _description = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Places a box of contentSize inside contentBounds according to TextAlign. The image uses
        /// this too, because ImageAlign is not read. Example: bounds X=8, Width=100, content
        /// Width=40, TopCenter gives x = 8 + (100 - 40) / 2 = 38. Content larger than the bounds
        /// gives a location left of or above them. Any value outside the nine alignments throws.
        /// </summary>
        private Point GetContentLocation(Size contentSize, Rectangle contentBounds) {
            switch (TextAlign) {
            case ContentAlignment.TopLeft: return new Point(contentBounds.X, contentBounds.Y);
            case ContentAlignment.TopCenter: return new Point(contentBounds.X + (contentBounds.Width - contentSize.Width) / 2, contentBounds.Y);
            case ContentAlignment.TopRight: return new Point(contentBounds.Right - contentSize.Width, contentBounds.Y);
            case ContentAlignment.MiddleLeft: return new Point(contentBounds.X, contentBounds.Y + (contentBounds.Height - contentSize.Height) / 2);
            case ContentAlignment.MiddleCenter: return new Point(contentBounds.X + (contentBounds.Width - contentSize.Width) / 2, contentBounds.Y + (contentBounds.Height - contentSize.Height) / 2);
            case ContentAlignment.MiddleRight: return new Point(contentBounds.Right - contentSize.Width, contentBounds.Y + (contentBounds.Height - contentSize.Height) / 2);
            case ContentAlignment.BottomLeft: return new Point(contentBounds.X, contentBounds.Bottom - contentSize.Height);
            case ContentAlignment.BottomCenter: return new Point(contentBounds.X + (contentBounds.Width - contentSize.Width) / 2, contentBounds.Bottom - contentSize.Height);
            case ContentAlignment.BottomRight: return new Point(contentBounds.Right - contentSize.Width, contentBounds.Bottom - contentSize.Height);
            default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Measures the image, title and description, then sizes one content block for the
        /// TextImageRelation. It aligns that block in the inset client area and splits it into an
        /// image band and a text band, each aligned again with TextAlign, before drawing.
        /// </summary>
        private void PaintTextAndImage(Graphics graphics) {
            Size imageSize = Image == null ? Size.Empty : Image.Size;
            Size textSize = string.IsNullOrEmpty(Text) ? Size.Empty : TextRenderer.MeasureText(Text, Font);
            Size descriptionSize = string.IsNullOrEmpty(Description) ? Size.Empty : TextRenderer.MeasureText(Description, DescriptionFont);
            // Title and description stack vertically: the block is as wide as the wider one and as
            // tall as both together.
            Size textAndDescriptionSize = new Size(Math.Max(textSize.Width, descriptionSize.Width), textSize.Height + descriptionSize.Height);
            Size contentSize;
            switch (TextImageRelation) {
            // Gaps are 3 pixels for stacked layouts and 4 for side-by-side ones, added even when
            // there is no image. Example: a 32x32 image with a 100x30 text block, ImageBeforeText,
            // gives 32 + 4 + 100 = 136 by max(32, 30) = 32.
            case TextImageRelation.Overlay: contentSize = new Size(Math.Max(imageSize.Width, textAndDescriptionSize.Width), Math.Max(imageSize.Height, textAndDescriptionSize.Height)); break;
            case TextImageRelation.ImageAboveText:
            case TextImageRelation.TextAboveImage: contentSize = new Size(Math.Max(imageSize.Width, textAndDescriptionSize.Width), imageSize.Height + 3 + textAndDescriptionSize.Height); break;
            case TextImageRelation.ImageBeforeText:
            case TextImageRelation.TextBeforeImage: contentSize = new Size(imageSize.Width + 4 + textAndDescriptionSize.Width, Math.Max(imageSize.Height, textAndDescriptionSize.Height)); break;
            default: throw new ArgumentException();
            }
            Rectangle clipRectangle = ClientRectangle;
            // Inflate with negative values shrinks each side by 8, so a 100x40 client area becomes
            // 84x24 at (8, 8); Padding is not used here.
            clipRectangle.Inflate(-8, -8);
            Point contentLocation = GetContentLocation(contentSize, clipRectangle);
            var contentRectangle = new Rectangle(contentLocation, contentSize);
            Point imageLocation;
            Point textAndDescriptionLocation;
            switch (TextImageRelation) {
            case TextImageRelation.Overlay:
                // Overlay centres both pieces in the same block using the alignment, so they can
                // overlap.
                imageLocation = GetContentLocation(imageSize, contentRectangle);
                textAndDescriptionLocation = GetContentLocation(textAndDescriptionSize, contentRectangle);
                break;
            case TextImageRelation.ImageAboveText:
                imageLocation = GetContentLocation(imageSize, new Rectangle(contentRectangle.X, contentRectangle.Y, contentRectangle.Width, imageSize.Height));
                textAndDescriptionLocation = GetContentLocation(textAndDescriptionSize, new Rectangle(contentRectangle.X, contentRectangle.Y + imageSize.Height + 3, contentRectangle.Width, textAndDescriptionSize.Height));
                break;
            case TextImageRelation.TextAboveImage:
                imageLocation = GetContentLocation(imageSize, new Rectangle(contentRectangle.X, contentRectangle.Y + textAndDescriptionSize.Height + 3, contentRectangle.Width, imageSize.Height));
                textAndDescriptionLocation = GetContentLocation(textAndDescriptionSize, new Rectangle(contentRectangle.X, contentRectangle.Y, contentRectangle.Width, textAndDescriptionSize.Height));
                break;
            case TextImageRelation.ImageBeforeText:
                // Side-by-side bands span the full block height, so vertical alignment inside each
                // band comes from TextAlign.
                imageLocation = GetContentLocation(imageSize, new Rectangle(contentRectangle.X, contentRectangle.Y, imageSize.Width, contentRectangle.Height));
                textAndDescriptionLocation = GetContentLocation(textAndDescriptionSize, new Rectangle(contentRectangle.X + imageSize.Width + 4, contentRectangle.Y, textAndDescriptionSize.Width, contentRectangle.Height));
                break;
            case TextImageRelation.TextBeforeImage:
                imageLocation = GetContentLocation(imageSize, new Rectangle(contentRectangle.X + textAndDescriptionSize.Width + 4, contentRectangle.Y, imageSize.Width, contentRectangle.Height));
                textAndDescriptionLocation = GetContentLocation(textAndDescriptionSize, new Rectangle(contentRectangle.X, contentRectangle.Y, textAndDescriptionSize.Width, contentRectangle.Height));
                break;
            default: throw new ArgumentException();
            }
            if (Image != null) {
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // The image is drawn at its own size, never scaled to the button.
                graphics.DrawImage(Image, new Rectangle(imageLocation, imageSize));
            }

            var textAndDescriptionRectangle = new Rectangle(textAndDescriptionLocation, textAndDescriptionSize);

            // The title band is the top textSize.Height rows of the text block, at the block's
            // full width.
            var textRectangle = new Rectangle(textAndDescriptionRectangle.X, textAndDescriptionRectangle.Y, textAndDescriptionRectangle.Width, textSize.Height);
            var textLocation = GetContentLocation(textSize, textRectangle);
            if (!string.IsNullOrEmpty(Text)) {
                var textTextRectangle = new Rectangle(textLocation, textSize);
                // Width is limited to the smaller of the block width and the distance from the
                // block's left edge to the client right edge less Padding.Right. EndEllipsis then
                // trims text that no longer fits.
                textTextRectangle.Width = Math.Min(textRectangle.Width, ClientRectangle.Right - Padding.Right - textRectangle.Left);
                TextRenderer.DrawText(graphics, Text, Font, textTextRectangle, ForeColor, TextFormatFlags.EndEllipsis);
            }

            // The description band starts right below the title band; with an empty Text, textSize
            // is empty and the description moves up to the top of the block.
            var descriptionRectangle = new Rectangle(textAndDescriptionRectangle.X, textAndDescriptionRectangle.Y + textSize.Height, textAndDescriptionRectangle.Width, descriptionSize.Height);
            var descriptionLocation = GetContentLocation(descriptionSize, descriptionRectangle);
            if (!string.IsNullOrEmpty(Description)) {
                var descriptionTextRectangle = new Rectangle(descriptionLocation, descriptionSize);
                // The description gets the same width limit as the title line, from the title
                // band's width and left edge.
                descriptionTextRectangle.Width = Math.Min(textRectangle.Width, ClientRectangle.Right - Padding.Right - textRectangle.Left);
                TextRenderer.DrawText(graphics, Description, DescriptionFont, descriptionTextRectangle, DescriptionForeColor, TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// Created on first use. The setter disposes the font it replaces, so this control owns any
        /// font it holds.
        /// </summary>
        private Font DescriptionFont {
            get {
                if (_descriptionFont == null) {
                    _descriptionFont = CreateDescriptionFont();
                }
                return _descriptionFont;
            }
            set {
                if (_descriptionFont != null) {
                    _descriptionFont.Dispose();
                    _descriptionFont = null;
                }
                _descriptionFont = value;
            }
        }

        private Color DescriptionForeColor {
            get {
                // Each channel is a 1:2 blend of the Window system color and ForeColor. With a
                // white window (255) and black text (0), each channel is (255 + 0) / 3 = 85, a
                // dark gray. No alpha is passed, so the result is opaque.
                Color windowBackgroundColor = Color.FromKnownColor(KnownColor.Window);
                Color textColor = ForeColor;
                return Color.FromArgb((windowBackgroundColor.R + textColor.R * 2) / 3, (windowBackgroundColor.G + textColor.G * 2) / 3, (windowBackgroundColor.B + textColor.B * 2) / 3);
            }
        }

        private void CommandButton_FontChanged(object sender, EventArgs e) {
            // Recreating the font keeps the description at a fixed fraction of the title font
            // whenever Font changes.
            DescriptionFont = CreateDescriptionFont();
        }

        private Font CreateDescriptionFont() {
            // Four fifths of the title size in the same family: a 10 pt Font gives an 8 pt
            // description.
            return new System.Drawing.Font(Font.FontFamily, Font.Size * 4 / 5);
        }

        #region Designer

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires FontChanged to the handler that rebuilds DescriptionFont; layout is suspended
        /// while the handler is attached.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            this.FontChanged += new System.EventHandler(this.CommandButton_FontChanged);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;

        #endregion

        #region Private

        /// <summary>
        /// Backing fields for the hiding properties; null or empty values are skipped both when
        /// measuring and when drawing.
        /// </summary>
        private string _text;
        private System.Drawing.Image _image;
        private string _description;
        private System.Drawing.Font _descriptionFont;

        #endregion
    }
}
