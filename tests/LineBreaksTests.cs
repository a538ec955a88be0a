using System.Text;
using Xunit;

namespace Sollaza.Controls.Tests
{
    public class LineBreaksTests
    {
        // The text with '|' after each character that a line may break after, and '!' after each one that ends a line.
        private static string Mark(string text)
        {
            // One action per character, describing a break after that character.
            LineBreaks.BreakActions[] breaks = LineBreaks.GetBreaks(text);
            Assert.Equal(text.Length, breaks.Length);
            var marked = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                marked.Append(text[i]);
                // Any other action adds no mark.
                switch (breaks[i])
                {
                    case LineBreaks.BreakActions.ExplicitBreak: marked.Append('!'); break;
                    case LineBreaks.BreakActions.DirectBreak:
                    case LineBreaks.BreakActions.IndirectBreak:
                    case LineBreaks.BreakActions.CombiningIndirectBreak: marked.Append('|'); break;
                }
            }
            return marked.ToString();
        }

        /// <summary>
        /// The end of the text always counts as a mandatory break, so every non-empty expectation
        /// ends with '!'.
        /// </summary>
        [Theory]
        [InlineData("two  words", "two  |words!")]                     // after the last of the spaces
        [InlineData("well-known", "well-|known!")]                     // after a hyphen
        [InlineData("\u6F22\u5B57", "\u6F22|\u5B57!")]                  // between ideographs
        [InlineData("f(x) (y).", "f(x) |(y).!")]                       // never after "(" nor before ")" or "."
        [InlineData("$1,000.50 off", "$1,000.50 |off!")]               // numbers with their prefix and separators
        [InlineData("a\u00A0b c", "a\u00A0b |c!")]                     // no break at a no-break space
        [InlineData("e\u0301 x", "e\u0301 |x!")]                       // no break before a combining mark
        [InlineData("said \"hi\" ok", "said |\"hi\" |ok!")]            // quotation marks stay with their words
        public void BreaksWhereTheRulesAllow(string text, string marked)
        {
            Assert.Equal(marked, Mark(text));
        }

        /// <summary>
        /// The mandatory break falls on the character before the newline, and on '\r' in "\r\n". A
        /// trailing newline itself gets no mark, and empty text gives no actions.
        /// </summary>
        [Theory]
        [InlineData("a\nb", "a!\nb!")]
        [InlineData("a\n\nb", "a!\n!\nb!")]
        [InlineData("a\r\nb", "a\r!\nb!")]
        [InlineData("a\n", "a!\n")]
        [InlineData("", "")]
        public void MandatoryBreaksStandBeforeTheNewline(string text, string marked)
        {
            Assert.Equal(marked, Mark(text));
        }
    }
}
