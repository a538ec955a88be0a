/*
 * Checks how HypertextLabel turns its markup into display text, breaks it into lines and raises
 * link clicks. Lines reads the label's private per-line layout data by reflection and cuts each
 * line's text out of DisplayText, so tests can compare line contents directly. Paint renders the
 * label so that colours can be found by pixel. The tests cover wrapping at two widths, a link
 * click delivered through a subclass that feeds mouse events, newlines and <br/>, bottom alignment
 * of text taller than the label, and markup shown as plain text.
 */
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Sollaza.Controls.Tests
{
    public class HypertextLabelTests
    {
        /// <summary>
        /// One text holds bold, italic, a green font colour, a &lt;br/&gt; and a link that carries
        /// all four attributes, so a single layout exercises each tag the tests check.
        /// </summary>
        private const string ExampleText = "This label shows <b>bold</b>, <i>italic</i> and <font color=\"#008000\">green</font> text, wrapped at word boundaries within its width.<br/>A new line, and a <a id=\"l1\" href=\"https://example.com/sollaza\" title=\"Sollaza\" alt=\"site\">link</a> to click.";

        // Gives the tests the mouse, as a user's pointer would.
        private class TestLabel : HypertextLabel
        {
            /// <summary>
            /// Sends a move to the point before the left click, in the order a user's pointer
            /// produces them.
            /// </summary>
            public void ClickAt(Point location)
            {
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, location.X, location.Y, 0));
                OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, location.X, location.Y, 0));
            }
        }

        // The text of each line that the label laid out.
        private static string[] Lines(HypertextLabel label)
        {
            // Fails early if the label laid out no text at all.
            Assert.True(label.TotalTextHeight > 0);
            // The private field and each entry's DisplayTextStartingOffset and DisplayTextLength
            // fields are found by name at run time, so renaming any of them breaks this helper
            // only when the tests run, not when they compile.
            var lines = (IEnumerable)typeof(HypertextLabel).GetField("_linesRenderData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(label);
            return lines.Cast<object>().Select(line => label.DisplayText.Substring(
                (int)line.GetType().GetField("DisplayTextStartingOffset").GetValue(line),
                (int)line.GetType().GetField("DisplayTextLength").GetValue(line))).ToArray();
        }

        private static Bitmap Paint(Control control)
        {
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        [Fact]
        public void WrapsStyledTextWithinItsWidthAndRaisesHyperlinkClick()
        {
            using (var label = new TestLabel { Size = new Size(300, 200), Text = ExampleText })
            {
                string[] lines = Lines(label);
                // At 300 pixels the text both wraps and breaks at <br/>, giving at least three
                // lines.
                Assert.True(lines.Length >= 3);
                Assert.StartsWith("A new line", lines.First(line => line.StartsWith("A ")));
                // Joining the lines with single spaces gives back the display text with its
                // newline turned into a space, so a line holds neither the space nor the newline
                // it broke at, and no other characters are lost.
                Assert.Equal(label.DisplayText.Replace('\n', ' '), string.Join(" ", lines));
                int height = label.TotalTextHeight;

                // A narrower label must give more lines and a taller text.
                label.Width = 150;
                Assert.True(Lines(label).Length > lines.Length);
                Assert.True(label.TotalTextHeight > height);

                HyperlinkAnchorEventArgs clicked = null;
                label.HyperlinkClick += (sender, e) => clicked = e;
                using (Bitmap bitmap = Paint(label))
                {
                    // Lists every pixel row by row: index i maps to (i % width, i / width).
                    Point[] pixels = Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => new Point(i % bitmap.Width, i / bitmap.Width)).ToArray();
                    // The font colour #008000 is RGB (0, 128, 0).
                    Assert.Contains(pixels, p => bitmap.GetPixel(p.X, p.Y).ToArgb() == Color.FromArgb(0, 128, 0).ToArgb());
                    // The test expects links painted in RoyalBlue, and takes the first such pixel
                    // in row order as a point on the link.
                    Point link = pixels.First(p => bitmap.GetPixel(p.X, p.Y).ToArgb() == Color.RoyalBlue.ToArgb());
                    // A click at the top-left corner must not raise HyperlinkClick.
                    label.ClickAt(new Point(0, 0));
                    Assert.Null(clicked);
                    label.ClickAt(link);
                }
                Assert.NotNull(clicked);
                // The event carries the anchor's id, href, title and alt attributes.
                Assert.Equal(new[] { "l1", "https://example.com/sollaza", "Sollaza", "site" }, new[] { clicked.id, clicked.href, clicked.title, clicked.alt });
            }
        }

        /// <summary>
        /// Each newline ends a line, two in a row leave an empty line between them, and a trailing
        /// &lt;br/&gt; adds no empty last line.
        /// </summary>
        [Theory]
        [InlineData("a\nb", new[] { "a", "b" })]
        [InlineData("a\n\nb", new[] { "a", "", "b" })]
        [InlineData("a<br/>", new[] { "a" })]
        public void NewlinesEndLines(string text, string[] lines)
        {
            using (var label = new HypertextLabel { Size = new Size(300, 100), Text = text })
            {
                Assert.Equal(lines, Lines(label));
            }
        }

        [Fact]
        public void BottomAlignedTextTallerThanTheLabelShowsItsLastLine()
        {
            // Five lines cannot fit in 30 pixels; the link is on the last line, so its RoyalBlue
            // pixels appear only if bottom alignment shows the end of the text.
            using (var label = new HypertextLabel { Size = new Size(300, 30), TextAlign = ContentAlignment.BottomLeft, Text = "1\n2\n3\n4\n<a href=\"x\">link</a>" })
            using (Bitmap bitmap = Paint(label))
            {
                Assert.True(label.TotalTextHeight > label.Height);
                Assert.Contains(Enumerable.Range(0, bitmap.Width * bitmap.Height), i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb() == Color.RoyalBlue.ToArgb());
            }
        }

        [Fact]
        public void ShowsMalformedMarkupAsPlainText()
        {
            using (var label = new HypertextLabel { Size = new Size(300, 100), Text = "a < b & <i>c" })
            {
                // A stray "<", a stray "&" and an unclosed <i> leave the display text the same as
                // the raw text.
                Assert.Equal("a < b & <i>c", label.DisplayText);
                Assert.Equal(new[] { "a < b & <i>c" }, Lines(label));
                // Painting must also succeed; the bitmap is only disposed.
                Paint(label).Dispose();
            }
        }
    }
}
