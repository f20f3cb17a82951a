/*
 * Declares the window, message, painting and style calls from user32, with the constants used
 * alongside them. Several SendMessage overloads marshal the same call in different ways. One
 * returns a RECT through an out parameter, which is how the track bar renderer reads its thumb and
 * channel rectangles.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Skybound.Windows.InteropServices
{
	sealed class User32
	{
		public const int WM_NOTIFY			= 0x004E;
		public const int WM_USER			= 0x0400;
		/// <summary>
		/// 0x0400 + 0x1C00 gives 0x2000. A message is reflected by adding or OR-ing this onto its
		/// number, so WM_CTLCOLORSTATIC at 0x0138 becomes 0x2138.
		/// </summary>
		public const int WM_REFLECT			= WM_USER + 0x1C00;
		/// <summary>
		/// Compared with the high word of a WM_COMMAND WParam.
		/// </summary>
		public const int EN_HSCROLL			= 0x0601;

		/// <summary>
		/// Flags for WM_PRINT and WM_PRINTCLIENT that say which parts of a window to print.
		/// </summary>
		public const int PRF_CHECKVISIBLE	= 0x00000001;
		public const int PRF_NONCLIENT		= 0x00000002;
		public const int PRF_CLIENT			= 0x00000004;
		public const int PRF_ERASEBKGND		= 0x00000008;
		public const int PRF_CHILDREN		= 0x00000010;
		public const int PRF_OWNED			= 0x00000020;

		/// <summary>
		/// UI state flags; UISF_HIDEFOCUS marks focus rectangles as hidden.
		/// </summary>
		public const int UISF_HIDEFOCUS		= 0x01;
		public const int UISF_HIDEACCEL		= 0x02;
		public const int UISF_ACTIVE		= 0x04;

		/// <summary>
		/// The negative indexes are stored as uint through unchecked casts. For example, -16
		/// becomes 0xFFFFFFF0, which is the same 32 bits that the native call reads as -16.
		/// </summary>
		public const uint GWL_EXSTYLE		= unchecked((uint)-20);
		public const uint GWL_STYLE			= unchecked((uint)-16);

		public const int WS_EX_CLIENTEDGE	= 0x200;
		public const int WS_EX_LAYOUTRTL	= 0x400000;	// Right to left mirroring

		public const int WS_BORDER			= 0x800000;
		public const int WS_DISABLED		= 0x08000000;

		/// <summary>
		/// Edit styles tested by ContainerControlSubclass together with WS_DISABLED.
		/// </summary>
		public const int ES_READONLY		= 0x0800;
		public const int ES_MULTILINE		= 0x0004;
		
		[DllImport("user32")]
		public static extern IntPtr	GetWindowDC(IntPtr hwnd);
		[DllImport("user32")]
		public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

		[DllImport("user32")]
		public static extern int GetUpdateRect(IntPtr hwnd, out RECT lpRect, bool bErase);

		[DllImport("user32", CharSet=CharSet.Auto)]
		public static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
		[DllImport("user32", CharSet=CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32", CharSet=CharSet.Auto)]
		public static extern int SendMessage(HandleRef hWnd, int wMsg, int wParam, out RECT lParam);
		[DllImport("user32", CharSet=CharSet.Auto)]
		public static extern int SendMessage(HandleRef hWnd, int wMsg, int wParam, int lParam);
		[DllImport("user32", CharSet=CharSet.Auto)]
		public static extern int SendMessage(HandleRef hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// Binds explicitly to the ANSI entry point.
		/// </summary>
		[DllImport("user32", EntryPoint="PostMessageA")]
		public static extern int PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

		/// <summary>
		/// Each BeginPaint must be paired with an EndPaint on the same window and PAINTSTRUCT.
		/// </summary>
		[DllImport("user32")]
		public static extern int BeginPaint(HandleRef hwnd, out PAINTSTRUCT lpPaint);
		[DllImport("user32")]
		public static extern int BeginPaint(IntPtr hwnd, out PAINTSTRUCT lpPaint);
		[DllImport("user32")]
		public static extern int EndPaint(HandleRef hwnd, ref PAINTSTRUCT lpPaint);
		[DllImport("user32")]
		public static extern int EndPaint(IntPtr hwnd, ref PAINTSTRUCT lpPaint);

		/// <summary>
		/// The returned short has its high bit set while the key is down.
		/// </summary>
		[DllImport("user32")]
		public static extern short GetAsyncKeyState(Keys vKey);

		[DllImport("user32")]
		public static extern IntPtr GetParent(IntPtr hwnd);

		[DllImport("user32")]
		public static extern int ScreenToClient(IntPtr hwnd, ref POINTAPI lpPoint);

		[DllImport("user32", CharSet=CharSet.Auto)]
		public static extern int DrawText(IntPtr hdc, string lpStr, int nCount, ref RECT lpRect, int wFormat);

        [DllImport("user32")]
        public static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);

        [DllImport("user32")]
        public static extern bool GetClientRect(IntPtr hwnd, out RECT lpRect);

		[DllImport("user32")]
		public static extern int DrawFocusRect(IntPtr hdc, ref RECT lpRect);

		[DllImport("user32", CharSet=CharSet.Auto)]
		public static extern int SetWindowLong(IntPtr hwnd, uint nIndex, int dwNewLong);
		[DllImport("user32", CharSet=CharSet.Auto)]
		public static extern int GetWindowLong(IntPtr hwnd, uint nIndex);

		[DllImport("user32")]
		public static extern IntPtr ChildWindowFromPoint(IntPtr hWndParent, POINTAPI pt);

		[DllImport("user32")]
		public static extern int ClientToScreen(IntPtr hwnd, ref POINTAPI lpPoint);
	}
}
