/*
 * Handles the color messages a container gets from child edit and static controls. Edit-class
 * children and editable multiline children are left to normal handling. Read-only or disabled
 * children get a transparent text background and the default handling. The message is then
 * reflected back to the child, and the child's answer becomes the result.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Skybound.Windows.Graphics;
using Skybound.Windows.InteropServices;
using Skybound.VisualStyles.Rendering;

namespace Skybound.VisualStyles.Subclasses
{
	abstract class ContainerControlSubclass : ControlSubclass
	{
		const int WM_CTLCOLOREDIT = 0x0133;

		public ContainerControlSubclass(Control control)
            : base(control)
		{
		}

		protected override bool ProcessMessage(ref Message m)
		{
			switch (m.Msg)
			{
				case WM_CTLCOLOREDIT:
				case Msgs.WM_CTLCOLORSTATIC:
					return OnWmCtlColor(ref m);
			}
			return base.ProcessMessage(ref m);
		}

		private bool OnWmCtlColor(ref Message m)
		{
			long lpClassName;

			// Only eight bytes of the class name are read, packed into a long, so the class test
			// below is a single integer comparison.
			GetClassName(m.LParam, out lpClassName, 8);

			if (lpClassName == 1953064005L) // Edit
				return false;

			// For these messages LParam is the child window and WParam is the child's device
			// context.
			int styles = User32.GetWindowLong(m.LParam, User32.GWL_STYLE);

			bool readOnly = (styles & User32.ES_READONLY) == User32.ES_READONLY;
			bool disabled = (styles & User32.WS_DISABLED) == User32.WS_DISABLED;
			bool multiline = (styles & User32.ES_MULTILINE) == User32.ES_MULTILINE;
			bool canDraw = readOnly || disabled;

			// editable multiline controls keep their own background
			if (multiline && !canDraw)
				return false;

			if (canDraw)
				// draw the text with a transparent background
				SetBkMode(m.WParam, 1); // TRANSPARENT
			
			// handle the original message without actually painting the background
			this.BaseWndProc(ref m);

			if (canDraw)
				// have the control paint its text
				m.Result = new IntPtr(User32.SendMessage(m.LParam, User32.WM_REFLECT | m.Msg, (int)m.WParam, (int)m.LParam));

			return true;
		}

		[DllImport("gdi32")]
		public static extern int SetBkMode(IntPtr hdc, int nBkMode);

		[DllImport("user32", CharSet=CharSet.Ansi)]
		private static extern int GetClassName(IntPtr hWnd, out long lpClassName, int nMaxCount);
	}
}
