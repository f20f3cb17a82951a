using System;
using Skybound.Windows.InteropServices;

namespace Skybound.Windows.InteropServices
{
	/// <summary>
	/// Represents Windows messages.
	/// </summary>
	internal sealed class Msgs
	{
		/// <summary>Posted to the window with the keyboard focus when a nonsystem key is pressed.</summary>
		public const int WM_KEYDOWN = 0x100;

		/// <summary>Posted to the window with the keyboard focus when a nonsystem key is released.</summary>
		public const int WM_KEYUP = 0x101;

		/// <summary>Sent to a window immediately before it loses the keyboard focus.</summary>
		public const int WM_KILLFOCUS = 0x0008;

		/// <summary>Sent to a window after it has gained the keyboard focus.</summary>
		public const int WM_SETFOCUS = 0x0007;

		/// <summary>Sent when a user selects a command item from a menu, when a control sends a notification message to its parent window, or when an accelerator keystroke is translated.</summary>
		public const int WM_COMMAND = 0x0111;

		/// <summary>Sent to the parent window of an owner-drawn button, combo box, list box, or menu when a visual aspect of the button, combo box, list box, or menu has changed.</summary>
		public const int WM_DRAWITEM = 0x002B;

		/// <summary>Sent to the owner window of a combo box, list box, list view control, or menu item when a control or menu is created.</summary>
		public const int WM_MEASUREITEM = 0x002C;

		/// <summary>Double-click message.</summary>
		public const int WM_LBUTTONDBLCLK = 0x0203;

		/// <summary>Left mouse down message.</summary>
		public const int WM_LBUTTONDOWN = 0x0201;

		/// <summary>Left mouse up message.</summary>
		public const int WM_LBUTTONUP = 0x0202;

		/// <summary>Mouse move message.</summary>
		public const int WM_MOUSEMOVE = 0x0200;

		/// <summary>Right mouse down message.</summary>
		public const int WM_RBUTTONDOWN = 0x0204;

		/// <summary>Right mouse up message.</summary>
		public const int WM_RBUTTONUP = 0x0205;

		/// <summary>Sent to all top-level windows when the display resolution has changed.</summary>
		public const int WM_DISPLAYCHANGE = 0x007E;

		/// <summary>Erase Background Message.</summary>
		public const int WM_ERASEBKGND = 0x0014;

		/// <summary>Icon Erase Background Message.</summary>
		public const int WM_ICONERASEBKGND = 0x0027;

		/// <summary>Window Non Client Paint.</summary>
		public const int WM_NCPAINT = 0x0085;

		/// <summary>Window Paint Message.</summary>
		public const int WM_PAINT = 0x000F;

		/// <summary>WM_PRINT message.</summary>
		public const int WM_PRINT = 0x0317;

		/// <summary>WM_PRINTCLIENT message.</summary>
		public const int WM_PRINTCLIENT = 0x0318;

		/// <summary>Windows message. Used to prevent or restore drawing in the window.</summary>
		public const int WM_SETREDRAW = 0x000B;

		/// <summary>Sent when an application requests that a window be created by calling the CreateWindowEx function.</summary>
		public const int WM_CREATE = 0x0001;

		/// <summary>Sent when a window is being destroyed.</summary>
		public const int WM_DESTROY = 0x0002;

		/// <summary>Notifies the window of an enabled state change.</summary>
		public const int WM_ENABLE = 0x000A;

		/// <summary>Windows message to get text.</summary>
		public const int WM_GETTEXT = 0x000D;

		/// <summary>Windows message to get text length.</summary>
		public const int WM_GETTEXTLENGTH = 0x000E;

		/// <summary>Sent when the size and position of a window's client area must be calculated.</summary>
		public const int WM_NCCALCSIZE = 0x0083;

		/// <summary>Sent prior to the WM_CREATE message when a window is first created.</summary>
		public const int WM_NCCREATE = 0x0081;

		/// <summary>Sent to the parent of a child window when the child window is created or destroyed, or when the user clicks a mouse button while the cursor is over the child window. When the child window is being created, the system sends WM_PARENTNOTIFY just before the CreateWindow or CreateWindowEx function that creates the window returns. When the child window is being destroyed, the system sends the message before any processing to destroy the window takes place.</summary>
		public const int WM_PARENTNOTIFY = 0x0210;

		/// <summary>The WM_SIZE message is sent to a window after its size has changed.</summary>
		public const int WM_SIZE = 0x0005;

		/// <summary>The WM_SIZING message is sent to a window that the user is resizing.  By processing this message, an application can monitor the size and position of the drag rectangle and, if needed, change its size or position.</summary>
		public const int WM_SIZING = 0x0214;

		/// <summary>The WM_WINDOWPOSCHANGED message is sent to a window whose size, position, or place in the Z order has been changed as a result of a call to the SetWindowPos function or another window-management function.</summary>
		public const int WM_WINDOWPOSCHANGED = 0x0047;

		/// <summary>The WM_WINDOWPOSCHANGING message is sent to a window whose size, position, or place in the Z order is about to change as a result of a call to the SetWindowPos function or another window-management function.</summary>
		public const int WM_WINDOWPOSCHANGING = 0x0046;

		/// <summary>An application sends a WM_GETFONT message to a control to retrieve the font with which the control is currently drawing its text.</summary>
		public const int WM_GETFONT = 0x0031;

		/// <summary>An application sends a WM_SETFONT message to specify the font that a control is to use when drawing text.</summary>
		public const int WM_SETFONT = 0x0030;

		/// <summary>Used internally.</summary>
		public const int WM_USER = 0x0400;

		/// <summary>Used internally.</summary>
		public const int WM_APP = 0x8000;

		/// <summary>Sent to the parent window of a combo box, list box, edit control, or static control before the control is drawn.</summary>
		public const int WM_CTLCOLOR = 0x0019;

		/// <summary>Sent to the parent window of an edit control when the control is about to be drawn. By responding to this message, the parent window can set the text and background colors of the edit control.</summary>
		public const int WM_CTLCOLOREDIT = 0x0133;

		/// <summary>Windows message.  Sent to the parent window of a static control before the control is drawn.</summary>
		public const int WM_CTLCOLORSTATIC = 0x0138;

		/// <summary>Sent to a window when a scroll event occurs in its standard horizontal scroll bar.</summary>
		public const int WM_HSCROLL = 0x0114;

		/// <summary>Posted to a window when the cursor moves. If the mouse is not captured, the message is posted to the window that contains the cursor.  Otherwise, the message is posted to the window that has captured the mouse.</summary>
		public const int WM_MOUSEFIRST = 0x0200;

		/// <summary>Sent to a window when the cursor hovers over the client area of the window for the period of time specified in a prior call to TrackMouseEvent.</summary>
		public const int WM_MOUSEHOVER = 0x02A1;

		/// <summary>Message signifing last mouse move event to check for.</summary>
		public const int WM_MOUSELAST = 0x020A;

		/// <summary>Sent to a window when the cursor leaves the client area of the window specified in a prior call to TrackMouseEvent.</summary>
		public const int WM_MOUSELEAVE = 0x02A3;

		/// <summary>Sent by a common control to its parent window when an event has occurred or the control requires some information.</summary>
		public const int WM_NOTIFY = 0x004E;

		/// <summary>Message is sent by User32 to the specified window to determine whether a window displays focus indicators.</summary>
		public const int WM_QUERYUISTATE = 0x0129;

		/// <summary>Windows message that is reflected from parent.</summary>
		public const int WM_REFLECT = (WM_USER + 0x1C00);

		/// <summary>Message is sent by the User32 to the specified window to change the state of user interface (UI) indicators, such as keyboard accelerators and focus indicators.</summary>
		public const int WM_UPDATEUISTATE = 0x0128;
	}
}
