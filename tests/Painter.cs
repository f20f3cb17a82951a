using System;
using System.Drawing;
using System.Windows.Forms;
using Skybound.Windows.Graphics;
using Skybound.Windows.InteropServices;

namespace Skybound.VisualStyles.Tests
{
	/// <summary>Paints a control through its subclass into a bitmap, as a parent's WM_PRINTCLIENT does.</summary>
	static class Painter
	{
		/// <param name="clip">where the caller's DC lets the control paint; empty for everywhere</param>
		public static Bitmap Print(Control control, Rectangle clip = default)
		{
			Size size = control.ClientSize;
			using (WindowsBitmap bitmap = new WindowsBitmap(size.Width, size.Height))
			using (DeviceContext dc = new DeviceContext(bitmap))
			using (WindowsRegion region = new WindowsRegion(clip))
			{
				dc.FillRectangle(Color.Magenta, new Rectangle(Point.Empty, size));
				dc.SetClip(region);
				User32.SendMessage(control.Handle, Msgs.WM_PRINTCLIENT, dc.Handle, new IntPtr(User32.PRF_CLIENT));
				Bitmap image = new Bitmap(size.Width, size.Height);
				using (Graphics g = Graphics.FromImage(image))
				using (DeviceContext target = new DeviceContext(g))
					target.DrawFromDevice(dc, new Rectangle(Point.Empty, size), Point.Empty);
				return image;
			}
		}
	}
}
