using System.Security.Permissions;
using System.Windows.Forms;

namespace Sollaza.Controls
{
    public class TaskDialogResult
    {
        public readonly int SelectedButtonID;
        public readonly int SelectedRadioButtonID;
        public readonly bool VerificationFlagChecked;

        internal TaskDialogResult(int selectedButtonID, int selectedRadioButtonID, bool verificationFlagChecked)
        {
            this.SelectedButtonID = selectedButtonID;
            this.SelectedRadioButtonID = selectedRadioButtonID;
            this.VerificationFlagChecked = verificationFlagChecked;
        }
    }
}
