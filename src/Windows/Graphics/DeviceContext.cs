using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Drawing;
using Skybound.Windows.InteropServices;

namespace Skybound.Windows.Graphics
{
	/// <summary>
	/// Acts as a wrapper for the device context (draw surface) of a control.
	/// </summary>
	internal class DeviceContext : WindowsGraphicsObject
	{
		/// <summary>
		/// Background mix mode values passed to SetBkMode.
		/// </summary>
		private const int TRANSPARENT = 1;
		private const int OPAQUE = 2;
		/// <summary>
		/// Stock object index for the hollow brush, used so Rectangle draws an outline without
		/// filling.
		/// </summary>
		private const int NULL_BRUSH = 5;

		/// <summary>
		/// Set only by the window constructor; tells ReleaseHandle to hand the DC back with
		/// ReleaseDC instead of deleting it.
		/// </summary>
		private bool ReleaseHWnd;
		private IntPtr HWnd;
		/// <summary>
		/// When set, the handle was borrowed from this Graphics and must be returned with
		/// ReleaseHdc before anything else.
		/// </summary>
		private System.Drawing.Graphics OwnedGraphics;

		/// <summary>Creates a DeviceContext object from a valid HDC.</summary>
		private DeviceContext(IntPtr hdc, bool ownsHandle) : base(hdc, ownsHandle)
		{
		}

		/// <summary>Creates a DeviceContext object from an existing Windows HDC handle.</summary>
		public static DeviceContext FromHandle(IntPtr handle)
		{
			// Wraps a handle the caller owns; disposing this object does not delete it.
			return new DeviceContext(handle, false);
		}

		/// <summary>Creates a memory device context compatible with the screen.</summary>
		public DeviceContext()
		{
			InitializeScreenCompatibleDC();
		}

		/// <summary>
		/// Initializes a new instance of DeviceContext to follow the hwnd.  All GDI
		/// methods will be scoped to the window.
		/// </summary>
		public DeviceContext(IntPtr hwnd)
		{
			if (hwnd == IntPtr.Zero)
			{
				// A zero hwnd gets the DC of the whole screen; HWnd stays zero so ReleaseDC later
				// targets the screen.
				AssignHandle(GetDC(IntPtr.Zero), false);
			}
			else
			{
				// GetWindowDC covers the whole window, including the non-client frame, not just
				// the client area.
				AssignHandle(GetWindowDC(hwnd), false);
				this.HWnd = hwnd;
			}

			// Both GetDC and GetWindowDC handles must be returned through ReleaseDC, never
			// DeleteDC.
			ReleaseHWnd = true;
		}

		private void InitializeScreenCompatibleDC()
		{
			// The display DC is only a template for the compatible memory DC and is deleted right
			// after; the memory DC is owned and deleted on release.
			IntPtr hDisplayDC = CreateDC("DISPLAY", IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			AssignHandle(CreateCompatibleDC(hDisplayDC), true);
			DeleteDC(hDisplayDC);
		}

		/// <summary>
		/// Creates a valid display DC for general painting purposes.  This should not be used
		/// to access the window.  Use a Graphics object with a hwnd for that instead.
		/// </summary>
		internal static DeviceContext CreateDisplayDC()
		{
			return new DeviceContext(CreateDC("DISPLAY", IntPtr.Zero, IntPtr.Zero, IntPtr.Zero), true);
		}

		public DeviceContext(System.Drawing.Graphics graphics)
		{
			this.OwnedGraphics = graphics;

			// The Graphics stays locked by GetHdc until this object is released, so it cannot be
			// drawn to directly meanwhile.
			base.AssignHandle(OwnedGraphics.GetHdc(), false);
		}

		public DeviceContext(WindowsBitmap bitmap)
		{
			// A fresh memory DC has a 1 by 1 monochrome bitmap; selecting the given bitmap keeps
			// the old one on the selection stack.
			InitializeScreenCompatibleDC();
			Select(bitmap);
		}

		/// <summary>Releases the handles owned by the DeviceContext.</summary>
		protected override void ReleaseHandle()
		{
			// The borrowed HDC is returned first, while the Graphics still holds it.
			if (OwnedGraphics != null)
			{
				OwnedGraphics.ReleaseHdc(Handle);
				OwnedGraphics = null;
			}

			// Owned handles come from CreateDC or CreateCompatibleDC and are deleted; window and
			// screen DCs are released instead.
			if (OwnsHandle)
			{
				DeleteDC(Handle);
			}
			else if (ReleaseHWnd)
			{
				ReleaseDC(HWnd, Handle);
				HWnd = IntPtr.Zero;
				ReleaseHWnd = false;
			}

			base.ReleaseHandle();
		}


		/// <summary>
		/// Selects a GDI object into this device context.
		/// </summary>
		public void Select(WindowsGraphicsObject hobject)
		{
			Select(hobject.Handle);
		}

		/// <summary>
		/// Selects a GDI object into this device context.
		/// </summary>
		public void Select(IntPtr hobject)
		{
			// The object displaced by SelectObject is pushed so Unselect can restore it; every
			// Select needs a matching Unselect in reverse order.
			this.SelectionStack.Push(SelectObject(Handle, hobject));
		}

		/// <summary>
		/// Unselects the last object selected into this device context.
		/// </summary>
		public void Unselect()
		{
			// Pops and reselects the previous object; calling it more times than Select throws
			// from the empty stack.
			SelectObject(Handle, (IntPtr)this.SelectionStack.Pop());
		}

		/// <summary>Gets or sets the color of subsequent text drawn in the device context.</summary>
		public Color TextColor
		{
			get { return ColorTranslator.FromWin32(GetTextColor(Handle)); }
			set { SetTextColor(Handle, ColorTranslator.ToWin32(value)); }
		}

		/// <summary>Gets or sets the current background color.</summary>
		/// <remarks>When the value is set to <b>Color.Transparent</b>, the device context's background mode is set appropriately.</remarks>
		public Color BackColor
		{
			get { return ColorTranslator.FromWin32(GetBkColor(Handle)); }
			set
			{
				// Transparent and Empty both switch to transparent mode and leave the stored
				// background color unchanged.
				if (value.Equals(Color.Transparent) || value.Equals(Color.Empty))
				{
					SetBkMode(Handle, TRANSPARENT);
				}
				else
				{
					SetBkMode(Handle, OPAQUE);
					SetBkColor(Handle, ColorTranslator.ToWin32(value));
				}
			}
		}

		/// <summary>Sets or gets the device context's origin (starting point for all drawing).</summary>
		public Point Origin
		{
			get
			{
				// Origin is read and written in logical coordinates of this DC.
				POINTAPI p;
				GetWindowOrgEx(Handle, out p);
				return new Point(p.X, p.Y);
			}
			set
			{
				POINTAPI p;
				SetWindowOrgEx(Handle, value.X, value.Y, out p);
			}
		}

		/// <summary>Offsets the device context's origin by the specifies 'x' and 'y' values.</summary>
		/// <param name="x">The number of pixels to offset the x-coordinate.</param>
		/// <param name="y">The number of pixels to offset the y-coordinate.</param>
		/// <returns>The previous origin of the device context.</returns>
		public Point OffsetOrigin(int x, int y)
		{
			POINTAPI p;
			GetWindowOrgEx(Handle, out p);

			// SetWindowOrgEx writes the old origin back into p, so the return value is the origin
			// before the offset. From origin (5, 5) with x 10 the origin becomes (15, 5) and (5,
			// 5) is returned.
			SetWindowOrgEx(Handle, p.X + x, p.Y + y, out p);

			return new Point(p.X, p.Y);
		}

		/// <summary>Gets the region this contex is clipped to.</summary>
		/// <returns>A WindowsRegion representing the clipped region, or null if there is no clipping.</returns>
		public WindowsRegion GetClip()
		{
			// GetClipRgn fills a region that exists already, and returns 1 when there is a clip.
			WindowsRegion rgn = new WindowsRegion(System.Drawing.Rectangle.Empty);
			if (GetClipRgn(Handle, rgn.Handle) == 1) return rgn;
			rgn.Dispose();
			return null;
		}

		/// <summary>Sets the clip of this device context.</summary>
		/// <param name="rgn">The region to clip to.</param>
		public void SetClip(WindowsRegion rgn)
		{
			// A null or empty region clears clipping, since a zero region handle resets the clip.
			SelectClipRgn(Handle, rgn == null || rgn.IsEmpty ? IntPtr.Zero : rgn.Handle);
		}

		/// <summary>Combines a rectangle with the current clip.</summary>
		/// <param name="rect">The rectangle to combine with the current clip.</param>
		/// <param name="mode">Windows mode used for combining the new clip with the existing clip.</param>
		/// <returns>A WindowsRegion representing the old clipped region, or null if there is no clipping.</returns>
		public WindowsRegion CombineClip(Rectangle rect, WindowsCombineMode mode)
		{
			// The temporary region is disposed right after the combine; the DC keeps its own copy
			// of the clip.
			using (WindowsRegion rgn = new WindowsRegion(rect))
			{
				return CombineClip(rgn, mode);
			}
		}

		/// <summary>Combines a region with the current clip.</summary>
		/// <param name="rgn">The region to combine with the existing clip.</param>
		/// <param name="mode">Windows mode used for combining the new clip with the existing clip.</param>
		/// <returns>A WindowsRegion representing the old clipped region, or null if there is no clipping.</returns>
		public WindowsRegion CombineClip(WindowsRegion rgn, WindowsCombineMode mode)
		{
			// The old clip is captured before the combine so the caller can restore it.
			WindowsRegion old = GetClip();

			if (rgn != null)
			{
				// Any other mode is ignored and the clip is left as it was.
				switch (mode)
				{
					case WindowsCombineMode.Union:
					case WindowsCombineMode.Intersect:
					case WindowsCombineMode.Xor:
					case WindowsCombineMode.Exclude:

						ExtSelectClipRgn(Handle, rgn.Handle, (int)mode);
						break;

				}
			}

			return old;
		}

		/// <summary>Offsets the current clip by the specified x and y coordinates.</summary>
		/// <param name="x">Specifies the number of logical units to move left or right.</param>
		/// <param name="y">Specifies the number of logical units to move up or down</param>
		public void OffsetClip(int x, int y)
		{
			OffsetClipRgn(Handle, x, y);
		}

		/// <summary>Fills a rectangle in the device context using the given color as a brush.</summary>
		/// <param name="color">The color to use as a brush.</param>
		/// <param name="bounds">The rectangle to draw to.</param>
		public void FillRectangle(Color color, Rectangle bounds)
		{
			using (WindowsBrush brush = new WindowsBrush(color))
			{
				FillRectangle(brush, bounds);
			}
		}

		/// <summary>Fills a rectangle in the device context using the given brush.</summary>
		/// <param name="brush">The brush to fill with.</param>
		/// <param name="bounds">The rectangle to draw to.</param>
		public void FillRectangle(WindowsBrush brush, Rectangle bounds)
		{
			FillRectangle(brush, bounds.X, bounds.Y, bounds.Width, bounds.Height);
		}

		/// <summary>Fills a rectangle in the device context using the given brush.</summary>
		/// <param name="brush">The brush to fill with.</param>
		/// <param name="x">The left edge of the rectangle.</param>
		/// <param name="y">The top edge of the rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		public void FillRectangle(WindowsBrush brush, int x, int y, int width, int height)
		{
			// Get the current origin of the device context
			Point prevOrigin = Origin;

			// Align the brush origin with the rectangle
			SetBrushOrgEx(Handle, x - prevOrigin.X, y - prevOrigin.Y, 0);

			// RECT takes right and bottom edges, not width and height; FillRect leaves out the
			// right and bottom edges.
			RECT rect = new RECT(x, y, x + width, y + height);
			FillRect(Handle, ref rect, brush.Handle);
		}

		/// <summary>Fills a region with the color.</summary>
		/// <param name="color">A color used to fill the region.</param>
		/// <param name="region">The region to fill.</param>
		public void FillRegion(Color color, WindowsRegion region)
		{
			using (WindowsBrush brush = new WindowsBrush(color))
			{
				FillRegion(brush, region);
			}
		}

		/// <summary>Fills a region with a brush.</summary>
		/// <param name="brush">The brush used to fill the region.</param>
		/// <param name="region">The region to fill.</param>
		public void FillRegion(WindowsBrush brush, WindowsRegion region)
		{
			FillRgn(Handle, region.Handle, brush.Handle);
		}

		/// <summary>Draws the outline of a rectangle using the given color.</summary>
		public void DrawRectangle(Color color, Rectangle bounds)
		{
			using (WindowsPen pen = new WindowsPen(color))
			{
				DrawRectangle(pen, bounds);
			}
		}

		/// <summary>Draws the outline of a rectangle using the given pen.</summary>
		public void DrawRectangle(WindowsPen pen, Rectangle bounds)
		{
			// The pen and the hollow brush are pushed in that order and popped twice, which
			// restores the previous brush and then the previous pen.
			Select(pen);
			Select(GetStockObject(NULL_BRUSH));
			Rectangle(Handle, bounds.X, bounds.Y, bounds.Right, bounds.Bottom);
			Unselect();
			Unselect();
		}


		/// <summary>Draws a bitmap in the device context.</summary>
		public void DrawBitmap(WindowsBitmap bitmap, Rectangle dest, Rectangle source)
		{
			// A temporary memory DC holds the bitmap only for the copy and is disposed afterwards.
			using (DeviceContext dc = new DeviceContext(bitmap))
			{
				DrawFromDevice(dc, dest, source);
			}
		}

		public void DrawFromDevice(DeviceContext dc, Rectangle dest, Point source)
		{
			// Copies pixels one to one with the SRCCOPY raster operation; the source size equals
			// the destination size.
			BitBlt(Handle, dest.X, dest.Y, dest.Width, dest.Height, dc.Handle, source.X, source.Y, 0x00CC0020);
		}

		public void DrawFromDevice(DeviceContext dc, Rectangle dest, Rectangle source)
		{
			// Scales the source rectangle to fill the destination, also with SRCCOPY.
			StretchBlt(
				Handle,
				dest.X, dest.Y, dest.Width, dest.Height,
				dc.Handle, source.X, source.Y, source.Width, source.Height,
				0x00CC0020);
		}

		[DllImport("gdi32", CharSet = CharSet.Auto)]
		private extern static IntPtr CreateDC(string lpDriverName, IntPtr lpDeviceName, IntPtr lpOutput, IntPtr lpInitData);

		[DllImport("gdi32")]
		private extern static IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32")]
		private extern static int DeleteDC(IntPtr hdc);

		[DllImport("user32")]
		private extern static IntPtr GetDC(IntPtr hwnd);

		[DllImport("user32")]
		private extern static IntPtr GetWindowDC(IntPtr hwnd);

		[DllImport("user32")]
		private extern static int ReleaseDC(IntPtr hwnd, IntPtr hdc);

		/// <summary>Selects an object into the specified device context. The new object replaces the previous object of the same type.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <param name="hObject">Handle to the object to be selected. The specified object must have been created by using one of the following functions.</param>
		/// <returns>If the selected object is not a region and the function succeeds, the return value is the handle of the object being replaced.</returns>
		[DllImport("gdi32")]
		private extern static IntPtr SelectObject(IntPtr hdc, IntPtr hObject);

		/// <summary>Retrieves the current text color for the specified device context.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <returns>The value of the current text color as a COLORREF value. If an error occurs, the return value is CLR_INVALID.</returns>
		[DllImport("gdi32")]
		private extern static int GetTextColor(IntPtr hdc);

		/// <summary>Sets the text color for the specified device context to the specified color.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <param name="crColor">Specifies the color to be used as the text color.</param>
		/// <returns>The previous text color of an error occured.</returns>
		[DllImport("gdi32")]
		private extern static int SetTextColor(IntPtr hdc, int crColor);

		/// <summary>Retrieves the current background color for the specified device context.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <returns>The background color value for the specified device context. If the background color is a solid color, the return value specifies the color as a COLORREF value. If the background color is a dithered color, the return value specifies the solid color closest to the dithered color used by the background brush.</returns>
		[DllImport("gdi32")]
		private extern static int GetBkColor(IntPtr hdc);

		/// <summary>Sets the background color for the specified device context to the specified color.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <param name="crColor">Specifies the new background color.</param>
		/// <returns>The previous background color, or CLR_INVALID if the operation failed.</returns>
		[DllImport("gdi32")]
		private extern static int SetBkColor(IntPtr hdc, int crColor);

		/// <summary>Retrieves the current background mix mode of a device context.  The background mix mode is used with text, hatched brushes, and pen styles that are not solid lines.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <returns>If the function succeeds, the return value specifies the background mix mode as OPAQUE or TRANSPARENT. If the function fails, the return value is 0.</returns>
		[DllImport("gdi32")]
		private extern static int GetBkMode(IntPtr hdc);

		/// <summary>Sets the background mix mode of the specified device context. The background mix mode is used with text, hatch brushes, and pen styles that are not solid lines.</summary>
		/// <param name="hdc">Handle to the device context</param>
		/// <param name="nBkMode">The background mode OPAQUE or TRANSPARENT.</param>
		/// <returns>The previous background mix mode (OPAQUE or TRANSPARENT). If an error occurs, the return value is 0.</returns>
		[DllImport("gdi32")]
		private extern static int SetBkMode(IntPtr hdc, int nBkMode);

		/// <summary>Sets the brush origin that GDI assigns to the next brush an application selects into the specified device context.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <param name="nXOrg">Specifies the x-coordinate, in device units, of the new brush origin. If this value is greater than the brush width, its value is reduced using the modulo function (mod) for the brush width.</param>
		/// <param name="nYOrg">Specifies the y-coordinate, in device units, of the new brush origin. If this value is greater than the brush height, its value is reduced using the modulo function (mod) for the brush height.</param>
		/// <param name="lppt">Pointer to a POINT structure that receives the previous brush origin in device units. If this parameter is NULL, the previous brush's origin is not returned.</param>
		/// <returns>If the function succeeds, the return value is nonzero.  If the function fails, the return value is zero.</returns>
		[DllImport("gdi32")]
		private extern static int SetBrushOrgEx(IntPtr hdc, int nXOrg, int nYOrg, int lppt);

		/// <summary>Retrieves the x-coordinate and y-coordinate of the window origin for the device context.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <param name="lpPoint">Pointer to a POINT structure that receives the device-context window's origin in logical coordinates.</param>
		/// <returns>If the function succeeds, the return value is nonzero.  If the function fails, the return value is zero.</returns>
		[DllImport("gdi32")]
		private extern static int GetWindowOrgEx(IntPtr hdc, out POINTAPI lpPoint);

		/// <summary>Specifies the window origin of a device context (DC).</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <param name="nX">Specifies the x-coordinate, in logical units, of the new window origin.</param>
		/// <param name="nY">Specifies the y-coordinate, in logical units, of the new window origin.</param>
		/// <param name="lpPoint">Pointer to a POINT structure that receives the previous origin of the window in logical coordinates.</param>
		/// <returns>If the function succeeds, the return value is nonzero.  If the function fails, the return value is zero.</returns>
		[DllImport("gdi32")]
		private extern static int SetWindowOrgEx(IntPtr hdc, int nX, int nY, out POINTAPI lpPoint);

		/// <summary>Retrieves a handle identifying the current application-defined clipping region for the specified device context.</summary>
		[DllImport("gdi32")]
		private extern static int GetClipRgn(IntPtr hdc, IntPtr hRgn);

		/// <summary>The SelectClipRgn function selects a region as the current clipping region for the specified device context.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <param name="hRgn">Handle to the region to be selected. This handle must be NULL if the specified region is to be reset.</param>
		/// <returns>The return value specifies the type of the region that the function obtains. It can be one of the following values.</returns>
		[DllImport("gdi32")]
		private extern static int SelectClipRgn(IntPtr hdc, IntPtr hRgn);

		[DllImport("user32")]
		private extern static int FillRect(IntPtr hdc, ref RECT lpRect, IntPtr hBrush);

		[DllImport("gdi32")]
		private extern static int FillRgn(IntPtr hdc, IntPtr hRgn, IntPtr hBrush);

		[DllImport("gdi32")]
		private extern static int Rectangle(IntPtr hdc, int X1, int Y1, int X2, int Y2);

		[DllImport("gdi32")]
		private extern static IntPtr GetStockObject(int nIndex);

		[DllImport("gdi32")]
		private extern static int BitBlt(
			IntPtr hDestDC, int x, int y, int nWidth, int nHeight, IntPtr hSrcDC,
			int xSrc, int ySrc, int dwRop);

		[DllImport("gdi32")]
		private extern static int StretchBlt(
			IntPtr hdc, int x, int y, int nWidth, int nHeight,
			IntPtr hSrcDC, int xSrc, int ySrc, int nSrcWidth, int nSrcHeight,
			int dwRop);

		/// <summary>Creates a new clipping region from the intersection of the current clipping region and the specified region.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <param name="hRgn">Handle to the region to be selected. The region specified by this handle must have been created by using the CreateRectRgn, CreateRectRgnIndirect, CreateEllipticRgn, or CreatePolygonRgn function.</param>
		/// <param name="fnMode">Specifies an operation to perform on the region.  This parameter can be one or more of the following values with the exception of RGN_COPY.</param>
		/// <returns>The return value specifies the region's complexity and can be one of the values in the following table.</returns>
		[DllImport("gdi32")]
		private extern static int ExtSelectClipRgn(IntPtr hdc, IntPtr hRgn, int fnMode);

		/// <summary>The OffsetClipRgn function moves the clipping region of a device context by the specified offsets.</summary>
		/// <param name="hdc">Handle to the device context.</param>
		/// <param name="x">Specifies the number of logical units to move left or right.</param>
		/// <param name="y">Specifies the number of logical units to move up or down</param>
		/// <returns>The return value specifies the new region's complexity and can be one of the values as described in WindowsRegion</returns>
		[DllImport("gdi32")]
		private extern static int OffsetClipRgn(IntPtr hdc, int x, int y);
			

		/// <summary>
		/// Holds the objects displaced by Select, most recent on top, for Unselect to put back.
		/// </summary>
		private System.Collections.Stack SelectionStack = new Stack();
	}
}
