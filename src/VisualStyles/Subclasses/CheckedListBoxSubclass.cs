/*
 * Takes over painting of a checked list box so that CheckedListBoxItemRenderer draws the items and
 * the back color fills the rest of the client area. During WM_PAINT a region is held in
 * ItemMaskRegion while the normal paint runs. Each reflected WM_DRAWITEM draws one item and
 * removes that item's rectangle from the region, and the part that remains is filled afterward.
 * Background erasing is reported as done without painting anything.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using Skybound.Windows.Graphics;
using Skybound.Windows.InteropServices;
using Skybound.VisualStyles.Rendering;

namespace Skybound.VisualStyles.Subclasses
{
	sealed class CheckedListBoxSubclass : ControlSubclass
	{
		const int WM_PAINT		= 0x000F;
		const int WM_ERASEBKGND	= 0x0014;
		const int WM_NCPAINT	= 0x0085;

		public CheckedListBoxSubclass(CheckedListBox listBox)
            : base(listBox)
		{
		}

		/// <summary>
		/// Set only for the length of a WM_PAINT, so items drawn outside a paint have no mask to
		/// update.
		/// </summary>
		WindowsRegion ItemMaskRegion;

		protected override bool ProcessMessage(ref Message m)
		{
			switch (m.Msg)
			{
			case WM_NCPAINT:
				return false;

			case WM_PAINT:
				ItemMaskRegion = new WindowsRegion(this.Handle, false);
				try
				{
					BaseWndProc(ref m);
				}
				finally
				{
					using (DeviceContext dc = new DeviceContext(this.Handle))
					{
						var clientRectangle = ControlSubclass.GetClientRectangle(this.Handle, CoordSpace.Window);
						// The region is shifted by the client origin to match the window DC, then
						// kept inside the client rectangle.
						ItemMaskRegion.Offset(clientRectangle.Location.X, clientRectangle.Location.Y);
						ItemMaskRegion.Combine(clientRectangle, WindowsCombineMode.Intersect);
						dc.FillRegion(Control.BackColor, ItemMaskRegion);
					}

					ItemMaskRegion.Dispose();
					ItemMaskRegion = null;
				}
				return true;

			case WM_ERASEBKGND:
				// A nonzero result tells Windows the background is already erased; the area not
				// covered by items is filled after WM_PAINT instead.
				m.Result = (IntPtr)(-1);
				return true;

			case Msgs.WM_REFLECT + Msgs.WM_DRAWITEM:
				return this.WmReflectDrawItem(ref m);
			}

			return base.ProcessMessage(ref m);
		}

		bool WmReflectDrawItem(ref Message m)
		{
			CheckedListBox box = this.Control as CheckedListBox;
			DRAWITEMSTRUCT dis = (DRAWITEMSTRUCT)m.GetLParam(typeof(DRAWITEMSTRUCT));
			Rectangle itemRectangle = dis.rcItem.ToRectangle();

			// With a horizontal scroll bar the item rectangle is widened so the item spans the
			// scrollable width. It uses the column width for multiple columns, or the non-public
			// MaxItemWidth read by reflection for a single column. If that property isn't found,
			// the rectangle stays as given.
			if (box.HorizontalScrollbar)
			{
				if (box.MultiColumn)
				{
					itemRectangle.Width = Math.Max(box.ColumnWidth, itemRectangle.Width);
				}
				else
				{
					PropertyInfo maxItemWidthProperty = typeof(CheckedListBox).GetProperty("MaxItemWidth", BindingFlags.NonPublic | BindingFlags.Instance);
					if (null != maxItemWidthProperty)
					{
						int maxItemWidth = (int)maxItemWidthProperty.GetValue(box, null);
						itemRectangle.Width = Math.Max(maxItemWidth, itemRectangle.Width);
					}
				}
			}

			CheckedListBoxItemRenderer.DrawItem(DeviceContext.FromHandle(dis.Hdc), box, dis.ItemID, itemRectangle, (DrawItemState)dis.ItemState);
			if (ItemMaskRegion != null)
				ItemMaskRegion.Combine(itemRectangle, WindowsCombineMode.Exclude);

			return true;
		}
	}
}
