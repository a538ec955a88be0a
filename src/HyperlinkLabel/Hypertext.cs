/*
 * Turns a snippet of HTML-like markup into styled display fragments by loading it as XML and
 * walking the node tree recursively. An HtmlStatistics object carries the nesting state:
 * formatting tags raise counters or push stack entries before their children are visited, and undo
 * them afterwards. Each text node or br becomes a HypertextDisplayFragment whose offset points
 * into the concatenated DisplayText. If any exception occurs, the whole input becomes one unstyled
 * fragment. Dispose releases the fonts held by the fragments.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Sollaza.Controls
{
    /// <summary>A collection of HypertextDisplayFragment objects, parsed from hypertext.</summary>
    internal class Hypertext : IDisposable
    {
        public readonly HypertextDisplayFragmentCollection DisplayFragments = new HypertextDisplayFragmentCollection();
        public string DisplayText = string.Empty;
        public int NumberOfLinks { get; private set; }

        public static Hypertext Parse(string html, Font baseFont) {
            return new Hypertext(html, baseFont);
        }

        private Hypertext(string html, Font baseFont) {
            try {
                DisplayText = string.Empty;
                var document = new XmlDocument();
                document.PreserveWhitespace = true;
                // Wrapping the input in an html element gives XML the single root it needs, so
                // several top-level tags or bare text can be loaded. PreserveWhitespace keeps the
                // spaces between tags as nodes, so they appear in the display text.
                document.LoadXml("<html>" + html + "</html>");
                var htmlStatistics = new HtmlStatistics(baseFont);
                ParseNodes(document.ChildNodes, htmlStatistics);
            }
            catch {
                // Use what ever we've got.
                DisplayText = html;
                // The catch in ParseNodes has already cleared the fragment list and reset
                // NumberOfLinks. The raw markup, tags included, is therefore the only fragment,
                // covering offsets 0 to html.Length.
                DisplayFragments.Add(new HypertextDisplayFragment(false, html, 0, html.Length, new HtmlStatistics(baseFont)));
            }
        }

        private void ParseNodes(XmlNodeList htmlNodes, HtmlStatistics htmlStatistics) {
            try {
                foreach (XmlNode node in htmlNodes) {
                    // Only nodes with children push and pop style. A text node has no children and
                    // falls through to the else branches. An empty element such as <b/> or <a></a>
                    // yields no text and does not count as a link.
                    if (node.ChildNodes.Count > 0) {
                        switch (node.Name) {
                            case "b":
                            case "strong":
                                ++htmlStatistics.BoldCount;
                                break;
                            case "i":
                            case "em":
                                ++htmlStatistics.ItalicCount;
                                break;
                            case "tt":
                                ++htmlStatistics.TtCount;
                                break;
                            case "u":
                                ++htmlStatistics.UnderlineCount;
                                break;
                            case "a":
                                ++htmlStatistics.AnchorCount;
                                // Link text defaults to RoyalBlue, though a font color inside the
                                // anchor still wins because it is pushed later. The four anchor
                                // stacks are pushed and popped together, so their tops always
                                // describe the innermost anchor.
                                htmlStatistics.ForeColorStack.Push(Color.FromKnownColor(KnownColor.RoyalBlue));
                                htmlStatistics.AnchorTitleStack.Push(((XmlElement)node).GetAttribute("title"));
                                htmlStatistics.AnchorAltStack.Push(((XmlElement)node).GetAttribute("alt"));
                                htmlStatistics.AnchorHRefStack.Push(((XmlElement)node).GetAttribute("href"));
                                htmlStatistics.AnchorIdStack.Push(((XmlElement)node).GetAttribute("id"));
                                break;
                            case "font":
                                if (!string.IsNullOrEmpty(((XmlElement)node).GetAttribute("size"))) {
                                    // int.Parse throws on a non-numeric size. That exception
                                    // reaches the constructor's catch, which replaces the whole
                                    // result with the plain-text fallback.
                                    htmlStatistics.FontSizeStack.Push(int.Parse(((XmlElement)node).GetAttribute("size")));
                                }
                                if (!string.IsNullOrEmpty(((XmlElement)node).GetAttribute("face"))) {
                                    htmlStatistics.FontFaceStack.Push(((XmlElement)node).GetAttribute("face"));
                                }
                                if (!string.IsNullOrEmpty(((XmlElement)node).GetAttribute("color"))) {
                                    htmlStatistics.ForeColorStack.Push(ParseColor(((XmlElement)node).GetAttribute("color")));
                                }
                                break;
                            case "big":
                                htmlStatistics.FontSizeStack.Push(HtmlStatistics.DefaultFontSize + 1);
                                break;
                            case "small":
                                htmlStatistics.FontSizeStack.Push(HtmlStatistics.DefaultFontSize - 1);
                                break;
                        }
                        // Recursing between the push and the pop means every descendant's fragment
                        // sees this element's style. The pop switch repeats the same attribute
                        // checks as the push switch, which keeps the stacks balanced.
                        ParseNodes(node.ChildNodes, htmlStatistics);
                        switch (node.Name) {
                            case "b":
                            case "strong":
                                --htmlStatistics.BoldCount;
                                break;
                            case "i":
                            case "em":
                                --htmlStatistics.ItalicCount;
                                break;
                            case "tt":
                                --htmlStatistics.TtCount;
                                break;
                            case "u":
                                --htmlStatistics.UnderlineCount;
                                break;
                            case "a":
                                // Links are counted after their content is parsed, so a parse
                                // failure inside an anchor leaves it uncounted.
                                ++NumberOfLinks;
                                --htmlStatistics.AnchorCount;
                                htmlStatistics.ForeColorStack.Pop();
                                htmlStatistics.AnchorTitleStack.Pop();
                                htmlStatistics.AnchorAltStack.Pop();
                                htmlStatistics.AnchorHRefStack.Pop();
                                htmlStatistics.AnchorIdStack.Pop();
                                break;
                            case "font":
                                if (!string.IsNullOrEmpty(((XmlElement)node).GetAttribute("size"))) {
                                    htmlStatistics.FontSizeStack.Pop();
                                }
                                if (!string.IsNullOrEmpty(((XmlElement)node).GetAttribute("face"))) {
                                    htmlStatistics.FontFaceStack.Pop();
                                }
                                if (!string.IsNullOrEmpty(((XmlElement)node).GetAttribute("color"))) {
                                    htmlStatistics.ForeColorStack.Pop();
                                }
                                break;
                            case "big":
                            case "small":
                                htmlStatistics.FontSizeStack.Pop();
                                break;
                        }
                    } else if (node.Name == "br") {
                        string text = "\n";
                        // Each fragment's offset is the DisplayText length before appending, so
                        // offsets run contiguously. For example, "ab<br/>c" gives fragments at 0
                        // (length 2), 2 (length 1) and 3 (length 1).
                        DisplayFragments.Add(new HypertextDisplayFragment(htmlStatistics.AnchorCount != 0, text, DisplayText.Length, text.Length, htmlStatistics));
                        DisplayText += text;
                    } else {
                        string text = node.InnerText;
                        if (text.Length > 0) {
                            DisplayFragments.Add(new HypertextDisplayFragment(htmlStatistics.AnchorCount != 0, text, DisplayText.Length, text.Length, htmlStatistics));
                            DisplayText += text;
                        }
                    }
                }
            }
            catch {
                // Clearing the results and rethrowing at every recursion level leaves the
                // constructor's fallback to start from an empty fragment list.
                NumberOfLinks = 0;
                DisplayFragments.Clear();
                throw;
            }
        }

        private static Color ParseColor(string colorString) {
            if (colorString.StartsWith("#")) {
                // The hex digits after '#' are parsed into an int, and the alpha is forced to 255.
                // For example, "#FF0000" parses to 0x00FF0000, which has zero alpha, and becomes
                // opaque red.
                return Color.FromArgb(255, Color.FromArgb(int.Parse(colorString.Substring(1), NumberStyles.HexNumber)));
            } else {
                return Color.FromName(colorString);
            }
        }

        /// <summary>
        /// Each fragment owns the Font it created, so disposing the Hypertext releases all of them.
        /// </summary>
        public void Dispose() {
            foreach (var fragment in DisplayFragments) {
                fragment.Dispose();
            }
        }
    }
}
