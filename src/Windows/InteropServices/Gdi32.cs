/*
 * Declares GDI entry points for graphics modes, world transforms, parallelogram block transfers
 * and text output.
 */
using System;
using System.Runtime.InteropServices;

namespace Skybound.Windows.InteropServices
{
	sealed class Gdi32
	{
		/// <summary>
		/// A transform set through SetWorldTransform takes effect only while the context is in
		/// GM_ADVANCED mode.
		/// </summary>
		public const int GM_ADVANCED	= 2;
		public const int GM_COMPATIBLE	= 1;

		[DllImport("gdi32")]
		public static extern int SetGraphicsMode(IntPtr hdc, int iMode);

		[DllImport("gdi32")]
		public static extern bool GetWorldTransform(IntPtr hdc, out XFORM lpXform);
		[DllImport("gdi32")]
		public static extern int SetWorldTransform(IntPtr hdc, ref XFORM lpXform);

		[DllImport("gdi32")]
		public static extern int PlgBlt(IntPtr hdcDest, ref POINTAPI lpPoint, IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidth, int nHeight, IntPtr hbmMask, int xMask, int yMask);

		[DllImport("gdi32", CharSet=CharSet.Auto)]
		public static extern int TextOut(IntPtr hdc, int x, int y, string lpString, int nCount);
	}
}
