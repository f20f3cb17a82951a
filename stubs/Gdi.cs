// Stand-in for the Windows API on Mono: not part of the library. gdi32 over System.Drawing:
// device contexts whose HDC is a libgdiplus graphics pointer, bitmaps, regions, brushes, pens,
// fonts and text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Rect = System.Drawing.Rectangle;

namespace WindowsStandIn
{
	/// <summary>A bitmap: width, height and its own 32-bit pixels.</summary>
	class Bmp : IDisposable
	{
		public readonly int W, H, Bpp;
		public readonly IntPtr Bits;
		public bool IsDib;

		public Bmp(int w, int h, int bpp)
		{
			W = Math.Max(w, 1); H = Math.Max(h, 1); Bpp = bpp;
			Bits = Marshal.AllocHGlobal(W * H * 4);
			Fill(0);
		}

		public unsafe void Fill(int value)
		{
			int* p = (int*)Bits;
			for (int i = 0; i < W * H; i++) p[i] = value;
		}

		/// <summary>A bitmap that draws straight into these pixels.</summary>
		public Bitmap Image() { return new Bitmap(W, H, W * 4, PixelFormat.Format32bppRgb, Bits); }

		public Bmp Copy()
		{
			Bmp copy = new Bmp(W, H, Bpp);
			Gdi.CopyMemory(Bits, copy.Bits, W * H * 4);
			return copy;
		}

		public void Dispose() { Marshal.FreeHGlobal(Bits); }
	}

	class Brsh { public Color Color; public bool Null; public Bmp Pattern; public int Hatch = -1; }
	class Pn { public Color Color; public int Width; public bool Null; }
	class Fnt { public Font Font; public int Escapement; }
	class Rgn { public Region Region; }

	/// <summary>
	/// A device context. A drawing DC owns a view: a bitmap over its own memory whose pixel (x, y)
	/// shows the selected bitmap's pixel (x - Origin.X, y - Origin.Y); Store and Load move pixels
	/// between the two, Store only inside the clip.
	/// </summary>
	class Dc
	{
		public IntPtr Hdc;
		public bool Template, Foreign, NonClient;
		public Control Window;
		public int VW, VH;
		public IntPtr ViewBits;
		public Bitmap View;
		public Graphics HdcOwner, G;
		public IntPtr HBitmap, HBrush, HPen, HFont, DefaultBitmap;
		public int TextColor = 0, BkColor = 0xFFFFFF, BkMode = 2, GraphicsMode = 1;
		public Point Origin, BrushOrigin;
		public Region Clip;
		public Matrix World = new Matrix();

		public Bmp Bitmap { get { return Host.Get<Bmp>(HBitmap); } }
	}

	static class Gdi
	{
		public const int Key = 0x00FF00FE;	// window surfaces start with this colour, shown as unpainted

		[DllImport("libc", EntryPoint = "memmove")]
		private static extern IntPtr memmove(IntPtr dest, IntPtr src, UIntPtr count);

		public static void CopyMemory(IntPtr from, IntPtr to, int bytes) { memmove(to, from, new UIntPtr((uint)bytes)); }

		private static readonly Dictionary<int, IntPtr> Stock = new Dictionary<int, IntPtr>();

		public static IEnumerable<Delegate> Entries()
		{
			return new Delegate[]
			{
				new P_P(CreateCompatibleDC), new P_PPPP(CreateDC), new I_P(DeleteDC), new P_P(CreateFontIndirect),
				new P_II(CreateHatchBrush), new P_P(CreatePatternBrush), new P_I(CreateSolidBrush), new P_III(CreatePen),
				new P_I(GetStockObject), new P_PP(SelectObject), new I_P(DeleteObject), new P_PIP(GetObject),
				new P_IIIIP(CreateBitmap), new P_PII(CreateCompatibleBitmap), new P_PPIPPI(CreateDIBSection), new P_PPIPPI(CreateDIBitmap),
				new I_PIIIIPIII(BitBlt), new I_PIIIIPIIIII(StretchBlt), new I_PPPIIIIPII(PlgBlt),
				new I_P(GetBkColor), new I_PI(SetBkColor), new I_P(GetBkMode), new I_PI(SetBkMode), new I_P(GetTextColor), new I_PI(SetTextColor),
				new I_PIII(SetBrushOrgEx), new I_PP(GetWindowOrgEx), new I_PIIP(SetWindowOrgEx),
				new I_PP(GetClipRgn), new I_PP(SelectClipRgn), new I_PPI(ExtSelectClipRgn), new I_PII(OffsetClipRgn),
				new I_PPP(FillRgn), new I_PIIII(Rectangle), new P_IIII(CreateRectRgn), new I_PPPI(CombineRgn),
				new I_PP(GetRgnBox), new I_PII(OffsetRgn), new I_PP(RectInRegion),
				new I_PPIP(GetTextExtentPoint32), new I_PIIPI(TextOut), new I_PI(SetGraphicsMode), new I_PP(GetWorldTransform), new I_PP(SetWorldTransform),
			};
		}

		// --- device contexts ---

		/// <summary>The DC of a handle: one of the stand-in's, or a record for a HDC that Mono handed out.</summary>
		public static Dc DcOf(IntPtr hdc)
		{
			if (hdc == IntPtr.Zero) return null;
			Dc dc = Host.Get<Dc>(hdc);
			if (dc == null && Host.Get<object>(hdc) == null)
			{
				dc = new Dc { Hdc = hdc, Foreign = true };
				Host.Put(hdc, dc);
			}
			return dc;
		}

		public static Dc NewDrawingDc(int viewWidth, int viewHeight)
		{
			Rect screen = Screen.PrimaryScreen.Bounds;
			Dc dc = new Dc { VW = Math.Max(viewWidth, screen.Width * 2), VH = Math.Max(viewHeight, screen.Height * 2) };
			dc.ViewBits = Marshal.AllocHGlobal(dc.VW * dc.VH * 4);
			dc.View = new Bitmap(dc.VW, dc.VH, dc.VW * 4, PixelFormat.Format32bppRgb, dc.ViewBits);
			dc.HdcOwner = Graphics.FromImage(dc.View);
			dc.Hdc = dc.HdcOwner.GetHdc();
			GC.SuppressFinalize(dc.HdcOwner);	// finalized while busy, it would end the process
			dc.G = Graphics.FromImage(dc.View);
			dc.HBrush = GetStockObject(0);
			dc.HPen = GetStockObject(7);
			dc.HFont = GetStockObject(13);
			Host.Put(dc.Hdc, dc);
			return dc;
		}

		public static void Free(Dc dc)
		{
			Host.Remove(dc.Hdc);
			if (dc.View == null) return;
			dc.G.Dispose();
			dc.HdcOwner.ReleaseHdc(dc.Hdc);
			dc.HdcOwner.Dispose();
			dc.View.Dispose();
			Marshal.FreeHGlobal(dc.ViewBits);
			if (dc.DefaultBitmap != IntPtr.Zero) DeleteObject(dc.DefaultBitmap);
			dc.View = null;
		}

		private static Rect Mapped(Dc dc, Bmp b)
		{
			return Rect.Intersect(new Rect(0, 0, b.W, b.H), new Rect(-dc.Origin.X, -dc.Origin.Y, dc.VW, dc.VH));
		}

		/// <summary>Copies the view's pixels inside the clip into the selected bitmap.</summary>
		public static void Store(Dc dc)
		{
			Bmp b = dc.Bitmap;
			if (b == null || dc.View == null) return;
			Rect mapped = Mapped(dc, b);
			List<Rect> rects = new List<Rect>();
			if (dc.Clip == null) rects.Add(mapped);
			else foreach (Rect r in Scans(dc.Clip)) rects.Add(Rect.Intersect(r, mapped));
			foreach (Rect r in rects)
				for (int y = r.Top; y < r.Bottom; y++)
					CopyMemory(dc.ViewBits + ((y + dc.Origin.Y) * dc.VW + r.X + dc.Origin.X) * 4, b.Bits + (y * b.W + r.X) * 4, r.Width * 4);
		}

		/// <summary>Copies the selected bitmap into the view.</summary>
		public static void Load(Dc dc)
		{
			Bmp b = dc.Bitmap;
			if (b == null || dc.View == null) return;
			Rect r = Mapped(dc, b);
			for (int y = r.Top; y < r.Bottom; y++)
				CopyMemory(b.Bits + (y * b.W + r.X) * 4, dc.ViewBits + ((y + dc.Origin.Y) * dc.VW + r.X + dc.Origin.X) * 4, r.Width * 4);
		}

		/// <summary>A graphics in the DC's logical coordinates; End gives it back.</summary>
		public static Graphics Begin(Dc dc)
		{
			if (!dc.Foreign) return dc.View == null ? null : dc.G;
			Graphics g = Graphics.FromHdc(dc.Hdc);
			if (dc.Clip != null) g.Clip = dc.Clip;
			g.TranslateTransform(-dc.Origin.X, -dc.Origin.Y);
			return g;
		}

		public static void End(Dc dc, Graphics g)
		{
			if (dc.Foreign && g != null) g.Dispose();
		}

		static IntPtr CreateDC(IntPtr driver, IntPtr device, IntPtr output, IntPtr init)
		{
			// All four arguments are ignored here, and the result is a template DC with no view,
			// so drawing on it does nothing; gdi32 instead creates a DC for the named device or
			// driver.
			return Host.Add(new Dc { Template = true });
		}

		static IntPtr CreateCompatibleDC(IntPtr hdc)
		{
			Dc dc = NewDrawingDc(0, 0);
			dc.HBitmap = dc.DefaultBitmap = Host.Add(new Bmp(1, 1, 1));
			return dc.Hdc;
		}

		static int DeleteDC(IntPtr hdc)
		{
			Dc dc = Host.Get<Dc>(hdc);
			if (dc == null) return 0;
			Store(dc);
			Free(dc);
			return 1;
		}

		static IntPtr SelectObject(IntPtr hdc, IntPtr h)
		{
			Dc dc = DcOf(hdc);
			object o = Host.Get<object>(h);
			if (dc == null || o == null) return IntPtr.Zero;
			IntPtr old;
			if (o is Bmp) { Store(dc); old = dc.HBitmap; dc.HBitmap = h; Load(dc); }
			else if (o is Brsh) { old = dc.HBrush; dc.HBrush = h; }
			else if (o is Pn) { old = dc.HPen; dc.HPen = h; }
			else if (o is Fnt) { old = dc.HFont; dc.HFont = h; }
			else if (o is Rgn) return new IntPtr(SelectClipRgn(hdc, h));
			else return IntPtr.Zero;
			return old;
		}

		static int GetBkColor(IntPtr hdc) { Dc dc = DcOf(hdc); return dc == null ? 0 : dc.BkColor; }
		static int GetBkMode(IntPtr hdc) { Dc dc = DcOf(hdc); return dc == null ? 0 : dc.BkMode; }
		static int GetTextColor(IntPtr hdc) { Dc dc = DcOf(hdc); return dc == null ? 0 : dc.TextColor; }

		static int SetBkColor(IntPtr hdc, int color)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return -1;
			int old = dc.BkColor; dc.BkColor = color; return old;
		}

		static int SetBkMode(IntPtr hdc, int mode)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return 0;
			int old = dc.BkMode; dc.BkMode = mode; return old;
		}

		static int SetTextColor(IntPtr hdc, int color)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return -1;
			int old = dc.TextColor; dc.TextColor = color; return old;
		}

		/// <summary>
		/// The last argument is never written. gdi32 stores the previous brush origin in the point
		/// it refers to, while this stub keeps only the new origin.
		/// </summary>
		static int SetBrushOrgEx(IntPtr hdc, int x, int y, int old)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return 0;
			dc.BrushOrigin = new Point(x, y);
			return 1;
		}

		static int GetWindowOrgEx(IntPtr hdc, IntPtr point)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return 0;
			Marshal.WriteInt32(point, dc.Origin.X); Marshal.WriteInt32(point, 4, dc.Origin.Y);
			return 1;
		}

		static int SetWindowOrgEx(IntPtr hdc, int x, int y, IntPtr point)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return 0;
			if (point != IntPtr.Zero) GetWindowOrgEx(hdc, point);
			SetOrigin(dc, new Point(x, y));
			return 1;
		}

		public static void SetOrigin(Dc dc, Point origin)
		{
			Store(dc);
			dc.Origin = origin;
			Load(dc);
		}

		// --- regions and clipping ---

		public static IEnumerable<Rect> Scans(Region region)
		{
			using (Matrix identity = new Matrix())
				foreach (RectangleF r in region.GetRegionScans(identity))
					yield return Rect.Round(r);
		}

		static int Complexity(Region region)
		{
			int n = 0;
			foreach (Rect r in Scans(region)) if (!r.IsEmpty && ++n > 1) break;
			return n == 0 ? 1 : n == 1 ? 2 : 3;
		}

		static IntPtr CreateRectRgn(int left, int top, int right, int bottom)
		{
			Rect r = (right > left && bottom > top) ? Rect.FromLTRB(left, top, right, bottom) : Rect.Empty;
			return Host.Add(new Rgn { Region = new Region(r) });
		}

		static int CombineRgn(IntPtr dest, IntPtr source1, IntPtr source2, int mode)
		{
			Rgn d = Host.Get<Rgn>(dest), a = Host.Get<Rgn>(source1), b = Host.Get<Rgn>(source2);
			if (d == null || a == null || (mode != 5 && b == null)) return 0;
			Region r = a.Region.Clone();
			switch (mode)
			{
				case 1: r.Intersect(b.Region); break;
				case 2: r.Union(b.Region); break;
				case 3: r.Xor(b.Region); break;
				case 4: r.Exclude(b.Region); break;
			}
			d.Region = r;
			return Complexity(r);
		}

		static int GetRgnBox(IntPtr h, IntPtr rect)
		{
			Rgn rgn = Host.Get<Rgn>(h);
			if (rgn == null) return 0;
			Rect box = Rect.Empty;
			foreach (Rect r in Scans(rgn.Region)) box = box.IsEmpty ? r : Rect.Union(box, r);
			Host.WriteRect(rect, box);
			return Complexity(rgn.Region);
		}

		static int OffsetRgn(IntPtr h, int x, int y)
		{
			Rgn rgn = Host.Get<Rgn>(h);
			if (rgn == null) return 0;
			rgn.Region.Translate(x, y);
			return Complexity(rgn.Region);
		}

		static int RectInRegion(IntPtr h, IntPtr rect)
		{
			Rgn rgn = Host.Get<Rgn>(h);
			return rgn != null && rgn.Region.IsVisible(Host.ReadRect(rect)) ? 1 : 0;
		}

		static int GetClipRgn(IntPtr hdc, IntPtr h)
		{
			Dc dc = DcOf(hdc);
			Rgn rgn = Host.Get<Rgn>(h);
			if (dc == null || rgn == null) return -1;
			if (dc.Clip == null) return 0;
			rgn.Region = dc.Clip.Clone();
			return 1;
		}

		static int SelectClipRgn(IntPtr hdc, IntPtr h)
		{
			return ExtSelectClipRgn(hdc, h, 5);
		}

		static int ExtSelectClipRgn(IntPtr hdc, IntPtr h, int mode)
		{
			Dc dc = DcOf(hdc);
			Rgn rgn = Host.Get<Rgn>(h);
			if (dc == null || (rgn == null && mode != 5)) return 0;
			Store(dc);
			if (mode == 5) dc.Clip = rgn == null ? null : rgn.Region.Clone();
			else
			{
				// no clip counts as the whole surface
				Region r = dc.Clip != null ? dc.Clip.Clone() : new Region(new Rect(-0x8000, -0x8000, 0x10000, 0x10000));
				switch (mode)
				{
					case 1: r.Intersect(rgn.Region); break;
					case 2: r.Union(rgn.Region); break;
					case 3: r.Xor(rgn.Region); break;
					case 4: r.Exclude(rgn.Region); break;
				}
				dc.Clip = r;
			}
			Load(dc);
			return dc.Clip == null ? 2 : Complexity(dc.Clip);
		}

		static int OffsetClipRgn(IntPtr hdc, int x, int y)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return 0;
			Store(dc);
			if (dc.Clip != null) dc.Clip.Translate(x, y);
			Load(dc);
			return dc.Clip == null ? 2 : Complexity(dc.Clip);
		}

		// --- objects ---

		static IntPtr CreateSolidBrush(int color) { return Host.Add(new Brsh { Color = ColorTranslator.FromWin32(color) }); }
		static IntPtr CreateHatchBrush(int style, int color) { return Host.Add(new Brsh { Color = ColorTranslator.FromWin32(color), Hatch = style }); }

		static IntPtr CreatePatternBrush(IntPtr hbitmap)
		{
			Bmp b = Host.Get<Bmp>(hbitmap);
			return b == null ? IntPtr.Zero : Host.Add(new Brsh { Pattern = b.Copy() });
		}

		static IntPtr CreatePen(int style, int width, int color)
		{
			// Only the null style is told apart here, so every other style, dashed and dotted ones
			// included, draws as a solid line, unlike gdi32.
			return Host.Add(new Pn { Color = ColorTranslator.FromWin32(color), Width = Math.Max(width, 1), Null = style == 5 });
		}

		static IntPtr GetStockObject(int index)
		{
			IntPtr h;
			if (Stock.TryGetValue(index, out h)) return h;
			object o;
			switch (index)
			{
				case 0: o = new Brsh { Color = Color.White }; break;
				case 1: o = new Brsh { Color = Color.LightGray }; break;
				case 2: o = new Brsh { Color = Color.Gray }; break;
				case 3: o = new Brsh { Color = Color.DimGray }; break;
				case 4: o = new Brsh { Color = Color.Black }; break;
				case 5: o = new Brsh { Null = true }; break;
				case 6: o = new Pn { Color = Color.White, Width = 1 }; break;
				case 7: o = new Pn { Color = Color.Black, Width = 1 }; break;
				case 8: o = new Pn { Null = true }; break;
				default:
					// Every stock font index in this range gives the same default control font
					// here, while gdi32 gives distinct fonts for different indices, such as
					// fixed-pitch ones.
					if (index < 10 || index > 17) return IntPtr.Zero;
					o = new Fnt { Font = Control.DefaultFont }; break;
			}
			return Stock[index] = Host.Add(o);
		}

		static IntPtr CreateFontIndirect(IntPtr logFont)
		{
			// LOGFONT: height 0, escapement 8, weight 16, italic 20, underline 21, face 28 (32 bytes)
			int height = Math.Abs(Marshal.ReadInt32(logFont));
			FontStyle style = FontStyle.Regular;
			if (Marshal.ReadInt32(logFont, 16) >= 600) style |= FontStyle.Bold;
			if (Marshal.ReadByte(logFont, 20) != 0) style |= FontStyle.Italic;
			if (Marshal.ReadByte(logFont, 21) != 0) style |= FontStyle.Underline;
			string face = Host.Utf8(logFont + 28, 32);
			Font font = new Font(string.IsNullOrEmpty(face) ? Control.DefaultFont.Name : face, height == 0 ? 13 : height, style, GraphicsUnit.Pixel);
			return Host.Add(new Fnt { Font = font, Escapement = Marshal.ReadInt32(logFont, 8) });
		}

		static int DeleteObject(IntPtr h)
		{
			if (Stock.ContainsValue(h)) return 1;
			object o = Host.Get<object>(h);
			if (o == null || o is Dc) return 0;
			Host.Remove(h);
			if (o is Bmp) ((Bmp)o).Dispose();
			else if (o is Brsh && ((Brsh)o).Pattern != null) ((Brsh)o).Pattern.Dispose();
			else if (o is Fnt) ((Fnt)o).Font.Dispose();
			return 1;
		}

		// --- bitmaps ---

		static IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height) { return Host.Add(new Bmp(width, height, 32)); }

		static IntPtr CreateBitmap(int width, int height, int planes, int bitCount, IntPtr bits)
		{
			// The bits argument is ignored and the bitmap always starts filled with zeros, whereas
			// gdi32 initialises the bitmap from those bits when they are given.
			return Host.Add(new Bmp(width, height, planes * bitCount));
		}

		static IntPtr CreateDIBSection(IntPtr hdc, IntPtr info, int usage, IntPtr bits, IntPtr section, int offset)
		{
			// Every DIB section here holds 4 bytes per pixel whatever bit count the header gives,
			// and the section, offset and usage arguments are ignored. gdi32 sizes rows by the bit
			// count, so code that walks the returned bits at other depths finds a different
			// layout.
			Bmp b = new Bmp(Marshal.ReadInt32(info, 4), Math.Abs(Marshal.ReadInt32(info, 8)), Marshal.ReadInt16(info, 14)) { IsDib = true };
			if (bits != IntPtr.Zero) Marshal.WriteIntPtr(bits, b.Bits);
			return Host.Add(b);
		}

		static IntPtr CreateDIBitmap(IntPtr hdc, IntPtr header, int init, IntPtr bits, IntPtr info, int usage)
		{
			int height = Marshal.ReadInt32(header, 8);
			Bmp b = new Bmp(Marshal.ReadInt32(header, 4), Math.Abs(height), 32);
			// Only 32-bit source data is copied; for any other bit count the bitmap stays zero
			// here, whereas gdi32 converts the pixels.
			if ((init & 4) != 0 && bits != IntPtr.Zero && Marshal.ReadInt16(header, 14) == 32)
				for (int y = 0; y < b.H; y++)	// a positive height is a bottom-up DIB
					CopyMemory(bits + (height > 0 ? b.H - 1 - y : y) * b.W * 4, b.Bits + y * b.W * 4, b.W * 4);
			return Host.Add(b);
		}

		static IntPtr GetObject(IntPtr h, int size, IntPtr buffer)
		{
			// Only bitmaps are answered: pens, brushes and fonts give zero here, while gdi32 fills
			// in their descriptions too. The return value is the buffer size asked for rather than
			// the number of bytes actually written.
			Bmp b = Host.Get<Bmp>(h);
			if (b == null || buffer == IntPtr.Zero) return IntPtr.Zero;
			for (int i = 0; i < size; i++) Marshal.WriteByte(buffer, i, 0);
			int bitsOffset = IntPtr.Size == 8 ? 24 : 20;
			Marshal.WriteInt32(buffer, 4, b.W);
			Marshal.WriteInt32(buffer, 8, b.H);
			Marshal.WriteInt32(buffer, 12, b.W * 4);
			Marshal.WriteInt16(buffer, 16, 1);
			Marshal.WriteInt16(buffer, 18, (short)b.Bpp);
			if (size >= bitsOffset + IntPtr.Size && b.IsDib) Marshal.WriteIntPtr(buffer, bitsOffset, b.Bits);
			int header = bitsOffset + IntPtr.Size;
			if (size >= header + 40)
			{
				Marshal.WriteInt32(buffer, header, 40);
				Marshal.WriteInt32(buffer, header + 4, b.W);
				Marshal.WriteInt32(buffer, header + 8, b.H);
				Marshal.WriteInt16(buffer, header + 12, 1);
				Marshal.WriteInt16(buffer, header + 14, (short)b.Bpp);
			}
			return new IntPtr(size);
		}

		// --- drawing ---

		public static Brush MakeBrush(Dc dc, IntPtr h)
		{
			Brsh b = Host.Get<Brsh>(h);
			if (b == null || b.Null) return null;
			if (b.Pattern != null)
			{
				using (Bitmap image = b.Pattern.Image())
				{
					TextureBrush tb = new TextureBrush(image, WrapMode.Tile);
					tb.TranslateTransform(dc.BrushOrigin.X + dc.Origin.X, dc.BrushOrigin.Y + dc.Origin.Y);
					return tb;
				}
			}
			if (b.Hatch >= 0)
			{
				HatchStyle[] styles = { HatchStyle.Horizontal, HatchStyle.Vertical, HatchStyle.ForwardDiagonal, HatchStyle.BackwardDiagonal, HatchStyle.Cross, HatchStyle.DiagonalCross };
				Color back = dc.BkMode == 1 ? Color.Transparent : ColorTranslator.FromWin32(dc.BkColor);
				return new HatchBrush(styles[Math.Min(b.Hatch, 5)], b.Color, back);
			}
			return new SolidBrush(b.Color);
		}

		public static int FillRect(IntPtr hdc, IntPtr rect, IntPtr brush)
		{
			Dc dc = DcOf(hdc);
			Graphics g = dc == null ? null : Begin(dc);
			if (g == null) return 0;
			using (Brush b = MakeBrush(dc, brush))
				if (b != null) g.FillRectangle(b, Host.ReadRect(rect));
			End(dc, g);
			return 1;
		}

		static int FillRgn(IntPtr hdc, IntPtr h, IntPtr brush)
		{
			Dc dc = DcOf(hdc);
			Rgn rgn = Host.Get<Rgn>(h);
			Graphics g = dc == null || rgn == null ? null : Begin(dc);
			if (g == null) return 0;
			using (Region r = rgn.Region.Clone())
			using (Brush b = MakeBrush(dc, brush))
			{
				r.Translate(dc.Origin.X, dc.Origin.Y);
				if (b != null) g.FillRegion(b, r);
			}
			End(dc, g);
			return 1;
		}

		static int Rectangle(IntPtr hdc, int left, int top, int right, int bottom)
		{
			Dc dc = DcOf(hdc);
			Graphics g = dc == null ? null : Begin(dc);
			if (g == null) return 0;
			using (Brush b = MakeBrush(dc, dc.HBrush))
				if (b != null) g.FillRectangle(b, Rect.FromLTRB(left, top, right, bottom));
			Pn p = Host.Get<Pn>(dc.HPen);
			if (p != null && !p.Null)
				using (Pen pen = new Pen(p.Color, p.Width))
					g.DrawRectangle(pen, left, top, right - left - 1, bottom - top - 1);
			End(dc, g);
			return 1;
		}

		/// <summary>The pixels of a DC's selected bitmap, and where its logical (0, 0) lies in them.</summary>
		private static Bitmap SourceImage(IntPtr hdc, out Point offset)
		{
			offset = Point.Empty;
			Dc dc = Host.Get<Dc>(hdc);
			Bmp b = dc == null ? null : dc.Bitmap;
			if (b == null) return null;
			Store(dc);
			offset = new Point(-dc.Origin.X, -dc.Origin.Y);
			return b.Image();
		}

		static int Blit(IntPtr hdcDest, Point[] dest, Rect destRect, IntPtr hdcSrc, Rect source)
		{
			Dc dc = DcOf(hdcDest);
			Point offset;
			using (Bitmap image = SourceImage(hdcSrc, out offset))
			{
				Graphics g = dc == null || image == null ? null : Begin(dc);
				if (g == null) return 0;
				source.Offset(offset);
				InterpolationMode interpolation = g.InterpolationMode;
				PixelOffsetMode pixelOffset = g.PixelOffsetMode;
				g.InterpolationMode = InterpolationMode.NearestNeighbor;
				g.PixelOffsetMode = PixelOffsetMode.Half;
				if (dest != null)
				{
					// the source rectangle's corners go to the three points, mirrored or turned as they say; a mirrored
					// axis that runs backwards counts its first pixel in, as GDI does for a negative extent
					int dx1 = dest[1].X - dest[0].X, dy1 = dest[1].Y - dest[0].Y, dx2 = dest[2].X - dest[0].X, dy2 = dest[2].Y - dest[0].Y;
					bool mirrored = dx1 * dy2 - dy1 * dx2 < 0;
					Point shift = new Point(mirrored && dx1 + dx2 < 0 ? 1 : 0, mirrored && dy1 + dy2 < 0 ? 1 : 0);
					GraphicsState state = g.Save();
					g.MultiplyTransform(new Matrix(
						dx1 / (float)source.Width, dy1 / (float)source.Width, dx2 / (float)source.Height, dy2 / (float)source.Height,
						dest[0].X + shift.X, dest[0].Y + shift.Y));
					g.DrawImage(image, new Rect(0, 0, source.Width, source.Height), source, GraphicsUnit.Pixel);
					g.Restore(state);
				}
				else if (destRect.Size == source.Size || destRect.Width <= 0 || destRect.Height <= 0) g.DrawImage(image, destRect, source, GraphicsUnit.Pixel);
				else using (Bitmap stretched = Stretch(image, source, destRect.Size))
					g.DrawImage(stretched, destRect, new Rect(Point.Empty, destRect.Size), GraphicsUnit.Pixel);
				g.InterpolationMode = interpolation;
				g.PixelOffsetMode = pixelOffset;
				End(dc, g);
			}
			return 1;
		}

		/// <summary>
		/// The source rectangle stretched to a size by taking the nearest pixel, as GDI's default stretch
		/// mode does; libgdiplus would blend the edges with what lies outside the image.
		/// </summary>
		private static unsafe Bitmap Stretch(Bitmap image, Rect source, Size size)
		{
			Bitmap stretched = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppRgb);
			BitmapData from = image.LockBits(new Rect(Point.Empty, image.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
			BitmapData to = stretched.LockBits(new Rect(Point.Empty, size), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
			for (int y = 0; y < size.Height; y++)
			{
				int* row = (int*)(to.Scan0 + y * to.Stride);
				int* sourceRow = (int*)(from.Scan0 + Math.Min(Math.Max(source.Y + y * source.Height / size.Height, 0), image.Height - 1) * from.Stride);
				for (int x = 0; x < size.Width; x++)
					row[x] = sourceRow[Math.Min(Math.Max(source.X + x * source.Width / size.Width, 0), image.Width - 1)];
			}
			image.UnlockBits(from);
			stretched.UnlockBits(to);
			return stretched;
		}

		static int BitBlt(IntPtr hdc, int x, int y, int width, int height, IntPtr src, int xSrc, int ySrc, int rop)
		{
			// The raster operation is ignored and the source is always copied as is, whereas gdi32
			// combines source and destination as the operation says. StretchBlt and PlgBlt below
			// behave the same way, and PlgBlt also ignores its mask.
			return Blit(hdc, null, new Rect(x, y, width, height), src, new Rect(xSrc, ySrc, width, height));
		}

		static int StretchBlt(IntPtr hdc, int x, int y, int width, int height, IntPtr src, int xSrc, int ySrc, int srcWidth, int srcHeight, int rop)
		{
			return Blit(hdc, null, new Rect(x, y, width, height), src, new Rect(xSrc, ySrc, srcWidth, srcHeight));
		}

		static int PlgBlt(IntPtr hdc, IntPtr points, IntPtr src, int xSrc, int ySrc, int width, int height, IntPtr mask, int xMask, int yMask)
		{
			Point[] dest = new Point[3];
			for (int i = 0; i < 3; i++) dest[i] = new Point(Marshal.ReadInt32(points, i * 8), Marshal.ReadInt32(points, i * 8 + 4));
			return Blit(hdc, dest, Rect.Empty, src, new Rect(xSrc, ySrc, width, height));
		}

		// --- text ---

		public static Font FontOf(Dc dc)
		{
			Fnt f = Host.Get<Fnt>(dc.HFont);
			return f != null ? f.Font : Control.DefaultFont;
		}

		static int GetTextExtentPoint32(IntPtr hdc, IntPtr text, int count, IntPtr size)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return 0;
			Size s = TextRenderer.MeasureText(Host.Utf8(text, count), FontOf(dc), Size.Empty, TextFormatFlags.NoPadding);
			Marshal.WriteInt32(size, s.Width);
			Marshal.WriteInt32(size, 4, s.Height);
			return 1;
		}

		static int TextOut(IntPtr hdc, int x, int y, IntPtr text, int count)
		{
			Dc dc = DcOf(hdc);
			Graphics g = dc == null ? null : Begin(dc);
			if (g == null) return 0;
			string s = Host.Utf8(text, count);
			Fnt f = Host.Get<Fnt>(dc.HFont);
			Font font = FontOf(dc);
			GraphicsState state = g.Save();
			if (dc.GraphicsMode == 2) g.MultiplyTransform(dc.World);
			g.TranslateTransform(x, y);
			if (f != null && f.Escapement != 0) g.RotateTransform(-f.Escapement / 10f);
			if (dc.BkMode == 2)
				using (Brush back = new SolidBrush(ColorTranslator.FromWin32(dc.BkColor)))
					g.FillRectangle(back, new RectangleF(PointF.Empty, g.MeasureString(s, font)));
			using (Brush brush = new SolidBrush(ColorTranslator.FromWin32(dc.TextColor)))
				g.DrawString(s, font, brush, 0, 0);
			g.Restore(state);
			End(dc, g);
			return 1;
		}

		/// <summary>DrawText: measures with DT_CALCRECT, and otherwise draws in the given colour.</summary>
		public static int DrawText(IntPtr hdc, string s, IntPtr rect, int format, Color color)
		{
			Dc dc = DcOf(hdc);
			Graphics g = dc == null ? null : Begin(dc);
			if (g == null || s == null) return 0;
			Rect r = Host.ReadRect(rect);
			Font font = FontOf(dc);
			using (StringFormat sf = new StringFormat())
			{
				// Only these format bits are read. Others, such as ellipsis or tab expansion, have
				// no effect here, unlike in the Windows DrawText.
				if ((format & 0x10) == 0 || (format & 0x20) != 0) sf.FormatFlags |= StringFormatFlags.NoWrap;
				if ((format & 0x20000) != 0) sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
				sf.HotkeyPrefix = (format & 0x800) != 0 ? System.Drawing.Text.HotkeyPrefix.None :
					(format & 0x100000) != 0 ? System.Drawing.Text.HotkeyPrefix.Hide : System.Drawing.Text.HotkeyPrefix.Show;
				sf.Alignment = (format & 1) != 0 ? StringAlignment.Center : (format & 2) != 0 ? StringAlignment.Far : StringAlignment.Near;
				sf.LineAlignment = (format & 4) != 0 ? StringAlignment.Center : (format & 8) != 0 ? StringAlignment.Far : StringAlignment.Near;
				SizeF size = g.MeasureString(s, font, (format & 0x10) != 0 && r.Width > 0 ? r.Width : 0x8000, sf);
				if ((format & 0x400) != 0)
				{
					Host.WriteRect(rect, new Rect(r.X, r.Y, (int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height)));
				}
				else
				{
					using (Brush brush = new SolidBrush(color))
						g.DrawString(s, font, brush, r, sf);
				}
				End(dc, g);
				return (int)Math.Ceiling(size.Height);
			}
		}

		static int SetGraphicsMode(IntPtr hdc, int mode)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return 0;
			int old = dc.GraphicsMode; dc.GraphicsMode = mode; return old;
		}

		static int GetWorldTransform(IntPtr hdc, IntPtr xform)
		{
			Dc dc = DcOf(hdc);
			if (dc == null) return 0;
			float[] e = dc.World.Elements;
			Marshal.Copy(e, 0, xform, 6);
			return 1;
		}

		static int SetWorldTransform(IntPtr hdc, IntPtr xform)
		{
			Dc dc = DcOf(hdc);
			if (dc == null || dc.GraphicsMode != 2) return 0;
			float[] e = new float[6];
			Marshal.Copy(xform, e, 0, 6);
			// In this stub only TextOut applies the world transform; fills, rectangles and blits
			// ignore it, while gdi32 maps all drawing through it in advanced mode.
			dc.World = new Matrix(e[0], e[1], e[2], e[3], e[4], e[5]);
			return 1;
		}
	}
}
