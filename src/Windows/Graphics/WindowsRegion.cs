/*
 * Wraps a GDI region handle. It can be built from a GDI+ Region, a rectangle, a rectangle minus
 * another, or a window's update region, or it can adopt an existing handle with or without
 * ownership. Combining either changes this region in place or, through the static overload, yields
 * a new owned region, cloning one input when the other is null. Bounds and hit tests query GDI on
 * the held handle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Skybound.Windows.InteropServices;


namespace Skybound.Windows.Graphics
{

	internal class WindowsRegion : WindowsGraphicsObject
	{

		#region - Imports -

		[DllImport("gdi32", EntryPoint = "CreateRectRgn")]
		private static extern IntPtr CreateRectRgn(int X1, int Y1, int X2, int Y2);

		[DllImport("gdi32", EntryPoint = "CombineRgn")]
		private static extern int CombineRgn(IntPtr hDestRgn, IntPtr hSrcRgn1, IntPtr hSrcRgn2, int nCombineMode);

		[DllImport("user32", EntryPoint = "GetUpdateRgn")]
		private static extern int GetUpdateRgn(IntPtr hwnd, IntPtr hRgn, bool fErase);

		[DllImport("gdi32", EntryPoint = "GetRgnBox")]
		private static extern int GetRgnBox(IntPtr hRgn, out RECT lpRect);

		[DllImport("gdi32", EntryPoint = "OffsetRgn")]
		private static extern int OffsetRgn(IntPtr hRgn, int x, int y);

		[DllImport("gdi32", EntryPoint = "RectInRegion")]
		private static extern bool RectInRegion(IntPtr hRgn, ref RECT lpRect);

		#endregion

		/// <summary>
		/// Region.GetHrgn needs a Graphics, so every conversion shares this one-pixel bitmap's
		/// Graphics.
		/// </summary>
		private static readonly System.Drawing.Graphics MeasureGraphics = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));

		public WindowsRegion(Region region)
		{
			AssignHandle(region.GetHrgn(MeasureGraphics), true);
		}

		public WindowsRegion(Rectangle rectangle)
		{
			AssignHandle(CreateRectRgn(rectangle.X, rectangle.Y, rectangle.Right, rectangle.Bottom), true);
		}

		public WindowsRegion(Rectangle rectangle, Rectangle exclude)
		{
			AssignHandle(CreateRectRgn(rectangle.X, rectangle.Y, rectangle.Right, rectangle.Bottom), true);

			// The excluded rectangle lives in a temporary region, which is disposed right after it
			// is subtracted.
			using (WindowsRegion xRegion = new WindowsRegion(exclude))
				Combine(xRegion, WindowsCombineMode.Exclude);
		}

		public WindowsRegion(IntPtr windowHandle, bool eraseUpdateRegion)
		{
			// Starts from an empty region so GetUpdateRgn has a valid handle to copy the window's
			// update region into; eraseUpdateRegion is passed on as its erase flag.
			AssignHandle(CreateRectRgn(0, 0, 0, 0), true);
			GetUpdateRgn(windowHandle, Handle, eraseUpdateRegion);
		}

		private WindowsRegion()
		{
		}

		public static WindowsRegion FromHandle(IntPtr hrgn)
		{
			return FromHandle(hrgn, false);
		}

		internal static WindowsRegion FromHandle(IntPtr hrgn, bool ownsHandle)
		{
			WindowsRegion wr = new WindowsRegion();
			wr.AssignHandle(hrgn, ownsHandle);
			return wr;
		}


		#region - Properties -

		public Rectangle Bounds
		{
			get
			{
				RECT rc;
				// A zero result from GetRgnBox is reported as an empty rectangle.
				if (GetRgnBox(Handle, out rc) == 0)
					return Rectangle.Empty;
				return rc.ToRectangle();
			}
		}

		public bool IsEmpty
		{
			get { return (Handle == IntPtr.Zero || Bounds == Rectangle.Empty); }
		}

		#endregion

		public void Offset(int x, int y)
		{
			OffsetRgn(Handle, x, y);
		}

		public void Combine(Rectangle combine, WindowsCombineMode mode)
		{
			using (WindowsRegion xCombine = new WindowsRegion(combine))
				Combine(xCombine, mode);
		}

		public void Combine(WindowsRegion combine, WindowsCombineMode mode)
		{
			if (combine != null)
				switch (mode)
				{
					case WindowsCombineMode.Union:
					case WindowsCombineMode.Intersect:
					case WindowsCombineMode.Xor:
					case WindowsCombineMode.Exclude:
						// Passing this handle as both destination and first source rewrites the
						// region in place, and the enum value goes straight to GDI as the mode. A
						// null argument leaves the region unchanged.
						CombineRgn(Handle, Handle, combine.Handle, (int) mode);
						break;
					default:
						throw new ArgumentOutOfRangeException("mode");
				}
		}

		public static WindowsRegion Combine(WindowsRegion first, WindowsRegion second, WindowsCombineMode mode)
		{
			if (first == null)
				return (second == null) ? null : second.Clone();
			if (second == null)
				return first.Clone();

			switch (mode)
			{
				case WindowsCombineMode.Union:
				case WindowsCombineMode.Intersect:
				case WindowsCombineMode.Xor:
				case WindowsCombineMode.Exclude:
					// The result starts as an empty rectangle region and is overwritten by the
					// combination. The caller gets a new owned handle, and both inputs stay
					// untouched.
					WindowsRegion wr = new WindowsRegion(Rectangle.Empty);
					CombineRgn(wr.Handle, first.Handle, second.Handle, (int) mode);
					return wr;
				default:
					throw new ArgumentOutOfRangeException("mode");
			}
		}

		public bool IntersectsWith(Rectangle rect)
		{
			RECT rc = new RECT(rect);
			return RectInRegion(Handle, ref rc);
		}

		public WindowsRegion Clone()
		{
			IntPtr hrgn = CreateRectRgn(0, 0, 0, 0);
			// Copies this region into a fresh handle owned by the clone; copy mode ignores the
			// second source, so zero is passed.
			CombineRgn(hrgn, Handle, IntPtr.Zero, 5);	// RGN_COPY
			return WindowsRegion.FromHandle(hrgn, true);
		}

	}

}
