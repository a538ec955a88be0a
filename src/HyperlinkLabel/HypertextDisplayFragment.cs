/*
 * Captures the parser's current style state in HypertextDisplayFragment objects, each holding a
 * text span, its color, the innermost anchor's attributes and a Font it creates and owns.
 * HtmlStatistics is the mutable state the parser pushes to and pops from. Its constructor seeds
 * the color and size stacks, and CreateFont turns the counters and stack tops into a Font scaled
 * from a base font. The collection maps a character offset in the display text back to the
 * fragment that covers it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Sollaza.Controls
{
    /// <summary>A fragment of displayed text, parsed from hypertext.</summary>
    internal class HypertextDisplayFragment : IDisposable
    {
        public readonly string DisplayText;
        public readonly bool IsLink;
        public readonly int DisplayOffset;
        public readonly int DisplayLength;
        public readonly Color ForeColor;
        public Font Font { get; private set; }
        public readonly string AnchorHRef = string.Empty;
        public readonly string AnchorTitle = string.Empty;
        public readonly string AnchorID = string.Empty;
        public readonly string AnchorAlt = string.Empty;
        
        public HypertextDisplayFragment(bool isLink, string displayText, int displayOffset, int displayLength, HtmlStatistics htmlStatistics) {
            IsLink = isLink;
            DisplayText = displayText;
            DisplayOffset = displayOffset;
            DisplayLength = displayLength;
            ForeColor = htmlStatistics.ForeColor;
            // Peek takes the innermost anchor's value. Outside any anchor these stacks are empty,
            // so the fields keep their empty-string defaults.
            if (htmlStatistics.AnchorHRefStack.Count > 0) {
                AnchorHRef = htmlStatistics.AnchorHRefStack.Peek();
            }
            if (htmlStatistics.AnchorTitleStack.Count > 0) {
                AnchorTitle = htmlStatistics.AnchorTitleStack.Peek();
            }
            if (htmlStatistics.AnchorIdStack.Count > 0) {
                AnchorID = htmlStatistics.AnchorIdStack.Peek();
            }
            if (htmlStatistics.AnchorAltStack.Count > 0) {
                AnchorAlt = htmlStatistics.AnchorAltStack.Peek();
            }
            // A new Font is made for every fragment, even when its style matches a neighbour's.
            // The fragment must be disposed to release it.
            Font = htmlStatistics.CreateFont();
        }

        public void Dispose() {
            if (Font != null) {
                Font.Dispose();
                // Setting the field to null makes a second Dispose call do nothing.
                Font = null;
            }
        }
    }

    /// <summary>Text display statistics gathered while parsing hypertext.</summary>
    internal class HtmlStatistics
    {
        /// <summary>
        /// This is the middle of the HTML size scale used by font, big and small. At size 3 the
        /// base font's size is used unchanged.
        /// </summary>
        public const int DefaultFontSize = 3;
        private readonly Font BaseFont;

        public int AnchorCount;
        public int BoldCount;
        public int ItalicCount;
        public int UnderlineCount;
        public int TtCount;
        /// <summary>
        /// Peek is safe while pushes and pops stay balanced, because the constructor's WindowText
        /// entry is never popped.
        /// </summary>
        public Color ForeColor { get { return ForeColorStack.Peek(); } }
        public Stack<Color> ForeColorStack = new Stack<Color>();
        public Stack<string> AnchorTitleStack = new Stack<string>();
        public Stack<string> AnchorAltStack = new Stack<string>();
        public Stack<string> AnchorHRefStack = new Stack<string>();
        public Stack<string> AnchorIdStack = new Stack<string>();
        public Stack<int> FontSizeStack = new Stack<int>();
        public Stack<string> FontFaceStack = new Stack<string>();

        public HtmlStatistics(Font baseFont) {
            BaseFont = baseFont;
            ForeColorStack.Push(Color.FromKnownColor(KnownColor.WindowText));
            FontSizeStack.Push(DefaultFontSize);
        }

        private const float FontSizeScalar = 1.2f;
        /// <summary>Create a font that reflect accumulated font display statistics.</summary>
        public Font CreateFont() {
            FontStyle fontStyle = FontStyle.Regular;
            if (BoldCount > 0) {
                fontStyle |= FontStyle.Bold;
            }
            if (ItalicCount > 0) {
                fontStyle |= FontStyle.Italic;
            }
            // Anchors are underlined even without a u tag.
            if (UnderlineCount > 0 || AnchorCount > 0) {
                fontStyle |= FontStyle.Underline;
            }
            // The size is truncated to an int at each step, with one 1.2 scale per step away from
            // 3. A 9pt base at size 5 gives 10.8→10 then 12. At size 1 it gives 7.5→7 then 5.83→5.
            int fontSize = (int)BaseFont.Size;
            // Scale down.
            int requestedFontSize = FontSizeStack.Peek();
            for (; requestedFontSize < DefaultFontSize; ++requestedFontSize) {
                fontSize = (int)(fontSize / FontSizeScalar);
            }
            // Scale up.
            for (; requestedFontSize > DefaultFontSize; --requestedFontSize) {
                fontSize = (int)(fontSize * FontSizeScalar);
            }
            if (TtCount > 0) {
                // A tt ancestor overrides any font face in effect.
                return new Font(FontFamily.GenericMonospace, fontSize, fontStyle, BaseFont.Unit, BaseFont.GdiCharSet, BaseFont.GdiVerticalFont);
            } else {
                FontFamily fontFamily = null;
                if (FontFaceStack.Count > 0) {
                    // The face name comes straight from the markup. An exception from this
                    // constructor propagates up to the Hypertext fallback.
                    fontFamily = new FontFamily(FontFaceStack.Peek());
                }
                try {
                    return new Font(fontFamily ?? BaseFont.FontFamily, fontSize, fontStyle, BaseFont.Unit, BaseFont.GdiCharSet, BaseFont.GdiVerticalFont);
                } finally {
                    if (fontFamily != null) {
                        fontFamily.Dispose();
                    }
                }
            }
        }
    }

    /// <summary>Collection of HypertextDisplayFragment objects.</summary>
    internal class HypertextDisplayFragmentCollection : List<HypertextDisplayFragment>
    {
        /// <summary>
        /// The search is linear over the half-open range [DisplayOffset, DisplayOffset +
        /// DisplayLength). An offset equal to the total text length, or any offset in an empty
        /// collection, matches nothing and throws.
        /// </summary>
        public HypertextDisplayFragment FindFragmentContainingDisplayOffset(int displayOffset) {
            foreach (var fragment in this) {
                if (displayOffset >= fragment.DisplayOffset && displayOffset < fragment.DisplayOffset + fragment.DisplayLength) {
                    return fragment;
                }
            }
            throw new ArgumentOutOfRangeException();
        }
    }
}
