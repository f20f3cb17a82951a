using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Skybound.Windows.Graphics
{
	/// <summary>
	/// Wraps a wrapper for the Win32 HBRUSH structure.
	/// </summary>
	internal class WindowsBrush : WindowsGraphicsObject
	{
		/// <summary>
		/// Creates a new WindowsBrush wrapper from a Color.
		/// </summary>
		/// <param name="color">The color of the brush.</param>
		/// <returns>A new WindowsBrush object.</returns>
		public WindowsBrush(Color color) : base(CreateSolidBrush(ColorTranslator.ToWin32(color)), true)
        {
		}

		/// <summary>Creates a new WindowsBrush wrapper from a bitmap.</summary>
		/// <param name="bitmap">The bitmap to use as a pattern brush.</param>
		/// <returns>A new WindowsBrush object.</returns>
		public WindowsBrush(WindowsBitmap bitmap) : base(CreatePatternBrush(bitmap.Handle), true)
        {
		}

		/// <summary>Creates a logical brush that has the specified hatch pattern and color.</summary>
		/// <param name="lHatchStyle">Specifies the hatch style of the brush.</param>
		/// <param name="crColor">Specifies the foreground color of the brush. This parameter must be a COLORREF value unless DIB_PAL_COLORS is specified for the wUsage parameter.</param>
		/// <returns>If the function succeeds, the return value is the handle to the newly created logical brush.  If an error occurs, zero is returned.</returns>
		[DllImport("gdi32")]
		private extern static IntPtr CreateHatchBrush(int lHatchStyle, int crColor);

		/// <summary>Creates a logical brush that has the color specified by the crColor parameter.</summary>
		/// <param name="crColor">Specifies the brush color. This parameter must be a COLORREF value unless DIB_PAL_COLORS is specified for the wUsage parameter.</param>
		/// <returns>If the function succeeds, the return value is the handle to the newly created logical brush.  If an error occurs, zero is returned.</returns>
		[DllImport("gdi32")]
		private extern static IntPtr CreateSolidBrush(int crColor);

		/// <summary>Creates a logical brush with the specified bitmap pattern. The bitmap can be a device-dependent bitmap or a DIB section.</summary>
		/// <param name="hBitmap">Handle to the bitmap to be used to create the logical brush.</param>
		/// <returns>If the function succeeds, the return value is the handle to the newly created logical brush.  If an error occurs, zero is returned.</returns>
		[DllImport("gdi32")]
		private extern static IntPtr CreatePatternBrush(IntPtr hBitmap);
	}
}
