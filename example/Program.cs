/*
 * Builds one demo form with a main-instruction label, a hypertext label and a command button, then
 * runs its message loop. A clicked link's href is written to the console, and the button opens a
 * task dialog owned by the form. That dialog's timer callback advances its progress bar and, once
 * the bar reaches 100, presses the Copy button itself. The button, radio button and verification
 * choices are then written to the console.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sollaza.Controls.Example
{
    /// <summary>One form with the controls of Sollaza.Controls.</summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Visual styles are turned on before any control is created so that the controls draw
            // with them.
            Application.EnableVisualStyles();
            var form = new Form { Text = "Sollaza.Controls", ClientSize = new Size(420, 260) };

            var mainInstruction = new MainInstructionLabel { Text = "Sollaza.Controls", Location = new Point(12, 12), Size = new Size(396, 28) };
            // Replaces the label's font with a 12-point font of the form's family.
            mainInstruction.Font = new Font(form.Font.FontFamily, 12);

            var hypertextLabel = new HypertextLabel { Location = new Point(12, 48), Size = new Size(396, 90) };
            hypertextLabel.Text = "This label shows <b>bold</b>, <i>italic</i> and <font color=\"#008000\">green</font> text, wrapped at word boundaries within its width.<br/>A new line, and a <a href=\"https://example.com/sollaza\">link</a> to click.";
            hypertextLabel.HyperlinkClick += (sender, e) => Console.WriteLine("HyperlinkClick: " + e.href);

            var commandButton = new CommandButton { Location = new Point(12, 150), Size = new Size(396, 64) };
            commandButton.Text = "Show a task dialog";
            commandButton.Description = "Custom buttons, radio buttons and a progress bar";
            commandButton.Image = SystemIcons.Information.ToBitmap();
            commandButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            commandButton.TextAlign = ContentAlignment.MiddleLeft;
            commandButton.GhostUnlessHovered = true;
            commandButton.Click += (sender, e) => ShowTaskDialog(form);

            form.Controls.AddRange(new Control[] { mainInstruction, hypertextLabel, commandButton });
            Application.Run(form);
        }

        static void ShowTaskDialog(IWin32Window owner)
        {
            var taskDialog = new TaskDialog
            {
                WindowTitle = "Sollaza.Controls",
                MainInstruction = "Copy the files?",
                Content = "The progress bar fills while the dialog is open.",
                ExpandedInformation = "3 files, 12 MB.",
                ExpandedControlText = "Hide details",
                CollapsedControlText = "Show details",
                Footer = "Nothing is copied in this example.",
                FooterIcon = TaskDialog.CommonIconTypes.Information,
                MainIcon = TaskDialog.CommonIconTypes.Shield,
                VerificationText = "Do not ask again",
                Buttons = new[] { new TaskDialog.TaskDialogButton(101, "Copy"), new TaskDialog.TaskDialogButton(102, "Skip") },
                RadioButtons = new[] { new TaskDialog.TaskDialogButton(201, "Keep both files"), new TaskDialog.TaskDialogButton(202, "Replace the file") },
                CommonButtons = TaskDialog.TaskDialogCommonButtons.Cancel,
                Flags = TaskDialog.TaskDialogFlags.ShowProgressBar | TaskDialog.TaskDialogFlags.CallbackTimer,
            };
            // The lambda captures this counter, so it keeps its value across Timer events.
            int progress = 0;
            taskDialog.Timer += (sender, e) =>
            {
                // Each tick adds 20, so the bar reads 20, 40, 60, 80 and then 100 on the fifth
                // tick.
                progress += 20;
                e.Window.SetProgressBarPosition(progress);
                if (progress >= 100)
                {
                    // Presses the custom button with ID 101 ("Copy") once the bar is full.
                    e.Window.ClickButton(101);
                }
            };
            TaskDialogResult result = taskDialog.Show(owner);
            // The result holds the ID of the chosen button and radio button, such as 101 and 201.
            Console.WriteLine("TaskDialogResult: button {0}, radio button {1}, verification {2}", result.SelectedButtonID, result.SelectedRadioButtonID, result.VerificationFlagChecked);
        }
    }
}
