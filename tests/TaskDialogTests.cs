/*
 * Drives TaskDialog with scripted clicks: Show puts a space-separated list of actions (button=,
 * radio=, verification, hyperlink=, expando, help) into the SOLLAZA_TASKDIALOG_INPUT environment
 * variable and then calls TaskDialog.Show, and Dispose clears the variable after each test.
 * CreateTaskDialog builds a dialog with every text part, two custom buttons, two radio buttons and
 * Cancel, and records each event it raises in _events. Tests can then assert the exact order of
 * events as well as the result. The tests cover the timer and progress bar, cancelling a button
 * click, the hyperlink, expando and help events, and navigating to a new page.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Sollaza.Controls.Tests
{
    // Run through the stand-in of stubs/, which takes the user's clicks from SOLLAZA_TASKDIALOG_INPUT.
    public class TaskDialogTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so the list starts empty every
        /// time.
        /// </summary>
        private readonly List<string> _events = new List<string>();

        /// <summary>
        /// xUnit calls this after each test, so one test's input cannot reach the next through the
        /// process environment.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SOLLAZA_TASKDIALOG_INPUT", null);
        }

        private static TaskDialogResult Show(TaskDialog taskDialog, string input)
        {
            // The input is set before Show is called, because the dialog runs and closes within
            // that call and returns its result from it.
            Environment.SetEnvironmentVariable("SOLLAZA_TASKDIALOG_INPUT", input);
            return taskDialog.Show();
        }

        private TaskDialog CreateTaskDialog()
        {
            var taskDialog = new TaskDialog
            {
                WindowTitle = "Title",
                MainInstruction = "Copy the files?",
                Content = "Content",
                ExpandedInformation = "Details",
                Footer = "Footer",
                VerificationText = "Do not ask again",
                Buttons = new[] { new TaskDialog.TaskDialogButton(101, "Copy"), new TaskDialog.TaskDialogButton(102, "Skip") },
                RadioButtons = new[] { new TaskDialog.TaskDialogButton(201, "Keep"), new TaskDialog.TaskDialogButton(202, "Replace") },
                CommonButtons = TaskDialog.TaskDialogCommonButtons.Cancel,
            };
            // Each handler records its event's name, with the button ID or checked state where the
            // event carries one.
            taskDialog.DialogConstructed += (sender, e) => _events.Add("DialogConstructed");
            taskDialog.Created += (sender, e) => _events.Add("Created");
            taskDialog.Destroyed += (sender, e) => _events.Add("Destroyed");
            taskDialog.ButtonClick += (sender, e) => _events.Add("ButtonClick " + e.ButtonID);
            taskDialog.RadioButtonClick += (sender, e) => _events.Add("RadioButtonClick " + e.ButtonID);
            taskDialog.VerificationClick += (sender, e) => _events.Add("VerificationClick " + e.IsChecked);
            return taskDialog;
        }

        [Fact]
        public void TimerAdvancesTheProgressBarUntilItsHandlerClicksAButton()
        {
            TaskDialog taskDialog = CreateTaskDialog();
            // CallbackTimer makes the dialog raise Timer, and ShowProgressBar gives
            // SetProgressBarPosition a bar to move.
            taskDialog.Flags = TaskDialog.TaskDialogFlags.ShowProgressBar | TaskDialog.TaskDialogFlags.CallbackTimer;
            int progress = 0;
            // Four ticks raise progress by 25 each to 100; the fourth tick clicks button 102,
            // which closes the dialog, so progress stops at exactly 100.
            taskDialog.Timer += (sender, e) =>
            {
                progress += 25;
                e.Window.SetProgressBarPosition(progress);
                if (progress >= 100)
                {
                    e.Window.ClickButton(102);
                }
            };

            // The radio choice and the verification check come from the input; the button click
            // comes from the timer handler.
            TaskDialogResult result = Show(taskDialog, "radio=202 verification");

            Assert.Equal(100, progress);
            Assert.Equal(new[] { 102, 202 }, new[] { result.SelectedButtonID, result.SelectedRadioButtonID });
            Assert.True(result.VerificationFlagChecked);
            // Timer ticks are not recorded, and the input's radio and verification clicks come
            // before the handler's button click.
            Assert.Equal(new[] { "DialogConstructed", "Created", "RadioButtonClick 202", "VerificationClick True", "ButtonClick 102", "Destroyed" }, _events);
        }

        [Fact]
        public void CancelInButtonClickKeepsTheDialogOpen()
        {
            TaskDialog taskDialog = CreateTaskDialog();
            // Cancelling the click on 101 keeps the dialog open; the input's later click on 102 is
            // not cancelled and closes it. Both clicks are still recorded.
            taskDialog.ButtonClick += (sender, e) => e.Cancel = e.ButtonID == 101;

            TaskDialogResult result = Show(taskDialog, "button=101 button=102");

            Assert.Equal(102, result.SelectedButtonID);
            // No radio was clicked, so the first radio button, 201, remains selected.
            Assert.Equal(201, result.SelectedRadioButtonID);
            Assert.False(result.VerificationFlagChecked);
            Assert.Equal(new[] { "DialogConstructed", "Created", "ButtonClick 101", "ButtonClick 102", "Destroyed" }, _events);
        }

        [Fact]
        public void RaisesHyperlinkExpandoAndHelpClicks()
        {
            TaskDialog taskDialog = CreateTaskDialog();
            // EnableHyperlinks is what lets the dialog raise HyperlinkClick.
            taskDialog.Flags = TaskDialog.TaskDialogFlags.EnableHyperlinks;
            taskDialog.HyperlinkClick += (sender, e) => _events.Add("HyperlinkClick " + e.HRef);
            taskDialog.ExpandoButtonClick += (sender, e) => _events.Add("ExpandoButtonClick " + e.IsExpanded);
            taskDialog.Help += (sender, e) => _events.Add("Help");

            // The href holds a non-ASCII character, so the check also covers that it arrives
            // unchanged.
            TaskDialogResult result = Show(taskDialog, "hyperlink=https://example.com/\u00E9 expando help");

            // With no button in the input, the result is 101, the first custom button.
            Assert.Equal(101, result.SelectedButtonID);
            // GetRange(2, 3) skips DialogConstructed and Created and takes the three events the
            // input caused, in input order.
            Assert.Equal(new[] { "HyperlinkClick https://example.com/\u00E9", "ExpandoButtonClick True", "Help" }, _events.GetRange(2, 3));
        }

        [Fact]
        public void NavigatePageShowsTheNewPage()
        {
            TaskDialog taskDialog = CreateTaskDialog();
            // The new page has only the button 301 and starts with the verification box checked.
            var page = new TaskDialog
            {
                MainInstruction = "Copying",
                Buttons = new[] { new TaskDialog.TaskDialogButton(301, "Close") },
                Flags = TaskDialog.TaskDialogFlags.VerificationFlagChecked,
            };
            page.Navigated += (sender, e) => _events.Add("Navigated");
            page.Destroyed += (sender, e) => _events.Add("Destroyed on the new page");
            // Cancelling the click keeps the dialog from closing on 101, so that NavigatePage can
            // replace its content.
            taskDialog.ButtonClick += (sender, e) =>
            {
                e.Cancel = true;
                e.Window.NavigatePage(page);
                // The dialog calls the new page's callback after this; it must outlive a collection.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            };

            TaskDialogResult result = Show(taskDialog, "button=101");

            // The result comes from the new page: its button 301, no radio selection (0) and the
            // verification flag it started with.
            Assert.Equal(new[] { 301, 0 }, new[] { result.SelectedButtonID, result.SelectedRadioButtonID });
            Assert.True(result.VerificationFlagChecked);
            // Only the new page's Destroyed handler runs; the first dialog's handler records
            // nothing, and no other event of the first dialog follows the navigation.
            Assert.Equal(new[] { "DialogConstructed", "Created", "ButtonClick 101", "Navigated", "Destroyed on the new page" }, _events);
        }
    }
}
