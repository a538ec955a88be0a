/*
 * A WinForms label whose text color is set from ThemeManager when constructed.
 */
namespace Sollaza.Controls {
	public class MainInstructionLabel : System.Windows.Forms.Label {
		public MainInstructionLabel() {
			this.ForeColor = ThemeManager.GetMainInstructionColor();
		}
	}
}
