using System;

namespace Sollaza.Controls
{
    /// <summary>An event class for anchor hyperlinks inside a hypertext display.</summary> 
    public class HyperlinkAnchorEventArgs : EventArgs
    {
        /// <summary>The anchor's ID.</summary> 
        public string id { get; private set; }
        /// <summary>The anchor's href attribute.</summary> 
        public string href { get; private set; }
        /// <summary>The anchor's title attribute.</summary> 
        public string title { get; private set; }
        /// <summary>The anchor's alt attribute.</summary> 
        public string alt { get; private set; }

        internal HyperlinkAnchorEventArgs(string id, string href, string title, string alt) {
            this.id = id;
            this.href = href;
            this.title = title;
            this.alt = alt;
        }
    }
}
