/*
 * Paints a TabControl's tab strip and page body through the themed tab renderer and tracks which
 * tab is under the mouse. ProcessMessage sends mouse moves, mouse leaves, horizontal scrolls and
 * reflected notifications to small handlers, each returning false after it acts, and passes every
 * other message to the base class. Hover state is held in static fields, so it is shared by every
 * instance, and at most one tab on one control counts as hot at a time. Hover tracking and scroll
 * repainting only run while SupportPaintControl is true.
 */
namespace Skybound.VisualStyles.Subclasses
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Skybound.Windows.Graphics;
	using Skybound.Windows.InteropServices;

	internal sealed class TabControlSubclass : ControlSubclass
	{
		#region Constructors

		public TabControlSubclass(TabControl tabControl)
			: base(tabControl)
		{
			TabControl = tabControl;
		}

		#endregion

		protected override bool ProcessMessage(ref Message m)
		{
			switch (m.Msg)
			{
				case Msgs.WM_MOUSEMOVE:
					return WmMouseMove(ref m);

				case Msgs.WM_MOUSELEAVE:
					return WmMouseLeave(ref m);

				case Msgs.WM_HSCROLL:
					return WmHScroll(ref m);

				case Msgs.WM_REFLECT + Msgs.WM_NOTIFY:
					return WmReflectNotify(ref m);
			}

			return base.ProcessMessage(ref m);
		}

		protected override bool SupportPaintControl
		{
			// Only the Normal appearance is custom-painted. The same check also gates hover
			// tracking and scroll invalidation in the handlers below.
			get { return TabControl.Appearance == TabAppearance.Normal; }
		}

		#region Events

		private bool WmMouseMove(ref Message m)
		{
			if (SupportPaintControl)
			{
				TabControl tabControl = Control as TabControl;

				if (tabControl.DrawMode == TabDrawMode.OwnerDrawFixed && tabControl != null)
				{
					// The Point(int) constructor splits the packed LParam into X (low word) and Y
					// (high word), in client coordinates. For example, 0x00140032 gives (50, 20).
					Point mousePos = new Point(m.LParam.ToInt32());

					// The first tab whose rectangle contains the point wins. If no tab contains
					// it, the current hot tab is left unchanged.
					for (int tabIndex = 0; tabIndex < tabControl.TabPages.Count; ++tabIndex)
					{
						if (tabControl.GetTabRect(tabIndex).Contains(mousePos))
						{
							UpdateHotTab(tabControl, tabIndex);
							break;
						}
					}
				}
			}

			return false;
		}

		private bool WmMouseLeave(ref Message m)
		{
			if (SupportPaintControl)
			{
				TabControl tabControl = Control as TabControl;

				if (tabControl.DrawMode == TabDrawMode.OwnerDrawFixed && tabControl != null)
					UpdateHotTab(null, -1);
			}

			return false;
		}

		/// <summary>
		/// If the control is unchanged, the old and new tab rectangles are invalidated so both
		/// repaint, then the index is stored. If the control changes, the old control's hot tab is
		/// invalidated before the switch and the new one after it. Passing (null, -1) clears the
		/// hot state.
		/// </summary>
		private static void UpdateHotTab(TabControl tabControl, int index)
		{
			if (HotTabControl == tabControl)
			{
				if (tabControl != null && index != HotTabIndex)
				{
					tabControl.Invalidate(tabControl.GetTabRect(HotTabIndex));
					tabControl.Invalidate(tabControl.GetTabRect(index));
					HotTabIndex = index;
				}
			}
			else
			{
				if (HotTabControl != null && HotTabIndex > -1)
				{
					HotTabControl.Invalidate(HotTabControl.GetTabRect(HotTabIndex));
				}

				HotTabControl = tabControl;
				HotTabIndex = index;

				if (HotTabControl != null && HotTabIndex > -1)
				{
					HotTabControl.Invalidate(HotTabControl.GetTabRect(HotTabIndex));
				}
			}
		}

		#endregion

		#region ControlSubclass Members

		protected override void PaintControl(Skybound.Windows.Graphics.DeviceContext dc, PaintControlFlags flags, Rectangle bounds, Rectangle clipBounds)
		{
			TabControl tabControl = Control as TabControl;

			WindowsRegion originalClip = null;
			try
			{
				// clipBounds is in device-context coordinates, while DisplayRectangle is relative
				// to the control, so bounds.Location is subtracted first. For example, bounds at
				// (100, 50) and clip (110, 60, 20, 10) are tested as (10, 10, 20, 10).
				bool outsideDisplayRect = !tabControl.DisplayRectangle.IntersectsWith(new Rectangle(clipBounds.Location - new Size(bounds.Location), clipBounds.Size));

				if (outsideDisplayRect)
				{
					Rectangle relativeClipBounds = clipBounds;
					// The clip region is set relative to the device context's origin, so the clip
					// is shifted back by that origin before it is intersected.
					relativeClipBounds.Offset(-dc.Origin.X, -dc.Origin.Y);

					originalClip = dc.CombineClip(relativeClipBounds, Skybound.Windows.Graphics.WindowsCombineMode.Intersect);
				}

				// Without OnlyDisplayRectangle the whole control, tabs included, is drawn. With
				// it, only the page body is drawn, at DisplayRectangle moved into the coordinates
				// of bounds.
				if ((flags & PaintControlFlags.OnlyDisplayRectangle) == 0)
				{
					Skybound.VisualStyles.Rendering.TabControlRenderer.DrawTabControl(dc, tabControl, bounds, clipBounds);
				}
				else
				{
					Rectangle displayRect = tabControl.DisplayRectangle;
					displayRect.Offset(bounds.Location);
					Skybound.VisualStyles.Rendering.TabControlRenderer.DrawTabPage(dc, tabControl.Alignment, displayRect, clipBounds);
				}

				// The earlier clip is restored before the finally block disposes the saved region,
				// so later drawing on dc is not left clipped.
				if (outsideDisplayRect)
					dc.SetClip(originalClip);
			}
			finally
			{
				if (originalClip != null)
					originalClip.Dispose();
			}
		}

		/// <summary>
		/// Returns the tab-strip area, in client coordinates, between the control edge and the
		/// display rectangle on the side where the tabs sit. For Top alignment this runs from y = 0
		/// to DisplayRectangle.Y across the full width.
		/// </summary>
		protected override Rectangle GetTransparentBounds()
		{
			switch (TabControl.Alignment)
			{
				case TabAlignment.Top:
					return new Rectangle(0, 0, Size.Width, Control.DisplayRectangle.Y);

				case TabAlignment.Bottom:
					return Rectangle.FromLTRB(0, Control.DisplayRectangle.Bottom, Size.Width, Size.Height);

				case TabAlignment.Left:
					return Rectangle.FromLTRB(0, 0, Control.DisplayRectangle.Left, Size.Height);

				case TabAlignment.Right:
				default:
					return Rectangle.FromLTRB(Control.DisplayRectangle.Right, 0, Size.Width, Size.Height);
			}
		}

		#endregion

		private bool WmHScroll(ref Message m)
		{
			if (SupportPaintControl)
			{
				// Scrolling moves the tabs, so the whole strip area is repainted.
				Control.Invalidate(GetTransparentBounds());
			}

			return false;
		}

		private bool WmReflectNotify(ref Message m)
		{
			NMHDR nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));

			if (nmhdr.code == -551) // TCN_SELCHANGE
			{
				// A selection change can alter how the tabs look, so the strip is repainted.
				Control.Invalidate(GetTransparentBounds());
				NextRefreshStamp();
			}

			return false;
		}

		#region Fields

		private TabControl TabControl;
		/// <summary>
		/// Static, so all TabControlSubclass instances share one hot tab. HotTabIndex starts at 0,
		/// not -1.
		/// </summary>
		private static TabControl HotTabControl;
		private static int HotTabIndex;

		#endregion
	}
}
