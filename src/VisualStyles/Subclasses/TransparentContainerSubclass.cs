/*
 * Paints container controls over whatever lies behind them. Group boxes go to GroupBoxRenderer,
 * and labels with enhanced text have their image and themed text drawn directly. Any other control
 * is asked to paint itself with the context origin moved to the bounds. Read-only or disabled
 * multiline text boxes are also repainted when they scroll horizontally, since their text is drawn
 * on a transparent background.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Skybound.Windows.Graphics;
using Skybound.Windows.InteropServices;
using Skybound.VisualStyles.Rendering;
using System.ComponentModel;

namespace Skybound.VisualStyles.Subclasses
{
	class TransparentContainerSubclass : ContainerControlSubclass
	{
		public TransparentContainerSubclass(Control control)
            : base(control)
		{
		}

		delegate void DrawImageMethod(Graphics g, Image image, Rectangle r, ContentAlignment align);
		/// <summary>
		/// Bound on first use to the control's own DrawImage method, then reused.
		/// </summary>
		private DrawImageMethod _DrawImageMethod;

		private void DrawImage(Graphics g, Image image, Rectangle r, ContentAlignment align)
		{
			if (_DrawImageMethod == null)
			{
				_DrawImageMethod = Delegate.CreateDelegate(
				  typeof(DrawImageMethod),
				  this.Control,
				  "DrawImage") as DrawImageMethod;
			}
			_DrawImageMethod.Invoke(g, image, r, align);
		}

		protected override bool ProcessMessage(ref Message m)
		{
			switch (m.Msg)
			{
				case Msgs.WM_COMMAND: return WmCommand(ref m);
			}
			return base.ProcessMessage(ref m);
		}

		private bool WmCommand(ref Message m)
		{
			TextBox textbox = Control.FromHandle(m.LParam) as TextBox;
			// In WM_COMMAND, LParam is the child window and the high word of WParam holds the
			// notification code. The method returns false whether or not it invalidates.
			if (textbox != null && textbox.Multiline && (textbox.ReadOnly || !(textbox.Enabled)))
				if ((int)m.WParam >> 16 == User32.EN_HSCROLL)
					textbox.Invalidate();

			return false;
		}

		protected override bool SupportPaintControl
		{
			get
			{
				return true;
			}
		}

		/// <remarks>
		/// We need to implement transparent backgrounds for all container controls that did not
		/// know how to render themselves using the new visual styles. This means that the window
		/// behind the container must be rendered first and then the container is allowed to
		/// paint its image over it.
		/// </remarks>
		protected override void PaintControl(DeviceContext dc, PaintControlFlags flags, Rectangle bounds, Rectangle clipBounds)
		{
			if (Control is GroupBox)
			{
				// Group boxes draw nothing when only the display rectangle is asked for.
				if ((flags & PaintControlFlags.OnlyDisplayRectangle) == 0)
					Skybound.VisualStyles.Rendering.GroupBoxRenderer.DrawGroupBox(dc, Control as GroupBox, bounds, clipBounds);
			}
			else if (Control is Label && VisualStyleFilter.IsVisualStyleTextEnhanced(Control))
			{
				Label label = Control as Label;
				if (label.Image != null)
				{
					Graphics g = Graphics.FromHdc(dc.Handle);
					try
					{
						DrawImage(g, label.Image, bounds, label.ImageAlign);
					}
					finally
					{
						if (null != g) g.Dispose();
					}
				}
				ControlRenderer.DrawText(dc, ThemeClasses.Globals, 0, 0, label, bounds, label.TextAlign);
			}
			else
			{
				// The origin is shifted by the bounds, and the clip is moved into the control's
				// own coordinates. Example: a clip at (25, 35) with bounds at (20, 30) becomes (5,
				// 5). The old origin is restored afterward.
				Point point = dc.OffsetOrigin(-bounds.X, -bounds.Y);
				clipBounds.Offset(-bounds.X, -bounds.Y);

				Graphics g = Graphics.FromHdc(dc.Handle);
				try
				{
					InvokePaint(Control, g, clipBounds);
				}
				finally
				{
					if (null != g) g.Dispose();
				}

				dc.Origin = point;
			}
		}
	}
}
