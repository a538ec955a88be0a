/*
 * Checks by pixels how CommandButton lays out and repaints its content: each test paints the
 * control into a bitmap with DrawToBitmap, then compares bitmaps or takes the bounding box of the
 * pixels that match. Difference finds one piece of content by painting the button with it,
 * removing it, painting again and putting it back, so the box covers only the pixels that piece
 * changed. The layout test checks the image, text and description positions against each other
 * under two TextImageRelation and TextAlign settings. The other tests check that setting Image
 * invalidates the button, and that GhostUnlessHovered changes the painting while the cursor is
 * away but not while it is over the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Sollaza.Controls.Tests
{
    public class CommandButtonTests
    {
        /// <summary>
        /// Returns a new bitmap the size of the control, which the caller owns and must dispose.
        /// </summary>
        private static Bitmap Paint(Control control)
        {
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        // The smallest rectangle that holds the pixels that match.
        private static Rectangle Bounds(Bitmap bitmap, Func<int, int, bool> match)
        {
            // left and top start at int.MaxValue and right and bottom at -1, so the first match
            // sets all four; right still being -1 afterwards means nothing matched.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    if (match(x, y))
                    {
                        left = Math.Min(left, x);
                        top = Math.Min(top, y);
                        right = Math.Max(right, x);
                        bottom = Math.Max(bottom, y);
                    }
                }
            }
            // right and bottom are inclusive pixel coordinates, so one is added for FromLTRB's
            // exclusive edges: a single match at (3, 5) gives a 1×1 rectangle at (3, 5).
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        // Where the text was painted: the pixels that differ between the button with and without it.
        private static Rectangle Difference(CommandButton button, Action remove, Action restore)
        {
            using (Bitmap with = Paint(button))
            {
                // The removal comes after the first bitmap is taken, and restore runs before the
                // comparison, so the button ends in the state it started in.
                remove();
                using (Bitmap without = Paint(button))
                {
                    restore();
                    // Bounds runs the lambda before either using block ends, so both bitmaps are
                    // still open while it reads them.
                    return Bounds(with, (x, y) => with.GetPixel(x, y) != without.GetPixel(x, y));
                }
            }
        }

        [Fact]
        public void PaintsTextDescriptionAndImageWhereTextAlignAndTextImageRelationPutThem()
        {
            // A solid red image lets its pixels be found by colour, provided nothing else on the
            // button paints pure red.
            using (var image = new Bitmap(16, 16))
            using (var button = new CommandButton { Size = new Size(300, 60), Text = "Text", Description = "A longer description" })
            {
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(Color.Red);
                }
                button.Image = image;
                button.TextImageRelation = TextImageRelation.ImageBeforeText;
                button.TextAlign = ContentAlignment.TopLeft;

                Rectangle imageBounds;
                using (Bitmap painted = Paint(button))
                {
                    // ToArgb compares only the colour value; GetPixel returns unnamed colours,
                    // which == would not match against the named Color.Red.
                    imageBounds = Bounds(painted, (x, y) => painted.GetPixel(x, y).ToArgb() == Color.Red.ToArgb());
                }
                // With ImageBeforeText and TopLeft, the image is expected 8 pixels in from the top
                // and left edges.
                Assert.Equal(new Rectangle(8, 8, 16, 16), imageBounds);
                Rectangle description = Difference(button, () => button.Description = null, () => button.Description = "A longer description");
                // With the description gone, removing the text changes only the text's own pixels;
                // the next step after measuring puts the description back.
                button.Description = null;
                Rectangle text = Difference(button, () => button.Text = "", () => button.Text = "Text");
                button.Description = "A longer description";
                // Both the text and the description must start at least 4 pixels right of the
                // image.
                Assert.True(text.Left >= imageBounds.Right + 4 && description.Left >= imageBounds.Right + 4);
                // The text lies above the description; the one-pixel allowance lets their boxes
                // share a single row.
                Assert.True(text.Bottom <= description.Top + 1);

                button.TextImageRelation = TextImageRelation.TextBeforeImage;
                button.TextAlign = ContentAlignment.TopRight;
                using (Bitmap painted = Paint(button))
                {
                    imageBounds = Bounds(painted, (x, y) => painted.GetPixel(x, y).ToArgb() == Color.Red.ToArgb());
                }
                // Mirrored: with TopRight and TextBeforeImage the image sits 8 pixels in from the
                // right edge, at x = 300 − 8 − 16 = 276.
                Assert.Equal(new Rectangle(300 - 8 - 16, 8, 16, 16), imageBounds);
                text = Difference(button, () => button.Text = "", () => button.Text = "Text");
                // The text must end at least 4 pixels left of the image.
                Assert.True(text.Right <= imageBounds.Left - 4);
            }
        }

        [Fact]
        public void SettingTheImageRepaintsTheButton()
        {
            using (var image = new Bitmap(16, 16))
            using (var button = new CommandButton())
            {
                // Invalidated is raised only once the control has a handle, so without
                // CreateControl the assertion would fail whatever setting Image did.
                button.CreateControl();
                bool invalidated = false;
                button.Invalidated += (sender, e) => invalidated = true;
                button.Image = image;
                Assert.True(invalidated);
            }
        }

        [Fact]
        public void GhostsUnlessTheCursorIsOverIt()
        {
            // The form is placed at a fixed screen position, so PointToScreen gives points the
            // cursor can actually be moved to.
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(200, 100) })
            using (var button = new CommandButton { Location = new Point(10, 10), Size = new Size(150, 50), Text = "Text" })
            {
                form.Controls.Add(button);
                form.Show();
                // Lets the shown form handle its pending messages before the cursor moves and the
                // button is painted.
                Application.DoEvents();
                // (400, 400) in button coordinates lies outside the 150×50 button, so the cursor
                // is away from it.
                Cursor.Position = button.PointToScreen(new Point(400, 400));
                using (Bitmap plain = Paint(button))
                {
                    button.GhostUnlessHovered = true;
                    using (Bitmap ghosted = Paint(button))
                    {
                        // Turning on ghosting while the cursor is away must change at least one
                        // pixel.
                        Assert.NotEqual(Rectangle.Empty, Bounds(plain, (x, y) => plain.GetPixel(x, y) != ghosted.GetPixel(x, y)));
                    }
                    // (75, 25) is the centre of the 150×50 button.
                    Cursor.Position = button.PointToScreen(new Point(75, 25));
                    using (Bitmap hovered = Paint(button))
                    {
                        // With the cursor over it, the button must paint exactly as it did before
                        // ghosting was turned on.
                        Assert.Equal(Rectangle.Empty, Bounds(plain, (x, y) => plain.GetPixel(x, y) != hovered.GetPixel(x, y)));
                    }
                }
            }
        }
    }
}
