using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Sollaza.Controls
{
    /// <summary>
    /// The three values TaskDialogIndirect returns: the clicked button's ID, the selected radio
    /// button's ID and the verification checkbox state.
    /// </summary>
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

	/// <summary>
	/// Shows a Windows task dialog through comctl32's TaskDialogIndirect.
	/// </summary>
	public class TaskDialog
	{
		/// <summary>
		/// The icons that Windows provides for task dialogs.
		/// </summary>
		public enum CommonIconTypes
		{
			/// <summary>
			/// These go into the icon fields with the TDF_USE_HICON flags clear, so Windows reads
			/// them as resource IDs of its built-in icons. None passes zero, which shows no icon.
			/// </summary>
			None = 0,
			Warning = 0xFFFF,
			Error = 0xFFFE,
			Information = 0xFFFD,
			Shield = 0xFFFC,
		}

		/// <summary>
		/// The buttons that Windows provides for task dialogs.
		/// </summary>
		[Flags]
		public enum TaskDialogCommonButtons
		{
			/// <summary>
			/// These are combined into dwCommonButtons. When clicked, they report standard dialog
			/// IDs such as IDOK, which match the values of DialogResult.
			/// </summary>
			None = 0,
			Ok = 0x01,
			Yes = 0x02,
			No = 0x04,
			Cancel = 0x08,
			Retry = 0x10,
			Close = 0x20,
		}

		/// <summary>
		/// The options of a task dialog (Windows' TDF_ flags).
		/// </summary>
		[Flags]
		public enum TaskDialogFlags
		{
			/// <summary>
			/// Passed to dwFlags unchanged. The two icon-handle flags are absent because
			/// CreateTASKDIALOGCONFIG sets them from the custom icons.
			/// </summary>
			None = 0,
			EnableHyperlinks = 0x0001,
			AllowDialogCancellation = 0x0008,
			UseCommandLinks = 0x0010,
			ExpandFooterArea = 0x0040,
			ExpandedByDefault = 0x0080,
			VerificationFlagChecked = 0x0100,
			ShowProgressBar = 0x0200,
			ShowMarqueeProgressBar = 0x0400,
			CallbackTimer = 0x0800,
			PositionRelativeToWindow = 0x1000,
			RightToLeftLayout = 0x2000,
			NoDefaultRadioButton = 0x4000,
			CanBeMinimized = 0x8000,
		}

		/// <summary>
		/// A custom button or radio button: its ID and its text.
		/// </summary>
		public struct TaskDialogButton
		{
			public int ButtonID;
			public string ButtonText;

			public TaskDialogButton(int buttonID, string buttonText)
			{
				ButtonID = buttonID;
				ButtonText = buttonText;
			}
		}

		public string WindowTitle { get; set; }
		public string MainInstruction { get; set; }
		public string Content { get; set; }
		public string ExpandedInformation { get; set; }
		public string ExpandedControlText { get; set; }
		public string CollapsedControlText { get; set; }
		public string Footer { get; set; }
		public string VerificationText { get; set; }
		public CommonIconTypes MainIcon { get; set; }
		/// <summary>
		/// Gets or sets an icon shown in place of <see cref="MainIcon"/>.
		/// </summary>
		public System.Drawing.Icon CustomMainIcon { get; set; }
		public CommonIconTypes FooterIcon { get; set; }
		/// <summary>
		/// Gets or sets an icon shown in place of <see cref="FooterIcon"/>.
		/// </summary>
		public System.Drawing.Icon CustomFooterIcon { get; set; }
		public TaskDialogCommonButtons CommonButtons { get; set; }
		public TaskDialogButton[] Buttons { get; set; }
		public TaskDialogButton[] RadioButtons { get; set; }
		public int DefaultButton { get; set; }
		public int DefaultRadioButton { get; set; }
		/// <summary>
		/// Gets or sets the width of the dialog in dialog units; 0 lets Windows choose it.
		/// </summary>
		public uint Width { get; set; }
		public TaskDialogFlags Flags { get; set; }

		public event EventHandler<TaskDialogEventArgs> Created;
		public event EventHandler<TaskDialogEventArgs> DialogConstructed;
		public event EventHandler<TaskDialogEventArgs> Navigated;
		public event EventHandler<TaskDialogEventArgs> Destroyed;
		public event EventHandler<TaskDialogEventArgs> Help;
		/// <summary>
		/// Raised when a button is clicked; set Cancel to keep the dialog open.
		/// </summary>
		public event EventHandler<TaskDialogButtonClickEventArgs> ButtonClick;
		public event EventHandler<TaskDialogButtonClickEventArgs> RadioButtonClick;
		public event EventHandler<TaskDialogHyperlinkClickEventArgs> HyperlinkClick;
		public event EventHandler<TaskDialogTimerEventArgs> Timer;
		public event EventHandler<TaskDialogVerificationClickEventArgs> VerificationClick;
		public event EventHandler<TaskDialogExpandoClickEventArgs> ExpandoButtonClick;

		/// <summary>
		/// Shows the task dialog and waits until it closes.
		/// </summary>
		public TaskDialogResult Show()
		{
			return Show(null);
		}

		/// <summary>
		/// Shows the task dialog, owned by the given window, and waits until it closes.
		/// </summary>
		public TaskDialogResult Show(IWin32Window owner)
		{
			// From here the config holds unmanaged button memory, which the finally block frees
			// whether the call returns or throws.
			TASKDIALOGCONFIG config = CreateTASKDIALOGCONFIG(owner);
			try
			{
				int buttonID;
				int radioButtonID;
				bool verificationFlagChecked;
				// A failing HRESULT is thrown as an exception. The function exists only in version
				// 6 of comctl32, so in a process without it the call throws
				// EntryPointNotFoundException.
				Marshal.ThrowExceptionForHR(TaskDialogIndirect(ref config, out buttonID, out radioButtonID, out verificationFlagChecked));
				return new TaskDialogResult(buttonID, radioButtonID, verificationFlagChecked);
			}
			finally
			{
				DestroyTASKDIALOGCONFIG(config);
			}
		}

		[DllImport("comctl32.dll", CharSet = CharSet.Unicode)]
		private static extern int TaskDialogIndirect([In] ref TASKDIALOGCONFIG pTaskConfig, out int pnButton, out int pnRadioButton, [MarshalAs(UnmanagedType.Bool)] out bool pfVerificationFlagChecked);

		/// <summary>
		/// Winapi is stdcall on 32-bit Windows, the convention the dialog uses to call back.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
		internal delegate int TaskDialogCallbackDelegate(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam, IntPtr lpRefData);

		/// <summary>
		/// Field order, types and Pack = 1 must mirror the native structure, which Windows declares
		/// with 1-byte packing. cbSize is taken from this layout, so a reordered or added field
		/// breaks every call. CharSet.Unicode makes the string fields marshal as UTF-16 for the
		/// duration of each call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
		internal struct TASKDIALOGCONFIG
		{
			public uint cbSize;
			public IntPtr hwndParent;
			public IntPtr hInstance;
			public int dwFlags;
			public int dwCommonButtons;
			public string pszWindowTitle;
			public IntPtr hMainIcon;
			public string pszMainInstruction;
			public string pszContent;
			public uint cButtons;
			public IntPtr pButtons;
			public int nDefaultButton;
			public uint cRadioButtons;
			public IntPtr pRadioButtons;
			public int nDefaultRadioButton;
			public string pszVerificationText;
			public string pszExpandedInformation;
			public string pszExpandedControlText;
			public string pszCollapsedControlText;
			public IntPtr hFooterIcon;
			public string pszFooter;
			/// <summary>
			/// This is marshaled as a function pointer. Show uses config again in its finally
			/// block, which keeps this delegate reachable for the whole blocking call while the
			/// dialog calls it.
			/// </summary>
			public TaskDialogCallbackDelegate pfCallback;
			public IntPtr lpCallbackData;
			public uint cxWidth;
		}

		/// <summary>
		/// These flags tell Windows to read hMainIcon and hFooterIcon as icon handles rather than
		/// resource IDs. They are set only when the matching custom icon is present.
		/// </summary>
		private const int TDF_USE_HICON_MAIN = 0x0002;
		private const int TDF_USE_HICON_FOOTER = 0x0004;
		// A TASKDIALOG_BUTTON, packed to 1 byte: the ID, then the text.
		private static readonly int ButtonSize = sizeof(int) + IntPtr.Size;

		/// <summary>
		/// Each call allocates button memory that DestroyTASKDIALOGCONFIG must free. The strings
		/// and the callback are marshaled by the runtime and need no freeing.
		/// </summary>
		internal TASKDIALOGCONFIG CreateTASKDIALOGCONFIG(IWin32Window owner)
		{
			TASKDIALOGCONFIG config = new TASKDIALOGCONFIG();
			config.cbSize = (uint)Marshal.SizeOf(typeof(TASKDIALOGCONFIG));
			config.hwndParent = owner == null ? IntPtr.Zero : owner.Handle;
			config.dwFlags = (int)Flags | (CustomMainIcon != null ? TDF_USE_HICON_MAIN : 0) | (CustomFooterIcon != null ? TDF_USE_HICON_FOOTER : 0);
			config.dwCommonButtons = (int)CommonButtons;
			config.pszWindowTitle = WindowTitle;
			// A custom icon takes precedence over MainIcon. Its handle is passed as is and must
			// stay valid while the dialog shows it.
			config.hMainIcon = CustomMainIcon != null ? CustomMainIcon.Handle : (IntPtr)MainIcon;
			config.pszMainInstruction = MainInstruction;
			config.pszContent = Content;
			// AllocateButtons writes the count straight into the config field, so the pointer and
			// the count always agree.
			config.pButtons = AllocateButtons(Buttons, out config.cButtons);
			config.nDefaultButton = DefaultButton;
			config.pRadioButtons = AllocateButtons(RadioButtons, out config.cRadioButtons);
			config.nDefaultRadioButton = DefaultRadioButton;
			config.pszVerificationText = VerificationText;
			config.pszExpandedInformation = ExpandedInformation;
			config.pszExpandedControlText = ExpandedControlText;
			config.pszCollapsedControlText = CollapsedControlText;
			config.hFooterIcon = CustomFooterIcon != null ? CustomFooterIcon.Handle : (IntPtr)FooterIcon;
			config.pszFooter = Footer;
			// Bound to this instance, so events of the first page are raised on this object.
			config.pfCallback = TaskDialogCallback;
			config.cxWidth = Width;
			return config;
		}

		/// <summary>
		/// Frees what <see cref="CreateTASKDIALOGCONFIG"/> allocated.
		/// </summary>
		internal static void DestroyTASKDIALOGCONFIG(TASKDIALOGCONFIG config)
		{
			FreeButtons(config.pButtons, config.cButtons);
			FreeButtons(config.pRadioButtons, config.cRadioButtons);
		}

		/// <summary>
		/// Copies the buttons into one unmanaged block of TASKDIALOG_BUTTON entries, with each text
		/// in its own unmanaged UTF-16 string. A null or empty array gives a zero pointer and a
		/// count of zero.
		/// </summary>
		private static IntPtr AllocateButtons(TaskDialogButton[] buttons, out uint count)
		{
			count = buttons == null ? 0 : (uint)buttons.Length;
			if (count == 0)
			{
				return IntPtr.Zero;
			}
			// At 12 bytes per entry on 64-bit, three buttons take 36 bytes. The second button's ID
			// sits at offset 12 and its text pointer at offset 16.
			IntPtr array = Marshal.AllocHGlobal(ButtonSize * buttons.Length);
			for (int i = 0; i < buttons.Length; i++)
			{
				Marshal.WriteInt32(array, i * ButtonSize, buttons[i].ButtonID);
				Marshal.WriteIntPtr(array, i * ButtonSize + sizeof(int), Marshal.StringToHGlobalUni(buttons[i].ButtonText));
			}
			return array;
		}

		/// <summary>
		/// Frees each text pointer read back from the block, then the block itself. With a count of
		/// zero and a zero pointer the loop is skipped, and FreeHGlobal ignores the zero pointer.
		/// </summary>
		private static void FreeButtons(IntPtr array, uint count)
		{
			for (int i = 0; i < count; i++)
			{
				Marshal.FreeHGlobal(Marshal.ReadIntPtr(array, i * ButtonSize + sizeof(int)));
			}
			Marshal.FreeHGlobal(array);
		}

		private enum TASKDIALOG_NOTIFICATIONS : uint
		{
			TDN_CREATED = 0,
			TDN_NAVIGATED = 1,
			TDN_BUTTON_CLICKED = 2, // wParam = Button ID
			TDN_HYPERLINK_CLICKED = 3, // lParam = (LPCWSTR)pszHREF
			TDN_TIMER = 4, // wParam = Milliseconds since dialog created or timer reset
			TDN_DESTROYED = 5,
			TDN_RADIO_BUTTON_CLICKED = 6, // wParam = Radio Button ID
			TDN_DIALOG_CONSTRUCTED = 7,
			TDN_VERIFICATION_CLICKED = 8, // wParam = 1 if checkbox checked, 0 if not
			TDN_HELP = 9,
			TDN_EXPANDO_BUTTON_CLICKED = 10 // wParam = 0 (dialog is now collapsed), wParam != 0 (dialog is now expanded)
		}

		/// <summary>
		/// For a button click, S_FALSE keeps the dialog open and S_OK lets it close.
		/// </summary>
		private const int S_OK = 0;
		private const int S_FALSE = 1;

		/// <summary>
		/// Runs on the dialog's thread while Show is blocked, so handlers run synchronously inside
		/// the dialog's message handling. Only button clicks can return S_FALSE; every other
		/// notification gets S_OK.
		/// </summary>
		internal int TaskDialogCallback(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam, IntPtr lpRefData)
		{
			switch ((TASKDIALOG_NOTIFICATIONS)msg)
			{
				case TASKDIALOG_NOTIFICATIONS.TDN_CREATED:
					Raise(Created, new TaskDialogEventArgs(hwnd));
					break;
				case TASKDIALOG_NOTIFICATIONS.TDN_DIALOG_CONSTRUCTED:
					Raise(DialogConstructed, new TaskDialogEventArgs(hwnd));
					break;
				case TASKDIALOG_NOTIFICATIONS.TDN_NAVIGATED:
					Raise(Navigated, new TaskDialogEventArgs(hwnd));
					break;
				case TASKDIALOG_NOTIFICATIONS.TDN_DESTROYED:
					// Releases the page callback that NavigatePage stored once the dialog is gone.
					// The lock guards the dictionary shared by all dialogs.
					lock (TaskDialogWindow.NavigatedCallbacks)
					{
						TaskDialogWindow.NavigatedCallbacks.Remove(hwnd);
					}
					Raise(Destroyed, new TaskDialogEventArgs(hwnd));
					break;
				case TASKDIALOG_NOTIFICATIONS.TDN_HELP:
					Raise(Help, new TaskDialogEventArgs(hwnd));
					break;
				case TASKDIALOG_NOTIFICATIONS.TDN_BUTTON_CLICKED:
					TaskDialogButtonClickEventArgs buttonClick = new TaskDialogButtonClickEventArgs(hwnd, (int)wParam);
					Raise(ButtonClick, buttonClick);
					return buttonClick.Cancel ? S_FALSE : S_OK;
				case TASKDIALOG_NOTIFICATIONS.TDN_RADIO_BUTTON_CLICKED:
					Raise(RadioButtonClick, new TaskDialogButtonClickEventArgs(hwnd, (int)wParam));
					break;
				case TASKDIALOG_NOTIFICATIONS.TDN_HYPERLINK_CLICKED:
					// lParam points to the link text owned by the dialog, which is copied into a
					// managed string.
					Raise(HyperlinkClick, new TaskDialogHyperlinkClickEventArgs(hwnd, Marshal.PtrToStringUni(lParam)));
					break;
				case TASKDIALOG_NOTIFICATIONS.TDN_TIMER:
					Raise(Timer, new TaskDialogTimerEventArgs(hwnd, (int)wParam));
					break;
				case TASKDIALOG_NOTIFICATIONS.TDN_VERIFICATION_CLICKED:
					Raise(VerificationClick, new TaskDialogVerificationClickEventArgs(hwnd, wParam != IntPtr.Zero));
					break;
				case TASKDIALOG_NOTIFICATIONS.TDN_EXPANDO_BUTTON_CLICKED:
					Raise(ExpandoButtonClick, new TaskDialogExpandoClickEventArgs(hwnd, wParam != IntPtr.Zero));
					break;
			}
			return S_OK;
		}

		/// <summary>
		/// The sender is always this TaskDialog. A null handler means no subscriber.
		/// </summary>
		private void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
		{
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}

	/// <summary>
	/// Wraps a running task dialog window and sends it messages to change its state.
	/// </summary>
	public class TaskDialogWindow : IWin32Window
	{
		private IntPtr _handle;

		// The callback of the page that each running dialog was last navigated to, by dialog handle: the dialog
		// calls it until it is destroyed, so it is kept from the garbage collector until then.
		internal static readonly Dictionary<IntPtr, TaskDialog.TaskDialogCallbackDelegate> NavigatedCallbacks = new Dictionary<IntPtr, TaskDialog.TaskDialogCallbackDelegate>();

		internal TaskDialogWindow(IntPtr taskDialogHandle)
		{
			_handle = taskDialogHandle;
		}

		/// <summary>
		/// Gets the task dialog window handle.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return _handle;
			}
		}

		/// <summary>
		/// Gets or sets arbitrary data.
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Navigates the task dialog to a new taskDialog.
		/// </summary>
		/// <param name="taskDialog">The new taskDialog to navigate to.</param>
		public void NavigatePage(TaskDialog taskDialog)
		{
			TaskDialog.TASKDIALOGCONFIG config = taskDialog.CreateTASKDIALOGCONFIG(this);
			try
			{
				// This delegate instance is separate from the one CreateTASKDIALOGCONFIG set. It
				// stays in NavigatedCallbacks under the dialog's handle until TDN_DESTROYED,
				// because the dialog keeps calling the new page's callback after this method
				// returns.
				TaskDialog.TaskDialogCallbackDelegate callback = new TaskDialog.TaskDialogCallbackDelegate(taskDialog.TaskDialogCallback);
				config.pfCallback = callback;
				lock (NavigatedCallbacks)
				{
					// Replaces the previous page's entry, so only the latest page's callback is
					// kept for each dialog.
					NavigatedCallbacks[Handle] = callback;
				}

				// The message is sent synchronously, so the button memory and marshaled strings
				// stay valid until the navigation has been handled.
				SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_NAVIGATE_PAGE, IntPtr.Zero, ref config);
			}
			finally
			{
				TaskDialog.DestroyTASKDIALOGCONFIG(config);
			}
		}

		public void ClickButton(int buttonID)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_CLICK_BUTTON, (IntPtr)buttonID, IntPtr.Zero);
		}
		/// <summary>
		/// DialogResult values equal the Win32 button IDs; for example, OK is 1, like IDOK.
		/// </summary>
		public void ClickButton(DialogResult buttonID)
		{
			ClickButton((int)buttonID);
		}

		/// <summary>
		/// Switches the progress bar between marquee and standard mode.
		/// </summary>
		/// <param name="enabled">true for a marquee progress bar; false for a standard one.</param>
		public void SetMarqueeProgressBarEnabled(bool enabled)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_SET_MARQUEE_PROGRESS_BAR, (IntPtr)(enabled ? 1 : 0), IntPtr.Zero);
		}

		/// <summary>
		/// CharSet.Auto means Unicode on Windows NT-based systems. The string overload marshals its
		/// text as UTF-16 explicitly in any case.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, TASKDIALOG_MESSAGES Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, TASKDIALOG_MESSAGES Msg, IntPtr wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, TASKDIALOG_MESSAGES Msg, IntPtr wParam, ref TaskDialog.TASKDIALOGCONFIG pTaskConfig);

		const int WM_USER = 0x400;

		private enum TASKDIALOG_MESSAGES
		{
			TDM_NAVIGATE_PAGE = WM_USER + 101,
			TDM_CLICK_BUTTON = WM_USER + 102, // wParam = Button ID
			TDM_SET_MARQUEE_PROGRESS_BAR = WM_USER + 103, // wParam = 0 (nonMarque) wParam != 0 (Marquee), Vista+ only
			TDM_SET_PROGRESS_BAR_STATE = WM_USER + 104, // wParam = new progress bar state(see constants below)
			TDM_SET_PROGRESS_BAR_RANGE = WM_USER + 105, // lParam = MAKELPARAM(nMinRange, nMaxRange), returns previous range in wParam
			TDM_SET_PROGRESS_BAR_POS = WM_USER + 106, // wParam = new position, returns previous position
			TDM_SET_PROGRESS_BAR_MARQUEE = WM_USER + 107, // wParam = 0 (nonMarquee) wParam != 0 (Marquee) lParam = speed(ms period)
			TDM_SET_ELEMENT_TEXT = WM_USER + 108, // wParam = element(TASKDIALOG_ELEMENTS), lParam = new element text (string or resource id MAKEINTRESOURCE)
			TDM_CLICK_RADIO_BUTTON = WM_USER + 110, // wParam = Radio Button ID
			TDM_ENABLE_BUTTON = WM_USER + 111, // lParam = 0 (disable), lParam != 0 (enable), wParam = Button ID
			TDM_ENABLE_RADIO_BUTTON = WM_USER + 112, // lParam = 0 (disable), lParam != 0 (enable), wParam = Radio Button ID
			TDM_CLICK_VERIFICATION = WM_USER + 113, // wParam = 0 (unchecked), 1 (checked), lParam = 1 (set key focus)
			TDM_UPDATE_ELEMENT_TEXT = WM_USER + 114, // wParam = element(TASKDIALOG_ELEMENTS), lParam = new element text (string or resource id MAKEINTRESOURCE)
			TDM_SET_BUTTON_ELEVATION_REQUIRED_STATE = WM_USER + 115, // wParam = Button ID, lParam = 0 (elevation not required), lParam != 0 (elevation required)
			TDM_UPDATE_ICON = WM_USER + 116 // wParam = icon element(TASKDIALOG_ICON_ELEMENTS), lParam = new icon (hIcon if TDF_USE_HICON_* was set, PCWSTR otherwise)
		}

		/// <summary>
		/// The available values which dictate how the progress bar is displayed
		/// </summary>
		public enum ProgressBarState : int
		{
			Normal = 1,
			Error = 2,
			Pause = 3,
		}
		/// <summary>
		/// Sets the <see cref="ProgressBarState"/> for a standard progress bar.
		/// </summary>
		/// <param name="progressBarState">the new <see cref="ProgressBarState"/></param>
		public void SetProgressBarState(ProgressBarState progressBarState)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_SET_PROGRESS_BAR_STATE, (IntPtr)progressBarState, IntPtr.Zero);
		}

		/// <summary>
		/// Packs low into bits 0–15 and high into bits 16–31: low 0 and high 100 give 0x00640000. A
		/// negative Int16 keeps its bit pattern, so -1 becomes 0xFFFF.
		/// </summary>
		private static UInt32 MAKELPARAM(UInt16 low, UInt16 high)
		{
			return (UInt32)(((high & 0xFFFF) << 16) | (low & 0xFFFF));
		}

		public void SetProgressBarRange(Int16 minimum, Int16 maximum)
		{
			// wParam is unused; the range goes in lParam, with the minimum in the low word and the
			// maximum in the high word.
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_SET_PROGRESS_BAR_RANGE, IntPtr.Zero, (IntPtr)MAKELPARAM((UInt16)minimum, (UInt16)maximum));
		}

		/// <summary>
		/// Sets the position of a standard progress bar.
		/// </summary>
		/// <param name="position"></param>
		public void SetProgressBarPosition(int position)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_SET_PROGRESS_BAR_POS, (IntPtr)position, IntPtr.Zero);
		}
		/// <summary>
		/// Starts the marquee animation in the taskDialog's progress bar if enabled.
		/// </summary>
		/// <param name="millisecondSpeed">Time between marquee animations.</param>
		public void StartProgressBarMarquee(int millisecondSpeed)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_SET_PROGRESS_BAR_MARQUEE, (IntPtr)1, (IntPtr)millisecondSpeed);
		}
		/// <summary>
		/// Stops the marquee animation in the taskDialog's progress bar if enabled.
		/// </summary>
		public void StopProgressBarMarquee()
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_SET_PROGRESS_BAR_MARQUEE, (IntPtr)0, IntPtr.Zero);
		}
		/// <summary>
		/// The various text elements that may be changed.
		/// </summary>
		public enum TaskDialogTextElements : int
		{
			/// <summary>
			/// The content text aka Description.
			/// </summary>
			Content = 0,
			/// <summary>
			/// The same as the CONTENT flag, but displayed at the bottom in a separate frame.
			/// </summary>
			ExpandedInformation = 1,
			/// <summary>
			/// The footer text.
			/// </summary>
			Footer = 2,
			/// <summary>
			/// The main instruction text aka Caption.
			/// </summary>
			MainInstruction = 3,
		}
		/// <summary>
		/// Sets the text of the specified element(s).
		/// </summary>
		/// <param name="textElement">One element from TaskDialogTextElements.</param>
		/// <param name="text">The text to show</param>
		public void SetElementText(TaskDialogTextElements textElement, string text)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_SET_ELEMENT_TEXT, (IntPtr)textElement, text);
		}
		/// <summary>
		/// Selects a radio button.
		/// </summary>
		/// <param name="radioButtonID">The ID of the radio button to select.</param>
		public void ClickRadioButton(int radioButtonID)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_CLICK_RADIO_BUTTON, (IntPtr)radioButtonID, IntPtr.Zero);
		}
		/// <summary>
		/// Sets the state (enabled/disabled) of the specified button.
		/// </summary>
		/// <param name="buttonID">The ID of the button to update.</param>
		/// <param name="enabled">true to enable the button; false to disable it.</param>
		public void SetButtonEnabled(int buttonID, bool enabled)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_ENABLE_BUTTON, (IntPtr)buttonID, (IntPtr)(enabled ? 1 : 0));
		}
		/// <summary>
		/// Sets the state (enabled/disabled) of the specified button.
		/// </summary>
		/// <param name="buttonID">The ID of the button to update.</param>
		/// <param name="enabled">true to enable the button; false to disable it.</param>
		public void SetButtonEnabled(DialogResult buttonID, bool enabled)
		{
			SetButtonEnabled((int)buttonID, enabled);
		}
		/// <summary>
		/// Sets the state (enabled/disabled) of the specified radio button.
		/// </summary>
		/// <param name="radioButtonID">The ID of the radioButton to update.</param>
		/// <param name="enabled">true to enable the button; false to disable it.</param>
		public void SetRadioButtonEnabled(int radioButtonID, bool enabled)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_ENABLE_RADIO_BUTTON, (IntPtr)radioButtonID, (IntPtr)(enabled ? 1 : 0));
		}
		/// <summary>
		/// Sets the checkbox state of the verify checkbox, if there is one.
		/// </summary>
		/// <param name="isChecked">True to set the checkbox to checked; false to set to unchecked.</param>
		public void SetVerificationChecked(bool isChecked)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_CLICK_VERIFICATION, (IntPtr)(isChecked ? 1 : 0), IntPtr.Zero);
		}

		/// <summary>
		/// Changes the text of the specified element.
		/// </summary>
		/// <param name="textElement">One element from TaskDialogTextElements.</param>
		/// <param name="text">The replacement text to show.</param>
		public void UpdateElementText(TaskDialogTextElements textElement, string text)
		{
			// Unlike SetElementText, this keeps the current layout, so longer text may be clipped
			// rather than the dialog resized.
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_UPDATE_ELEMENT_TEXT, (IntPtr)textElement, text);
		}

		/// <summary>
		/// Enables or disables the Vista+ elevation required indicator on the specified button.
		/// </summary>
		/// <param name="buttonID">The button id to enable / disable elevation required.</param>
		/// <param name="elevationRequired">true to enable the elevation indicator, false to disable it.</param>
		public void SetButtonElevationRequired(int buttonID, bool elevationRequired)
		{
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_SET_BUTTON_ELEVATION_REQUIRED_STATE, (IntPtr)buttonID, (IntPtr)(elevationRequired ? 1 : 0));
		}

		/// <summary>
		/// The possible icon elements that can be updated.
		/// </summary>
		public enum TaskDialogIconElements
		{
			/// <summary>
			/// The main icon.
			/// </summary>
			Main = 0,
			/// <summary>
			/// The icon to the left of the footer text.
			/// </summary>
			Footer = 1,
		}
		/// <summary>
		/// Changes an icon displayed in the task dialog.
		/// </summary>
		/// <param name="iconElement"></param>
		/// <param name="icon"></param>
		public void UpdateIcon(TaskDialogIconElements iconElement, System.Drawing.Icon icon)
		{
			// The handle is read as an icon only if this element was created from a custom icon,
			// because only then is its TDF_USE_HICON flag set. icon must not be null.
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_UPDATE_ICON, (IntPtr)iconElement, icon.Handle);
		}
		/// <summary>
		/// Changes an icon displayed in the task dialog.
		/// </summary>
		/// <param name="iconElement"></param>
		/// <param name="icon"></param>
		public void UpdateIcon(TaskDialogIconElements iconElement, TaskDialog.CommonIconTypes icon)
		{
			// Likewise, a common icon works only for an element created without a custom icon.
			SendMessage(Handle, TASKDIALOG_MESSAGES.TDM_UPDATE_ICON, (IntPtr)iconElement, (IntPtr)icon);
		}
	}
	/// <summary>
	/// The base argument class for TaskDialog events.
	/// </summary>
	public class TaskDialogEventArgs : EventArgs
	{
		/// <summary>
		/// Gets a <see cref="TaskDialogWindow"/> class with which to manipulate the running TaskDialog
		/// </summary>
		public readonly TaskDialogWindow Window;

		/// <summary>
		/// Every event gets its own wrapper around the same handle, so a Tag set in one handler is
		/// not seen in the next. The handle is valid only while the dialog exists.
		/// </summary>
		internal TaskDialogEventArgs(IntPtr taskDialogHandle)
		{
			Window = new TaskDialogWindow(taskDialogHandle);
		}
	}

	/// <summary>
	/// Provides details for a custom button click event to its event handler.
	/// </summary>
	public class TaskDialogButtonClickEventArgs : TaskDialogEventArgs
	{
		/// <summary>
		/// Gets the ID of the button that was clicked.
		/// </summary>
		public readonly int ButtonID;

		/// <summary>
		/// Can be set within the Click event of a custom button to specify whether the task dialog should
		/// retain the open state if the user cancels the associated action for buttons flagged as "CommandButtons".
		/// </summary>
		public bool Cancel;

		/// <summary>
		/// Cancel starts false, so a handler that leaves it unchanged lets the dialog close.
		/// </summary>
		internal TaskDialogButtonClickEventArgs(IntPtr taskDialogHandle, int buttonID)
			: base(taskDialogHandle)
		{
			ButtonID = buttonID;
		}
	}

	/// <summary>
	/// Provides details for the Timer event to its event handler.
	/// </summary>
	public class TaskDialogTimerEventArgs : TaskDialogEventArgs
	{
		/// <summary>
		/// Gets the elapsed number of milliseconds since the dialog was launched.
		/// </summary>
		public readonly int ElapsedMilliseconds;

		internal TaskDialogTimerEventArgs(IntPtr taskDialogHandle, int elapsedMilliseconds)
			: base(taskDialogHandle)
		{
			ElapsedMilliseconds = elapsedMilliseconds;
		}
	}

	/// <summary>
	/// Provides details for the VerificationClick event to its event handler.
	/// </summary>
	public class TaskDialogVerificationClickEventArgs : TaskDialogEventArgs
	{
		/// <summary>
		/// Checkbox checked state.
		/// </summary>
		public readonly bool IsChecked;

		internal TaskDialogVerificationClickEventArgs(IntPtr taskDialogHandle, bool isChecked)
			: base(taskDialogHandle)
		{
			IsChecked = isChecked;
		}
	}
	/// <summary>
	/// Provides details for the HyperlinkClick event to its event handler.
	/// </summary>
	public class TaskDialogHyperlinkClickEventArgs : TaskDialogEventArgs
	{
		/// <summary>
		/// The hyperlink URL.
		/// </summary>
		public readonly String HRef;

		internal TaskDialogHyperlinkClickEventArgs(IntPtr taskDialogHandle, String href)
			: base(taskDialogHandle)
		{
			HRef = href;
		}
	}
	/// <summary>
	/// Provides details for the ExpandoButtonClick event to its event handler.
	/// </summary>
	public class TaskDialogExpandoClickEventArgs : TaskDialogEventArgs
	{
		/// <summary>
		/// Expanded state.
		/// </summary>
		public readonly Boolean IsExpanded;

		internal TaskDialogExpandoClickEventArgs(IntPtr taskDialogHandle, Boolean isExpanded)
			: base(taskDialogHandle)
		{
			IsExpanded = isExpanded;
		}
	}
}
