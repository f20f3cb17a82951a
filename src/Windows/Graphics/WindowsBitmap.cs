using System;
using System.Drawing;
using System.Runtime.InteropServices;


namespace Skybound.Windows.Graphics
{

	//		<summary>
	//		Represents an off-screen bitmap.
	//		</summary>
	internal class WindowsBitmap : WindowsGraphicsObject
	{

		#region - Structures -

		// BITMAP structure
		[StructLayout(LayoutKind.Sequential)]
		private struct BITMAP
		{
			public int bmType;
			public int bmWidth;
			public int bmHeight;
			public int bmWidthBytes;
			public short bmPlanes;
			public short bmBitsPixel;
			public IntPtr bmBits;
		}

		// DIBSECTION structure
		[StructLayout(LayoutKind.Sequential)]
		private struct DIBSECTION
		{
			public BITMAP dsBm;
			public BITMAPINFOHEADER dsBmih;
			public int dsBitfields0;
			public int dsBitfields1;
			public int dsBitfields2;
			public IntPtr dshSection;
			public int dsOffset;
		}

		// BITMAPINFO structure
		[StructLayout(LayoutKind.Sequential)]
		private struct BITMAPINFO
		{
			public BITMAPINFOHEADER bmiHeader;
			public uint bmiColors;
		}

		// BITMAPINFOHEADER structure
		[StructLayout(LayoutKind.Sequential)]
		private struct BITMAPINFOHEADER
		{
			public int biSize;
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public int biCompression;
			public int biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public int biClrUsed;
			public int biClrImportant;
		}

		#endregion

		#region - Module Declarations -

		private const int DIB_RGB_COLORS = 0;
		private const int BI_RGB = 0;

		[DllImport("gdi32", EntryPoint = "CreateCompatibleBitmap")]
		private static extern IntPtr CreateCompatibleBitmap(
			IntPtr hdc,
			int width,
			int height
		);

		[DllImport("user32", EntryPoint = "LoadBitmap", CharSet = CharSet.Auto)]
		private static extern IntPtr LoadBitmap(
			IntPtr hInstance,
			string bitmapName
		);

		[DllImport("gdi32", CharSet = CharSet.Auto)]
		private static extern IntPtr GetObject(
			IntPtr hObject,
			int cbBuffer,
			out BITMAP obj
		);

		[DllImport("gdi32", CharSet = CharSet.Auto)]
		private static extern IntPtr GetObject(
			IntPtr hObject,
			int cbBuffer,
			out DIBSECTION obj
		);

		[DllImport("gdi32", EntryPoint = "CreateBitmap")]
		private static extern IntPtr CreateBitmap(
			int width,
			int height,
			int planes,
			int bitCount,
			IntPtr lpBits
		);

		[DllImport("gdi32", EntryPoint = "CreateDIBSection")]
		private static extern IntPtr CreateDIBSection(
			IntPtr hdc,
			ref BITMAPINFO pBitmapInfo,
			int iUsage,
			out IntPtr ppvBits,
			IntPtr hSection,
			int dwOffset
		);

		[DllImport("gdi32", EntryPoint = "CreateDIBitmap")]
		private static extern IntPtr CreateDIBitmap(
			IntPtr hdc,
			ref BITMAPINFOHEADER lpInfoHeader,
			int dwUsage,
			IntPtr lpInitBits,
			ref BITMAPINFO lpInitInfo,
			int wUsage
		);

		private const int LR_CREATEDIBSECTION = 0x00002000;

		[DllImport("user32", CharSet = CharSet.Auto)]
		private static extern IntPtr LoadImage(
			IntPtr hInst,
			string name,
			int uType,
			int cxDesired,
			int cyDesired,
			int fuLoad
		);

		#endregion

		// The bits of this bitmap, if in a raw format
		private IntPtr BitsPtr;
		// The bitmap infomration for this bitmap
		private BITMAPINFO BitmapInfo;


		public WindowsBitmap(int width, int height)
			: this(width, height, WindowsBitmapFormat.DisplayCompatible)
		{
		}

		/// <summary>
		/// Display-compatible and monochrome bitmaps leave BitsPtr at zero; Format tells them
		/// apart by their depth.
		/// </summary>
		public WindowsBitmap(int width, int height, WindowsBitmapFormat format)
		{
			//		<summary>
			//		Creates a new bitmap with size width and height, in
			//		the given layout format.
			//		</summary>

			IntPtr hbitmap;
			using (DeviceContext dc = DeviceContext.CreateDisplayDC())
			{
				if (format == WindowsBitmapFormat.DisplayCompatible)
				{
					// Create a bitmap that is compatible with display device.
					hbitmap = CreateCompatibleBitmap(dc.Handle, width, height);
				}
				else if (format == WindowsBitmapFormat.Format1bpp)
				{
					// One plane at one bit per pixel gives a monochrome bitmap that does not
					// depend on the display DC.
					hbitmap = CreateBitmap(width, height, 1, 1, IntPtr.Zero);
				}
				else
				{
					BitmapInfo.bmiHeader.biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
					BitmapInfo.bmiHeader.biWidth = width;
					// A positive height gives a bottom-up DIB, with the first row in memory being
					// the bottom of the image.
					BitmapInfo.bmiHeader.biHeight = height;
					BitmapInfo.bmiHeader.biPlanes = 1;
					BitmapInfo.bmiHeader.biBitCount = (short) format;
					BitmapInfo.bmiHeader.biCompression = BI_RGB;
					// The format's numeric value is used as bits per pixel: 100x50 at 32 gives
					// 100*50*32/8 = 20000 bytes.
					BitmapInfo.bmiHeader.biSizeImage = width * height * (int) format / 8;
					// On success BitsPtr points to the pixel memory, which belongs to the section
					// and lives as long as the handle.
					hbitmap = CreateDIBSection(dc.Handle, ref BitmapInfo, DIB_RGB_COLORS, out BitsPtr, IntPtr.Zero, 0);	// Might set -1 for default alignment
				}
			}

			AssignHandle(hbitmap, true);
		}

		public WindowsBitmap(IntPtr hmodule, string resourceName)
			: this(hmodule, resourceName, false)
		{
		}

		public WindowsBitmap(IntPtr hmodule, string resourceName, bool originalFormat)
		{
			//		<summary>
			//		Creates a new bitmap from a resource specified
			//		by the hmodule handle.
			//		</summary>
			//		<param name="hmodule">
			//      An hmodule handle to the library or application from which the resource is found.
			// 
			//      To load an existing OEM image, set this parameter to zero.
			//		</param>
			//		<param name="resourceName">
			//		A resource identifier having one of the following values:
			// 
			//      Integer ID of a bitmap resource.
			//      Null-terminated string pointer to a bitmap resource name.
			// 
			//      To load an existing OEM image, this string must have one of
			//      the values from the Windows .Include file.
			//</param>
			//		<param name="originalFormat">
			//			True to use the format on the file, false to use the current display format.
			//		</param>
			if (resourceName == null)
				throw new ArgumentNullException("resourceName");

			// Without LR_CREATEDIBSECTION the image is loaded as a device-dependent bitmap.
			IntPtr hbitmap = LoadImage(hmodule, resourceName, 0, 0, 0, originalFormat ? LR_CREATEDIBSECTION : 0);

			if (hbitmap == IntPtr.Zero)
				throw new ArgumentException(string.Format("No bitmap resource named '{0}' could be found in the HMODULE 0x{1:X}.", resourceName, hmodule), "resourceName");

			DIBSECTION dibSection;
			// For a device-dependent bitmap bmBits comes back zero, so Format then reports
			// DisplayCompatible.
			GetObject(hbitmap, Marshal.SizeOf(typeof(DIBSECTION)), out dibSection);
			BitsPtr = dibSection.dsBm.bmBits;
			BitmapInfo.bmiHeader = dibSection.dsBmih;

			AssignHandle(hbitmap, true);
		}

		public static WindowsBitmap FromHandle(IntPtr handle)
		{
			// Wraps without ownership; the caller still has to delete the handle.
			return new WindowsBitmap(handle, false);
		}

		private WindowsBitmap(IntPtr handle, bool ownsHandle)
			: base(handle, ownsHandle)
		{
		}

		public WindowsBitmap CreateCompatibleBitmap(DeviceContext dc)
		{
			//This method can be called on a bitmap not created for
			//a particular device context.This method creates a new Bitmap
			//not initially selected for a device,that is compatible with that device context.
			if (Format == WindowsBitmapFormat.DisplayCompatible)
				throw new InvalidOperationException("The bitmap is already in a compatible format.");
			// Below 15 bits per pixel a color table is needed, and BitmapInfo holds room for just
			// one color entry.
			if (BitsPerPixel < 15)
				throw new NotSupportedException("Only bitmaps with a color depth of 15-bits per pixel or higher may be converted to a compatible bitmap using this method.");
			// The new bitmap owns its handle and is filled from this bitmap's bits.
			return new WindowsBitmap(CreateDIBitmap(dc.Handle, ref BitmapInfo.bmiHeader, 4, BitsPtr, ref BitmapInfo, DIB_RGB_COLORS), true);	// CBM_INIT
		}

		public WindowsBitmapFormat Format
		{
			//		<summary>
			//		Gets the format of this bitmap.
			//		</summary>
			//		<remarks>
			//		A bitmap created by
			//		<see cref="Bitmap(int,int)"/>
			//		CreateCompatibleBitmap
			//		(native version) is compatible with the current display device.
			//		This format has a format of
			//		<see cref="BitmapFormat.DisplayCompatible"/>.
			//		</remarks>
			get
			{
				// A non-zero BitsPtr means a DIB, whose format value equals its bit depth, e.g. 32
				// bpp maps to value 32. A monochrome bitmap has no bits pointer either; its depth
				// of 1 tells it apart.
				if (BitsPtr == IntPtr.Zero && BitsPerPixel != 1)
					return WindowsBitmapFormat.DisplayCompatible;
				else
					return (WindowsBitmapFormat) BitsPerPixel;
			}
		}

		/// <summary>
		/// -1 marks size and depth as not yet read from the handle.
		/// </summary>
		private int _Width = -1;
		private int _Height;
		private int _BitsPerPixel;

		public Size Size
		{
			//		<summary>
			//		Gets the size of this bitmap.
			//		</summary>
			get
			{
				// The bitmap is queried once; later calls use the cached width, height and depth.
				if (_Width == -1 || Height == -1)
				{
					// Wasn't passed in CreateDDB
					// Get bitmap data, populate information packet
					BITMAP bitmap;
					GetObject(Handle, Marshal.SizeOf(typeof(BITMAP)), out bitmap);
					_Width = bitmap.bmWidth;
					_Height = bitmap.bmHeight;
					_BitsPerPixel = bitmap.bmBitsPixel;
				}
				return new Size(_Width, _Height);
			}
		}

		public int Width
		{
			// Until the first read, these go through Size so the cache gets filled.
			get { return (_Width == -1) ? Size.Width : _Width; }
		}

		public int Height
		{
			get { return (_Width == -1) ? Size.Height : _Height; }
		}

		public int BitsPerPixel
		{
			get
			{
				// Reading Size fills _BitsPerPixel on first use; the width itself is discarded.
				int w = Size.Width;
				return _BitsPerPixel;
			}
		}

	}

}
