/*
 * Shows text parsed by Hypertext as a control that wraps, aligns and draws it, and raises
 * HyperlinkClick when a drawn link is clicked. A change to Text or Font reparses the text and
 * computes one line-break action per display character. A change to Text, Font or size discards
 * the cached lines and link rectangles. OnPaint (or TotalTextHeight) rebuilds the lines with
 * RecalculateLines, and the first paint after that records a rectangle for each drawn piece of a
 * link. The mouse handlers hit-test against those recorded rectangles, so links can be clicked or
 * hovered only once they have been painted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sollaza.Controls
{
    public class HypertextLabel : Control
    {
        private const int IDC_HAND = 32649;

        [DllImport("user32.dll")]
        private static extern IntPtr LoadCursor(IntPtr hInstance, IntPtr lpCursorName);

        [DllImport("user32.dll")]
        private static extern int SetCursor(IntPtr hCursor);

        public event EventHandler<HyperlinkAnchorEventArgs> HyperlinkClick;

        private ContentAlignment _textAlign = ContentAlignment.TopLeft;
        /// <summary>
        /// Wrapped lines in display order; null means stale, and the next OnPaint or
        /// TotalTextHeight rebuilds them through RecalculateLines.
        /// </summary>
        private List<LineRenderData> _linesRenderData = null;
        private Hypertext _hypertext;
        /// <summary>
        /// One entry per display-text character, indexed by display offset; RecalculateLines reads
        /// it and treats each entry as whether a line may end after that character.
        /// </summary>
        private LineBreaks.BreakActions[] _displayTextBreaks;
        private HypertextDisplayFragment _currentHoverFragment;
        /// <summary>
        /// Screen rectangles for each link fragment, one per piece drawn, so a link wrapped over
        /// two lines has two; null until the first paint after InvalidateLines.
        /// </summary>
        private Dictionary<HypertextDisplayFragment, List<Rectangle>> _linkRectangles;

        [System.ComponentModel.Category("Appearance")]
        public string DisplayText
        {
            get
            {
                // Before the first Text or Font change nothing has been parsed.
                if ((_hypertext == null))
                {
                    return string.Empty;
                }
                return _hypertext.DisplayText;
            }
        }

        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.DefaultValue(ContentAlignment.TopLeft)]
        public ContentAlignment TextAlign
        {
            get
            {
                return _textAlign;
            }

            set
            {
                // Alignment is applied only while painting, so a repaint is enough and the cached
                // lines stay valid.
                _textAlign = value;
                this.OnTextAlignChanged();
            }
        }

        private void OnTextAlignChanged()
        {
            this.Invalidate();
            var ev = this.TextAlignChanged;
            if ((ev != null))
            {
                ev(this, new EventArgs());
            }
        }

        public event EventHandler TextAlignChanged;

        public HypertextLabel()
        {
            this.MouseLeave += HypertextLabel_MouseLeave;
            this.MouseMove += HypertextLabel_MouseMove;
            this.MouseClick += HypertextLabel_MouseClick;
            this.TextChanged += HypertextLabel_TextChanged;
            this.FontChanged += HypertextLabel_FontChanged;
            this.SizeChanged += HypertextLabel_SizeChanged;
            this.PaddingChanged += HypertextLabel_PaddingChanged;
        }

        /// <summary>
        /// Because this hides Control.CanFocus rather than overriding it, only callers holding a
        /// HypertextLabel reference see false.
        /// </summary>
        public new bool CanFocus
        {
            get { return false; }
        }

        void HypertextLabel_PaddingChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        private void HypertextLabel_SizeChanged(object sender, EventArgs e)
        {
            // A new width changes where lines wrap and where links are drawn, so both caches must
            // go, not just the painted pixels.
            this.InvalidateLines();
            this.Invalidate();
        }

        /// <summary>
        /// Returns the first fragment, in dictionary order, with a rectangle holding the point;
        /// before the first paint it finds nothing.
        /// </summary>
        private HypertextDisplayFragment FindLinkContainingLocation(Point location)
        {
            if ((_linkRectangles == null))
            {
                return null;
            }

            foreach (var item in _linkRectangles)
            {
                foreach (var rect in item.Value)
                {
                    if (rect.Contains(location))
                    {
                        return item.Key;
                    }
                }
            }

            return null;
        }

        void HypertextLabel_MouseClick(object sender, MouseEventArgs e)
        {
            HypertextDisplayFragment fragment = this.FindLinkContainingLocation(e.Location);
            if (((fragment != null) && (fragment.IsLink)))
            {
                var ev = this.HyperlinkClick;
                if ((ev != null))
                {
                    ev(this, new HyperlinkAnchorEventArgs(fragment.AnchorID, fragment.AnchorHRef, fragment.AnchorTitle, fragment.AnchorAlt));
                }
            }
        }

        /// <summary>
        /// Over a link the hand cursor is set through Win32 on every move without touching the
        /// Cursor property. Off every link the property is put back only when it differs. The
        /// fragment found is returned even if it is not a link.
        /// </summary>
        private HypertextDisplayFragment RecalculateCursor(Point cursorLocation)
        {
            HypertextDisplayFragment fragment = this.FindLinkContainingLocation(cursorLocation);

            if ((fragment != null))
            {
                if (fragment.IsLink)
                {
                    SetCursor(LoadCursor(IntPtr.Zero, new IntPtr(IDC_HAND)));
                }
                return fragment;
            }
            else if ((this.Cursor != this.DefaultCursor))
            {
                this.Cursor = this.DefaultCursor;
            }

            return null;
        }

        void HypertextLabel_MouseMove(object sender, MouseEventArgs e)
        {
            HypertextDisplayFragment hoverFragment = this.RecalculateCursor(e.Location);

            if ((!object.ReferenceEquals(hoverFragment, _currentHoverFragment)))
            {
                _currentHoverFragment = hoverFragment;
            }
        }

        void HypertextLabel_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Order matters: DisplayText reads the new _hypertext, so the break table must be built
        /// after the parse, and the caches must be dropped because their offsets refer to the old
        /// text.
        /// </summary>
        private void Reparse()
        {
            if ((_hypertext != null))
            {
                _hypertext.Dispose();
                _hypertext = null;
            }

            _hypertext = Hypertext.Parse(this.Text, this.Font);

            _displayTextBreaks = LineBreaks.GetBreaks(this.DisplayText);

            this.InvalidateLines();
            this.Invalidate();
        }

        void HypertextLabel_FontChanged(object sender, EventArgs e)
        {
            this.Reparse();
        }

        void HypertextLabel_TextChanged(object sender, EventArgs e)
        {
            this.Reparse();
        }

        private struct RenderFragment
        {
            public string Text;
            public Rectangle Rectangle;
            public Font Font;
            public Color Color;

            public RenderFragment(string text, Rectangle rectangle, Font font, Color color)
            {
                this.Text = text;
                this.Rectangle = rectangle;
                this.Font = font;
                this.Color = color;
            }
        }

        /// <summary>
        /// One wrapped line: the display-text range it draws and its measured size. The length
        /// excludes trailing whitespace, but the width still includes what was measured for it.
        /// </summary>
        private struct LineRenderData
        {
            public int DisplayTextStartingOffset;
            public int DisplayTextLength;
            public System.Drawing.Size RenderSize;
        }

        /// <summary>
        /// A horizontal inset of a third of the font size in points, truncated: a 9pt font gives 3
        /// on each side and 0 vertically.
        /// </summary>
        private Padding ExtraPadding
        {
            get
            {
                int offset = (int)(this.Font.SizeInPoints / 3.0F);
                int vOffset = 0;
                return new Padding(offset, vOffset, offset, vOffset);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The client area minus Padding and ExtraPadding. For example, client width 200 with
        /// padding 2 and extra 3 on each side gives X = 5 and Width = 200 - (2 + 3 + 5) = 190.
        /// </summary>
        private Rectangle RenderBounds
        {
            get
            {
                Rectangle r = new Rectangle();
                r.X = this.Padding.Left + this.ExtraPadding.Left;
                r.Y = this.Padding.Top + this.ExtraPadding.Top;
                r.Width = this.ClientRectangle.Width - (this.Padding.Right + this.ExtraPadding.Right + r.Left);
                r.Height = this.ClientRectangle.Height - (this.Padding.Bottom + this.ExtraPadding.Bottom + r.Top);
                return r;
            }
        }

        /// <summary>
        /// Sums the cached line heights, measuring first with a temporary Graphics when the lines
        /// are stale, so it can be read before any paint.
        /// </summary>
        public int TotalTextHeight
        {
            get
            {
                int totalHeight = 0;

                if ((_linesRenderData == null))
                {
                    using (Graphics graphics = this.CreateGraphics())
                    {
                        this.RecalculateLines(graphics);
                    }
                }

                foreach (var line in _linesRenderData)
                {
                    totalHeight += line.RenderSize.Height;
                }

                return totalHeight;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if ((_linesRenderData == null))
            {
                this.RecalculateLines(e.Graphics);
            }

            // Link rectangles are recorded only on the first paint after invalidation; later
            // paints reuse them because positions cannot change without InvalidateLines.
            bool buildLinkRectangles = false;

            if ((_linkRectangles == null))
            {
                buildLinkRectangles = true;
                _linkRectangles = new Dictionary<HypertextDisplayFragment, List<Rectangle>>();
            }

            Rectangle renderBounds = this.RenderBounds;
            Point location = renderBounds.Location;

            if ((this.TextAlign != ContentAlignment.TopLeft && this.TextAlign != ContentAlignment.TopCenter && this.TextAlign != ContentAlignment.TopRight))
            {
                if ((this.TextAlign == ContentAlignment.MiddleLeft || this.TextAlign == ContentAlignment.MiddleCenter || this.TextAlign == ContentAlignment.MiddleRight))
                {
                    // For example, bounds 100 high and text 60 high start drawing 20 below the
                    // top. Text taller than the bounds gives a negative offset, which starts above
                    // the top.
                    location.Y += (renderBounds.Height - this.TotalTextHeight) / 2;
                }
                else if ((this.TextAlign == ContentAlignment.BottomLeft || this.TextAlign == ContentAlignment.BottomCenter || this.TextAlign == ContentAlignment.BottomRight))
                {
                    location.Y = renderBounds.Bottom - this.TotalTextHeight - 1;
                }
            }

            foreach (LineRenderData lineRenderData in _linesRenderData)
            {
                // Lines starting at or below the bottom are not drawn, so links on them get no
                // rectangles and cannot be clicked.
                if ((location.Y >= renderBounds.Bottom))
                {
                    break;
                }
                // Skips lines wholly above the top, which happens when middle or bottom alignment
                // pushes taller text upward; Y still advances past them.
                if ((location.Y + lineRenderData.RenderSize.Height >= renderBounds.Top))
                {
                    if ((this.TextAlign != ContentAlignment.TopLeft && this.TextAlign != ContentAlignment.MiddleLeft && this.TextAlign != ContentAlignment.BottomLeft))
                    {
                        if ((this.TextAlign == ContentAlignment.TopCenter || this.TextAlign == ContentAlignment.MiddleCenter || this.TextAlign == ContentAlignment.BottomCenter))
                        {
                            // location.X is renderBounds.X here; a 120-wide line in 200-wide
                            // bounds starts 40 to the right.
                            location.X = location.X + ((renderBounds.Width - lineRenderData.RenderSize.Width) / 2);
                        }
                        else if ((this.TextAlign == ContentAlignment.TopRight || this.TextAlign == ContentAlignment.MiddleRight || this.TextAlign == ContentAlignment.BottomRight))
                        {
                            location.X = renderBounds.Right - lineRenderData.RenderSize.Width;
                        }
                    }

                    // First pass: finds the largest descent among the line's fragments, so
                    // fragments in different fonts can share one baseline placed that far above
                    // the line bottom.
                    int subLineHeight = 0;
                    for (int displayTextOffset = lineRenderData.DisplayTextStartingOffset; displayTextOffset < lineRenderData.DisplayTextStartingOffset + lineRenderData.DisplayTextLength; )
                    {
                        HypertextDisplayFragment displayFragment = _hypertext.DisplayFragments.FindFragmentContainingDisplayOffset(displayTextOffset);
                        int fragLocalOffset = displayTextOffset - displayFragment.DisplayOffset;
                        // Clips the fragment to the line's end. For a line covering offsets 10–19
                        // and a fragment covering 15–29 at offset 15, the piece is min(20 - 15, 15
                        // - 0) = 5 characters.
                        int fragLocalLength = Math.Min(lineRenderData.DisplayTextStartingOffset + lineRenderData.DisplayTextLength - displayTextOffset, displayFragment.DisplayLength - fragLocalOffset);

                        int fontDiff = displayFragment.Font.FontFamily.GetCellDescent(displayFragment.Font.Style);
                        int emHeight = displayFragment.Font.FontFamily.GetEmHeight(displayFragment.Font.Style);
                        // Converts the descent from font design units to font size units. For
                        // example, descent 434 with em height 2048 at size 9 gives 1.9, truncated
                        // to 1.
                        int cellDescent = (int)((fontDiff * displayFragment.Font.Size) / emHeight);
                        subLineHeight = Math.Max(subLineHeight, cellDescent);
                        displayTextOffset += fragLocalLength;
                    }

                    for (int displayTextOffset = lineRenderData.DisplayTextStartingOffset; displayTextOffset < lineRenderData.DisplayTextStartingOffset + lineRenderData.DisplayTextLength; )
                    {
                        HypertextDisplayFragment displayFragment = _hypertext.DisplayFragments.FindFragmentContainingDisplayOffset(displayTextOffset);
                        int fragLocalOffset = displayTextOffset - displayFragment.DisplayOffset;
                        int fragLocalLength = Math.Min(lineRenderData.DisplayTextStartingOffset + lineRenderData.DisplayTextLength - displayTextOffset, displayFragment.DisplayLength - fragLocalOffset);
                        string text = displayFragment.DisplayText.Substring(fragLocalOffset, fragLocalLength);

                        Size sz = TextRenderer.MeasureText(e.Graphics, text, displayFragment.Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);

                        int fontDiff = displayFragment.Font.FontFamily.GetCellDescent(displayFragment.Font.Style);
                        int emHeight = displayFragment.Font.FontFamily.GetEmHeight(displayFragment.Font.Style);
                        int cellDescent = (int)((fontDiff * displayFragment.Font.Size) / emHeight);
                        int fontLeading = (int)(displayFragment.Font.GetHeight() - cellDescent);
                        int fragHeight = lineRenderData.RenderSize.Height;
                        int fragSpaceTop = fragHeight - subLineHeight;
                        // Puts the fragment's top so its baseline meets the shared one. For
                        // example, with line height 20, largest descent 4, font height 16 and this
                        // font's descent 3: the baseline sits at 16, the part above it is 13, so
                        // the text is drawn 3 below the line top.
                        int fragOffsetY = fragSpaceTop - fontLeading;
                        Point pt = new Point(location.X, location.Y + fragOffsetY);

                        TextRenderer.DrawText(e.Graphics, text, displayFragment.Font, pt, displayFragment.ForeColor, Color.Transparent, TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);

                        if ((buildLinkRectangles && displayFragment.IsLink))
                        {
                            if ((!_linkRectangles.ContainsKey(displayFragment)))
                            {
                                _linkRectangles.Add(displayFragment, new List<Rectangle>());
                            }

                            // The rectangle uses the same measured size that advances X, so
                            // hit-testing matches what was drawn.
                            _linkRectangles[displayFragment].Add(new Rectangle(pt, sz));
                        }

                        location.X += sz.Width;

                        displayTextOffset += fragLocalLength;
                    }

                    // Each line restarts at the left edge; the next line's alignment is computed
                    // from there.
                    location.X = renderBounds.X;
                }
                location.Y += lineRenderData.RenderSize.Height;
            }
        }

        /// <summary>
        /// Both caches depend on the text and the width, so they are always dropped together.
        /// </summary>
        private void InvalidateLines()
        {
            _linesRenderData = null;
            _linkRectangles = null;
        }

        /// <summary>
        /// Greedy wrapping: at each offset where a break is allowed, the run from the end of the
        /// pending line up to and including that offset is measured. The run is added to the
        /// pending line if it fits; otherwise the pending line is emitted.
        /// </summary>
        private void RecalculateLines(Graphics graphics)
        {
            _linesRenderData = new List<LineRenderData>();

            Rectangle renderBounds = this.RenderBounds;

            // The line being built: its start offset, its accepted length and its measured size.
            int pendingOffsetStart = 0;
            int pendingLength = 0;
            Size pendingSize = new Size(0, 0);

            for (int displayTextOffset = 0; displayTextOffset < this.DisplayText.Length; displayTextOffset++)
            {
                bool doLineBreak = false;
                bool isExplicitLineBreak = false;

                // Only these four actions end a run; any other value lets the run grow past this
                // character.
                switch (_displayTextBreaks[displayTextOffset])
                {
                    case LineBreaks.BreakActions.DirectBreak:
                    case LineBreaks.BreakActions.CombiningIndirectBreak:
                    case LineBreaks.BreakActions.IndirectBreak:
                        doLineBreak = true;
                        break;
                    case LineBreaks.BreakActions.ExplicitBreak:
                        doLineBreak = true;
                        isExplicitLineBreak = true;
                        break;
                }

                bool forceLineBreak = isExplicitLineBreak;

                if (doLineBreak)
                {
                    Size curLineSize = new Size(0, 0);
                    // The run can cross fragments with different fonts, so each fragment's piece
                    // is measured separately and the widths are added.
                    for (int curFragOffset = pendingOffsetStart + pendingLength; curFragOffset <= displayTextOffset; )
                    {
                        HypertextDisplayFragment fragment = _hypertext.DisplayFragments.FindFragmentContainingDisplayOffset(curFragOffset);
                        int fragLocalOffset = curFragOffset - fragment.DisplayOffset;
                        int fragLocalLength = Math.Min(displayTextOffset + 1 - curFragOffset, fragment.DisplayLength - fragLocalOffset);

                        string text = fragment.DisplayText.Substring(fragLocalOffset, fragLocalLength);

                        Size sz = TextRenderer.MeasureText(graphics, text, fragment.Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);

                        // When the piece overflows, trailing whitespace is dropped and the rest is
                        // measured again. If that shorter piece fits strictly inside, it is used
                        // and the line is forced to end after it.
                        if ((pendingSize.Width + curLineSize.Width + sz.Width > renderBounds.Width))
                        {

                            int actualLen = fragLocalLength;
                            for (; ((actualLen > 0) && Char.IsWhiteSpace(fragment.DisplayText[fragLocalOffset + actualLen - 1])); actualLen--)
                            {
                            }

                            if ((actualLen != fragLocalLength) && actualLen > 0)
                            {
                                string actualText = fragment.DisplayText.Substring(fragLocalOffset, actualLen);
                                Size actualSz = TextRenderer.MeasureText(graphics, actualText, fragment.Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);

                                if ((pendingSize.Width + curLineSize.Width + actualSz.Width < renderBounds.Width))
                                {
                                    sz = actualSz;
                                    fragLocalLength = actualLen;
                                    forceLineBreak = true;
                                }
                            }
                        }
                        curLineSize.Width += sz.Width;
                        curLineSize.Height = Math.Max(curLineSize.Height, sz.Height);
                        curFragOffset += fragLocalLength;
                    }

                    // An empty line always accepts the run, so a word wider than the bounds gets a
                    // line of its own instead of never being placed.
                    if (((pendingLength == 0)))
                    {
                        pendingLength = displayTextOffset - pendingOffsetStart + 1;
                        pendingSize.Width += curLineSize.Width;
                        pendingSize.Height = Math.Max(pendingSize.Height, curLineSize.Height);
                    }
                    else if ((pendingSize.Width + curLineSize.Width <= renderBounds.Width))
                    {
                        pendingLength = displayTextOffset - pendingOffsetStart + 1;
                        pendingSize.Width += curLineSize.Width;
                        pendingSize.Height = Math.Max(pendingSize.Height, curLineSize.Height);
                    }
                    else
                    {
                        // The run does not fit, so the pending line is emitted without it and the
                        // run is scanned again from the new line start.
                        forceLineBreak = true;
                    }
                }

                // When an explicit break leaves nothing pending, the line would have zero height;
                // it gets the font height at the line start so blank lines take space.
                if ((pendingLength == 0))
                {
                    if ((isExplicitLineBreak))
                    {
                        HypertextDisplayFragment fragment = _hypertext.DisplayFragments.FindFragmentContainingDisplayOffset(pendingOffsetStart);
                        pendingSize = new Size(0, fragment.Font.Height);
                    }
                }

                if ((forceLineBreak))
                {
                    // The stored length drops trailing whitespace, including a newline, so it is
                    // not drawn; the line size keeps the measured width.
                    int actualLen = pendingLength;
                    for (; ((actualLen > 0) && Char.IsWhiteSpace(this.DisplayText[pendingOffsetStart + actualLen - 1])); actualLen--)
                    {
                    }

                    LineRenderData lineRenderData = new LineRenderData { DisplayTextStartingOffset = pendingOffsetStart, DisplayTextLength = actualLen, RenderSize = pendingSize };
                    _linesRenderData.Add(lineRenderData);
                    pendingOffsetStart += pendingLength;
                    pendingLength = 0;
                    pendingSize.Width = 0;
                    pendingSize.Height = 0;

                    if ((!isExplicitLineBreak))
                    {
                        // After a width-forced break, scanning resumes at the new line start; the
                        // loop's increment then moves to the character after it.
                        displayTextOffset = pendingOffsetStart;
                    }

                    if ((isExplicitLineBreak))
                    {
                        pendingOffsetStart++; // To account for the newline being ignored
                    }
                }
            }
        }
    }
}
