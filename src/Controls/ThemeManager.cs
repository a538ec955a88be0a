using System.Drawing;
using System.Windows.Forms.VisualStyles;

namespace Sollaza.Controls
{
    /// <summary>Reads colours of the current visual style.</summary>
    public static class ThemeManager
    {
        private const int TEXT_MAININSTRUCTION = 1;

        /// <summary>Returns the text colour of the current visual style's main instructions (TEXTSTYLE, TEXT_MAININSTRUCTION),
        /// or the dark blue that Windows uses for them where the style defines none.</summary>
        public static Color GetMainInstructionColor()
        {
            var element = VisualStyleElement.CreateElement("TEXTSTYLE", TEXT_MAININSTRUCTION, 0);
            if (VisualStyleRenderer.IsSupported && VisualStyleRenderer.IsElementDefined(element))
            {
                var renderer = new VisualStyleRenderer(element);
                Color color = renderer.GetColor(ColorProperty.TextColor);
                if (renderer.LastHResult == 0)
                {
                    return color;
                }
            }
            return Color.FromArgb(0, 51, 153);
        }
    }
}
