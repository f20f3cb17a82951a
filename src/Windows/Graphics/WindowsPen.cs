/*
 * Wraps a GDI pen created with style 0, one pixel wide, in the given color converted to a Win32
 * color value.
 */
namespace Skybound.Windows.Graphics
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;

	internal class WindowsPen : WindowsGraphicsObject
	{
		private WindowsPen()
		{
		}

		public WindowsPen(Color color)
			: base(CreatePen(0, 1, ColorTranslator.ToWin32(color)), true)
		{
		}

		[DllImport("gdi32", EntryPoint="CreatePen")]
		private static extern IntPtr CreatePen(int penStyle, int width, int color);
	}
}
