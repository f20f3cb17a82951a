using System.Windows.Forms;
using Skybound.Windows.InteropServices;

namespace Skybound.VisualStyles.Subclasses
{
	/// <summary>
	/// Provides themeable subclass utilities for a toolbar control.
	/// </summary>
	internal sealed class ToolBarSubclass : ContainerControlSubclass
	{
		public ToolBarSubclass(ToolBar control)
			: base(control)
		{
		}


		#region Methods: ControlSubclass Overrides

		/// <summary>
		/// Only WM_PAINT is handled here; every other message goes to the base subclass.
		/// </summary>
		protected override bool ProcessMessage(ref Message m)
		{
			switch (m.Msg)
			{
				// Windows Messages
				case Msgs.WM_PAINT: return WmPaint(ref m);
			}

			return base.ProcessMessage(ref m);
		}

		#endregion


		#region Methods: Message Handlers

		/// <summary>
		/// The flag is set only for the length of the native paint, so background painting in
		/// WM_ERASEBKGND applies just while the toolbar draws itself.
		/// </summary>
		private bool WmPaint(ref Message m)
		{
			// Paint the background during WM_ERASEBKGND while the toolbar paints itself
			ControlSubclass.PaintDuringWmEraseBkgnd(true);

			BaseWndProc(ref m);

			ControlSubclass.PaintDuringWmEraseBkgnd(false);

			// Returning true marks the message handled, so it is not passed on again after the
			// native window procedure ran.
			return true;
		}

		#endregion
	}
}
