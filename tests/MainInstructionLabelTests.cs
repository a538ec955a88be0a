using System.Drawing;
using Xunit;

namespace Sollaza.Controls.Tests
{
    public class MainInstructionLabelTests
    {
        [Fact]
        public void TakesTheMainInstructionColourOfTheTheme()
        {
            using (var label = new MainInstructionLabel())
            {
                // Color equality also compares the name and known-colour state, not just ARGB, so
                // this is stricter than the check below.
                Assert.Equal(ThemeManager.GetMainInstructionColor(), label.ForeColor);
                // Under Mono no visual style defines TEXTSTYLE, so it is the dark blue that Windows uses.
                Assert.Equal(Color.FromArgb(0, 51, 153).ToArgb(), label.ForeColor.ToArgb());
            }
        }
    }
}
