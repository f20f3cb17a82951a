// Stand-in for the Windows API on Mono: not part of the library. A plain theme for uxtheme
// (flat fills and frames from a small table, and a theme file holding the tab body image), the
// activation context and module calls of kernel32, and comctl32.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WindowsStandIn
{
	static class Theme
	{
		private const int Fail = unchecked((int)0x80004005);

		private static readonly string[] Classes =
		{
			"Button", "Clock", "ComboBox", "Edit", "ExplorerBar", "Globals", "Header", "ListView", "Menu", "MenuBand", "Page",
			"Progress", "Rebar", "Scrollbar", "Spin", "StartPanel", "Status", "Tab", "TaskBand", "TaskBar", "Toolbar",
			"Tooltip", "Trackbar", "TrayNotify", "Treeview", "Window"
		};

		private class ThemeData { public string Class; }
		private class ActCtx { }
		private static readonly HashSet<IntPtr> Cookies = new HashSet<IntPtr>();

		public static IEnumerable<Delegate> Entries()
		{
			return new Delegate[]
			{
				new I_(IsAppThemed), new P_PP(OpenThemeData), new I_P(CloseThemeData), new I_PPIIPP(DrawThemeBackground),
				new I_PPIIPP(DrawThemeBackgroundEx), new I_PPP(DrawThemeParentBackground), new I_PPIIPIIIP(DrawThemeText),
				new I_PIIIP(GetThemeColor), new I_PPIIIPP(GetThemeMargins), new I_PPIIIP(GetThemeMetric), new I_PIIIP(GetThemeEnumValue),
				new I_PIIIPI(GetThemeFilename), new I_PIPIPI(GetCurrentThemeName),
				new P_P(CreateActCtx), new I_PP(ActivateActCtx), new I_IP(DeactivateActCtx), new P_P(LoadLibrary), new I_P(FreeLibrary),
				new I_PIPIII(ImageList_Draw),
			};
		}

		/// <summary>
		/// Always reports the application as themed, unlike uxtheme, which returns false when
		/// visual styles are off or not applied to it.
		/// </summary>
		static int IsAppThemed() { return 1; }

		static IntPtr OpenThemeData(IntPtr hwnd, IntPtr classList)
		{
			foreach (string name in (Host.Utf16(classList, -1) ?? "").Split(';'))
				if (Array.IndexOf(Classes, name.Trim()) >= 0) return Host.Add(new ThemeData { Class = name.Trim() });
			return IntPtr.Zero;
		}

		static int CloseThemeData(IntPtr h) { return Host.Get<ThemeData>(h) != null && Host.Remove(h) ? 0 : Fail; }

		/// <summary>The plain theme: the fill and frame of a part in a state (an empty fill draws none).</summary>
		private static void Look(string cls, int part, int state, out Color fill, out Color frame)
		{
			Color face = Color.FromArgb(0xEC, 0xE9, 0xD8), line = Color.FromArgb(0x91, 0x9B, 0x9C);
			fill = face; frame = line;
			switch (cls)
			{
				case "Tab":
					fill = part == 9 || part == 10 || state == 3 ? Color.White : state == 2 ? Color.FromArgb(0xFA, 0xF8, 0xF0) : Color.FromArgb(0xDC, 0xDA, 0xD0);
					break;
				case "Trackbar":
					if (part <= 2) { fill = Color.FromArgb(0xF0, 0xF0, 0xEA); frame = Color.FromArgb(0x80, 0x80, 0x80); }
					else if (part <= 8)
					{
						fill = state == 2 ? Color.FromArgb(0xFF, 0xF4, 0xD0) : state == 3 ? Color.FromArgb(0xD0, 0xCC, 0xB8) :
							state == 4 ? Color.FromArgb(0xE0, 0xEC, 0xFF) : state == 5 ? Color.FromArgb(0xE6, 0xE6, 0xE6) : Color.FromArgb(0xF6, 0xF5, 0xEE);
						frame = state == 5 ? Color.FromArgb(0xB0, 0xB0, 0xB0) : Color.FromArgb(0x1C, 0x51, 0x80);
					}
					break;
				case "Button":
					if (part == 4) fill = Color.Empty;
					else if (part == 2 || part == 3) { fill = state >= 5 && state <= 8 ? Color.FromArgb(0x21, 0xA1, 0x21) : Color.White; frame = Color.FromArgb(0x1C, 0x51, 0x80); }
					else fill = state == 2 ? Color.FromArgb(0xFF, 0xF8, 0xE8) : state == 3 ? Color.FromArgb(0xD8, 0xD4, 0xC4) : Color.FromArgb(0xF6, 0xF5, 0xEE);
					break;
				case "Spin":
					fill = state == 2 ? Color.FromArgb(0xD8, 0xE8, 0xFF) : state == 3 ? Color.FromArgb(0x98, 0xB4, 0xE8) : Color.FromArgb(0xC0, 0xD4, 0xF8);
					frame = Color.FromArgb(0xB4, 0xC8, 0xF6);
					break;
				case "Edit":
					fill = Color.White; frame = Color.FromArgb(0x7F, 0x9D, 0xB9);
					break;
				case "Progress":
					fill = part == 3 || part == 4 ? Color.FromArgb(0x2C, 0xD0, 0x33) : Color.White;
					break;
			}
		}

		private static bool Disabled(string cls, int part, int state)
		{
			return (cls == "Button" && ((part == 1 && state == 4) || (part == 4 && state == 2) || ((part == 2 || part == 3) && state % 4 == 0))) ||
				(cls == "Trackbar" && state == 5) || (cls == "Spin" && state == 4) || (cls == "Tab" && state == 4);
		}

		/// <summary>
		/// Paints a flat fill and a one-pixel frame chosen by Look, instead of the theme images
		/// that uxtheme draws for the part and state.
		/// </summary>
		private static int Draw(IntPtr h, IntPtr hdc, int part, int state, Rectangle bounds, Rectangle? clip, bool omitContent)
		{
			ThemeData theme = Host.Get<ThemeData>(h);
			Dc dc = Gdi.DcOf(hdc);
			Graphics g = theme == null || dc == null ? null : Gdi.Begin(dc);
			if (g == null) return Fail;
			Color fill, frame;
			Look(theme.Class, part, state, out fill, out frame);
			Region old = g.Clip;
			if (clip.HasValue) g.IntersectClip(clip.Value);
			if (!omitContent && !fill.IsEmpty)
				using (Brush brush = new SolidBrush(fill))
					g.FillRectangle(brush, bounds);
			using (Pen pen = new Pen(frame))
				g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
			if (theme.Class == "Spin" && bounds.Width > 4 && bounds.Height > 4)
			{
				// the arrow of the spin button's part: 1 up, 2 down, 3 right, 4 left
				int cx = bounds.X + bounds.Width / 2, cy = bounds.Y + bounds.Height / 2, s = Math.Min(3, Math.Min(bounds.Width, bounds.Height) / 3);
				Point[] arrow = part == 1 ? new[] { new Point(cx - s, cy + s / 2), new Point(cx + s, cy + s / 2), new Point(cx, cy - s / 2 - 1) } :
					part == 2 ? new[] { new Point(cx - s, cy - s / 2), new Point(cx + s, cy - s / 2), new Point(cx, cy + s / 2 + 1) } :
					part == 3 ? new[] { new Point(cx - s / 2, cy - s), new Point(cx - s / 2, cy + s), new Point(cx + s / 2 + 1, cy) } :
					new[] { new Point(cx + s / 2, cy - s), new Point(cx + s / 2, cy + s), new Point(cx - s / 2 - 1, cy) };
				using (Brush brush = new SolidBrush(Disabled(theme.Class, part, state) ? Color.Gray : Color.FromArgb(0x4D, 0x61, 0x85)))
					g.FillPolygon(brush, arrow);
			}
			g.Clip = old;
			Gdi.End(dc, g);
			return 0;
		}

		static int DrawThemeBackground(IntPtr h, IntPtr hdc, int part, int state, IntPtr rect, IntPtr clip)
		{
			return Draw(h, hdc, part, state, Host.ReadRect(rect), clip == IntPtr.Zero ? (Rectangle?)null : Host.ReadRect(clip), false);
		}

		static int DrawThemeBackgroundEx(IntPtr h, IntPtr hdc, int part, int state, IntPtr rect, IntPtr options)
		{
			// DTBGOPTS: dwSize, dwFlags (1 DTBG_CLIPRECT, 8 DTBG_OMITCONTENT), rcClip
			int flags = options == IntPtr.Zero ? 0 : Marshal.ReadInt32(options, 4);
			Rectangle? clip = (flags & 1) != 0 ? Host.ReadRect(options + 8) : (Rectangle?)null;
			return Draw(h, hdc, part, state, Host.ReadRect(rect), clip, (flags & 8) != 0);
		}

		/// <summary>
		/// The parent paints its background into the DC with the origin moved to where the child
		/// sits, then gets WM_PRINTCLIENT so that a subclassed parent paints over it.
		/// </summary>
		static int DrawThemeParentBackground(IntPtr hwnd, IntPtr hdc, IntPtr rect)
		{
			Control child = Control.FromHandle(hwnd);
			Control parent = child == null ? null : child.Parent;
			Dc dc = Gdi.DcOf(hdc);
			if (parent == null || dc == null) return Fail;
			Rectangle clip = rect == IntPtr.Zero ? child.ClientRectangle : Host.ReadRect(rect);
			clip.Offset(child.Location);
			Point origin = dc.Origin;
			Gdi.SetOrigin(dc, new Point(origin.X + child.Left, origin.Y + child.Top));
			Graphics g = Gdi.Begin(dc);
			if (g != null)
			{
				System.Drawing.Drawing2D.GraphicsState state = g.Save();
				g.IntersectClip(clip);
				typeof(Control).GetMethod("OnPaintBackground", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(parent, new object[] { new PaintEventArgs(g, clip) });
				g.Restore(state);
				Gdi.End(dc, g);
			}
			User.Send(parent.Handle, 0x0318, hdc, new IntPtr(4));
			Gdi.SetOrigin(dc, origin);
			return 0;
		}

		static int DrawThemeText(IntPtr h, IntPtr hdc, int part, int state, IntPtr text, int count, int flags, int flags2, IntPtr rect)
		{
			ThemeData theme = Host.Get<ThemeData>(h);
			if (theme == null) return Fail;
			Gdi.DrawText(hdc, Host.Utf16(text, count), rect, flags, Disabled(theme.Class, part, state) ? SystemColors.GrayText : Color.Black);
			return 0;
		}

		static int GetThemeColor(IntPtr h, int part, int state, int property, IntPtr color)
		{
			ThemeData theme = Host.Get<ThemeData>(h);
			if (theme == null) return Fail;
			Color fill, frame;
			Look(theme.Class, part, state, out fill, out frame);
			// 3803 TMT_TEXTCOLOR, 3801 TMT_BORDERCOLOR, 3802 TMT_FILLCOLOR and the others
			Color value = property == 3803 ? (Disabled(theme.Class, part, state) ? SystemColors.GrayText : Color.Black) :
				property == 3801 || fill.IsEmpty ? frame : fill;
			// Any property gets a colour and success here, whereas uxtheme fails for a property
			// that the part does not define.
			Marshal.WriteInt32(color, ColorTranslator.ToWin32(value));
			return 0;
		}

		static int GetThemeMargins(IntPtr h, IntPtr hdc, int part, int state, int property, IntPtr rect, IntPtr margins)
		{
			ThemeData theme = Host.Get<ThemeData>(h);
			if (theme == null) return Fail;
			int m = property == 3602 && theme.Class == "Button" && part == 1 ? 3 : 0;
			for (int i = 0; i < 4; i++) Marshal.WriteInt32(margins, i * 4, m);
			return 0;
		}

		static int GetThemeMetric(IntPtr h, IntPtr hdc, int part, int state, int property, IntPtr value)
		{
			if (Host.Get<ThemeData>(h) == null) return Fail;
			// Properties other than these three read as 0 with success, whereas uxtheme fails for
			// a property it does not define.
			Marshal.WriteInt32(value, property == 2403 ? 1 : property == 2411 ? 8 : property == 2412 ? 2 : 0);
			return 0;
		}

		static int GetThemeEnumValue(IntPtr h, int part, int state, int property, IntPtr value)
		{
			if (Host.Get<ThemeData>(h) == null) return Fail;
			// Every enumerated property reads as 0 with success, unlike uxtheme.
			Marshal.WriteInt32(value, 0);
			return 0;
		}

		// --- the plain theme's file: a module holding one image, the body of the tab pane ---

		private const string ThemeFile = @"C:\Windows\Resources\Themes\Plain\Plain.msstyles", BodyFile = @"Plain\TabBody.bmp";
		private class Module { }

		static int GetThemeFilename(IntPtr h, int part, int state, int property, IntPtr buffer, int size)
		{
			ThemeData data = Host.Get<ThemeData>(h);
			if (data == null || data.Class != "Tab" || part != 9 || property != 3001) return Fail;	// TMT_IMAGEFILE of the pane
			WriteString(buffer, size, BodyFile);
			return 0;
		}

		static int GetCurrentThemeName(IntPtr name, int nameSize, IntPtr color, int colorSize, IntPtr size, int sizeSize)
		{
			WriteString(name, nameSize, ThemeFile);
			WriteString(color, colorSize, "NormalColor");
			WriteString(size, sizeSize, "NormalSize");
			return 0;
		}

		/// <summary>Writes a string as UTF-16 with its terminator, cut to the buffer's characters.</summary>
		private static void WriteString(IntPtr buffer, int chars, string value)
		{
			if (buffer == IntPtr.Zero || chars <= 0) return;
			value = value.Length < chars ? value : value.Substring(0, chars - 1);
			for (int i = 0; i < value.Length; i++) Marshal.WriteInt16(buffer, i * 2, value[i]);
			Marshal.WriteInt16(buffer, value.Length * 2, 0);
		}

		/// <summary>
		/// user32 LoadImage from the theme's module: the body image under the body file's resource
		/// name, white fading to the face colour over its bottom quarter (a DIB section with LR_CREATEDIBSECTION).
		/// </summary>
		public static IntPtr LoadImage(IntPtr module, IntPtr name, int type, int load)
		{
			// Nothing is read from the module: the one body image is generated here, and any other
			// name gives null, where user32 would load the named resource.
			if (Host.Get<Module>(module) == null || type != 0 || name.ToInt64() < 0x10000) return IntPtr.Zero;	// IMAGE_BITMAP by name
			if (!string.Equals(Host.Utf8(name, -1), BodyFile.Replace('\\', '_').Replace('.', '_'), StringComparison.OrdinalIgnoreCase)) return IntPtr.Zero;
			Bmp body = new Bmp(16, 32, 32) { IsDib = (load & 0x2000) != 0 };
			Color face = Color.FromArgb(0xEC, 0xE9, 0xD8);
			for (int y = 0; y < body.H; y++)
			{
				int shade = Math.Max(y - body.H * 3 / 4 + 1, 0) * 255 / (body.H / 4);	// 0 white, 255 the face colour
				Color c = Color.FromArgb(255 - (255 - face.R) * shade / 255, 255 - (255 - face.G) * shade / 255, 255 - (255 - face.B) * shade / 255);
				for (int x = 0; x < body.W; x++) Marshal.WriteInt32(body.Bits, (y * body.W + x) * 4, c.ToArgb());
			}
			return Host.Add(body);
		}

		// --- kernel32: activation contexts ---

		static IntPtr CreateActCtx(IntPtr actctx)
		{
			// ACTCTX: cbSize, dwFlags, lpSource at offset 8
			string source = Host.Utf8(Marshal.ReadIntPtr(actctx, 8), -1);
			try
			{
				// Only a manifest that names the common controls yields a context, whereas
				// kernel32 accepts any valid manifest.
				if (source != null && File.ReadAllText(source).Contains("Microsoft.Windows.Common-Controls"))
					return Host.Add(new ActCtx());
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
			return new IntPtr(-1);
		}

		static int ActivateActCtx(IntPtr h, IntPtr cookie)
		{
			// The cookie is recorded, but no context becomes current, so nothing that a real
			// activation redirects changes.
			if (Host.Get<ActCtx>(h) == null) return 0;
			IntPtr value = Host.Add(new object());
			Cookies.Add(value);
			Marshal.WriteIntPtr(cookie, value);
			return 1;
		}

		static int DeactivateActCtx(int flags, IntPtr cookie)
		{
			if (!Cookies.Remove(cookie)) return 0;
			Host.Remove(cookie);
			return 1;
		}

		static IntPtr LoadLibrary(IntPtr name)
		{
			// Only the theme file loads, and each call makes a new handle, whereas kernel32 loads
			// any module and returns the same counted handle for one already loaded.
			return string.Equals(Host.Utf16(name, -1), ThemeFile, StringComparison.OrdinalIgnoreCase) ? Host.Add(new Module()) : IntPtr.Zero;
		}

		static int FreeLibrary(IntPtr module) { return Host.Get<Module>(module) != null && Host.Remove(module) ? 1 : 0; }

		// --- comctl32: Mono's ImageList has no native handle ---

		static int ImageList_Draw(IntPtr list, int index, IntPtr hdc, int x, int y, int style) { return 0; }
	}
}
