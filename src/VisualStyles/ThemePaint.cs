/*
 * Wraps uxtheme calls for drawing themed backgrounds and text and for reading theme colors,
 * metrics, margins, file names and enum values. Each call opens a theme handle through the nested
 * Htheme struct, uses it, then disposes it. Handles opened for the shared
 * ThemeInformation.ThemeControl window for a listed class are cached and reused, while other
 * handles are closed on Dispose. A ThemeChanged event closes the cached handles and empties the
 * cache. When visual styles are unsupported or a call fails, the public methods do nothing or
 * return a fallback: Color.Empty, 0, the unchanged rectangle or null.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;

namespace Skybound.VisualStyles
{
	public sealed class ThemePaint
	{
		private ThemePaint()
		{
		}

		/// <summary>
		/// Nothing is drawn when visual styles are unsupported. A null control makes Htheme fall
		/// back to ThemeInformation.ThemeControl's window.
		/// </summary>
		public static void Draw(Graphics g, Control ctl, string themeClass, int themePart, int themeState, Rectangle bounds, Rectangle clipBounds)
		{
			if (ThemeInformation.VisualStylesSupported)
			{
				IntPtr hdc = IntPtr.Zero;

				try
				{
					// hdc is assigned inside the argument list, so if the inner Draw throws, the
					// finally block still sees the handle and releases it.
					Draw(
						hdc = g.GetHdc(),
						ctl == null ? IntPtr.Zero : ctl.Handle,
						themeClass, themePart, themeState,
						bounds, clipBounds
						);
				}
				finally
				{
					if (hdc != IntPtr.Zero)
						g.ReleaseHdc(hdc);
				}
			}
		}

		internal static void Draw(Graphics g, Control ctl, string themeClass, int themePart, int themeState, Rectangle bounds, Rectangle clipBounds, ThemeDrawFlags flags)
		{
			if (ThemeInformation.VisualStylesSupported)
			{
				IntPtr hdc = IntPtr.Zero;

				try
				{
					Draw(
						hdc = g.GetHdc(),
						ctl == null ? IntPtr.Zero : ctl.Handle,
						themeClass, themePart, themeState,
						bounds, clipBounds,
						flags
						);
				}
				finally
				{
					if (hdc != IntPtr.Zero)
						g.ReleaseHdc(hdc);
				}
			}
		}

		internal static void Draw(IntPtr hdc, string themeClass, int themePart, int themeState, Rectangle bounds)
		{
			// Uses bounds as the clip rectangle too, so drawing is limited to the part's own area.
			Draw(hdc, ThemeInformation.ThemeControl.Handle, themeClass, themePart, themeState, bounds, bounds);
		}

		internal static void Draw(IntPtr hdc, IntPtr windowHandle, string themeClass, int themePart, int themeState, Rectangle bounds, Rectangle clipBounds)
		{
			using (Htheme hTheme = new Htheme(themeClass, windowHandle))
			{
				if (hTheme.IsValid)
				{
					UxTheme.RECT rcBounds = new UxTheme.RECT(bounds);
					UxTheme.RECT rcClip = new UxTheme.RECT(clipBounds);

					// The return value is ignored. An invalid handle or a failed draw simply
					// leaves the device context untouched.
					UxTheme.DrawThemeBackground(hTheme.Handle, hdc, themePart, themeState, ref rcBounds, ref rcClip);
				}
			}
		}

		internal static void Draw(IntPtr hdc, IntPtr windowHandle, string themeClass, int themePart, int themeState, Rectangle bounds, Rectangle clipBounds, ThemeDrawFlags flags)
		{
			using (Htheme hTheme = new Htheme(themeClass, windowHandle))
			{
				if (hTheme.IsValid)
				{
					UxTheme.RECT rcBounds = new UxTheme.RECT(bounds);

					UxTheme.DTBGOPTS Options = new UxTheme.DTBGOPTS();
					// The native call expects dwSize to hold the structure size.
					Options.dwSize = Marshal.SizeOf(typeof(UxTheme.DTBGOPTS));
					// Bit 1 (DTBG_CLIPRECT) is always added so that rcClip is honored whatever
					// flags the caller passes.
					Options.dwFlags = (int)flags | 1; // DTBG_CLIPRECT
					Options.rcClip = new UxTheme.RECT(clipBounds);

					UxTheme.DrawThemeBackgroundEx(hTheme.Handle, hdc, themePart, themeState, ref rcBounds, ref Options);
				}
			}
		}

		public static void DrawBackground(Graphics g, Control ctl, Rectangle clipBounds)
		{
			DrawBackground(g, ctl, clipBounds, false);
		}

		public static void DrawBackground(Graphics g, Control ctl, Rectangle clipBounds, bool ignoreBackColor)
		{
			if (ctl == null)
				throw new ArgumentNullException("ctl", "The 'ctl' parameter may not be null.");

			if (ThemeInformation.VisualStylesSupported)
			{
				// The parent background shows through only for the system Control color or when
				// told to ignore BackColor. Any other back color, and every case without visual
				// styles, falls through to a solid fill with BackColor.
				if (ignoreBackColor || ctl.BackColor.ToKnownColor() == KnownColor.Control)
				{
					IntPtr hdc = IntPtr.Zero;

					try
					{
						hdc = g.GetHdc();
						UxTheme.RECT rc = new UxTheme.RECT(clipBounds);

						UxTheme.DrawThemeParentBackground(ctl.Handle, hdc, ref rc);
					}
					finally
					{
						if (hdc != IntPtr.Zero)
							g.ReleaseHdc(hdc);
					}

					return;
				}
			}

			using (Brush brush = new SolidBrush(ctl.BackColor))
				g.FillRectangle(brush, clipBounds);
		}

		internal static void DrawBackground(IntPtr hdc, IntPtr controlHandle, Rectangle clipBounds)
		{
			UxTheme.RECT rc = new UxTheme.RECT(clipBounds);
			UxTheme.DrawThemeParentBackground(controlHandle, hdc, ref rc);
		}

		public static Color GetForeColor(Control ctl, string themeClass, int themePart, int themeState)
		{
			return GetColor(ctl, themeClass, themePart, themeState, Skybound.VisualStyles.ThemeColor.Text);
		}

		/// <summary>
		/// Returns Color.Empty when visual styles are off, the theme cannot be opened or the color
		/// is not defined. A null control is replaced with ThemeInformation.ThemeControl.
		/// ColorTranslator.FromWin32 converts the returned COLORREF.
		/// </summary>
		public static Color GetColor(Control control, string themeClass, int themePart, int themeState, ThemeColor color)
		{
			if (ThemeInformation.VisualStylesSupported)
			{
				if (control == null)
					control = ThemeInformation.ThemeControl;

				Htheme hTheme = new Htheme(themeClass, control);
				try
				{
					if (hTheme.IsValid)
					{
						int themeColor;
						if (UxTheme.GetThemeColor(hTheme.Handle, themePart, themeState, (int)color, out themeColor) == 0)
							return ColorTranslator.FromWin32(themeColor);
					}
				}
				finally
				{
					hTheme.Dispose();
				}
			}

			return Color.Empty;
		}

		public static int GetBorderWidth(Control control, string themeClass)
		{
			// Reads the border size from part 1, state 0 of the given class.
			return GetMetric(control, themeClass, 1, 0, UxTheme.TMT_BORDERSIZE);
		}

		public static int GetProgressChunkWidth(Control control)
		{
			return GetMetric(control, ThemeClasses.Progress, ThemeParts.ProgressBar, 0, UxTheme.TMT_PROGRESSCHUNKSIZE);
		}

		public static int GetProgressChunkSpace(Control control)
		{
			return GetMetric(control, ThemeClasses.Progress, ThemeParts.ProgressBar, 0, UxTheme.TMT_PROGRESSSPACESIZE);
		}

		/// <summary>
		/// Returns 0 on any failure, which cannot be told apart from a metric whose value really is
		/// 0.
		/// </summary>
		private static int GetMetric(Control control, string themeClass, int themePart, int themeState, int propertyID)
		{
			if (ThemeInformation.VisualStylesSupported)
			{
				Htheme hTheme = new Htheme(themeClass, control);
				try
				{
					if (hTheme.IsValid)
					{
						int value;
						if (UxTheme.GetThemeMetric(hTheme.Handle, IntPtr.Zero, themePart, themeState, propertyID, out value) == 0)
							return value;
					}
				}
				finally
				{
					hTheme.Dispose();
				}
			}

			return 0;
		}

		public static Rectangle AdjustContentRectangle(Control control, string themeClass, int themePart, int themeState, Rectangle rect)
		{
			return AdjustRectangle(control, themeClass, themePart, themeState, rect, UxTheme.TMT_CONTENTMARGINS);
		}

		/// <summary>
		/// Shrinks rect by the theme margins. For example, rect (10, 10, 100, 50) with margins left
		/// 2, top 3, right 4, bottom 5 gives left/top/right/bottom of 12, 13, 106, 55, which is
		/// Rectangle (12, 13, 94, 42). On failure, rect is returned unchanged.
		/// </summary>
		private static Rectangle AdjustRectangle(Control control, string themeClass, int themePart, int themeState, Rectangle rect, int marginType)
		{
			if (ThemeInformation.VisualStylesSupported)
			{
				Htheme hTheme = new Htheme(themeClass, control);
				try
				{
					if (hTheme.IsValid)
					{
						UxTheme.RECT rctg = new UxTheme.RECT(rect);
						UxTheme.MARGINS margins;

						if (UxTheme.GetThemeMargins(hTheme.Handle, IntPtr.Zero,
							themePart, themeState, marginType, ref rctg, out margins) == 0)
						{
							return Rectangle.FromLTRB(
								rect.X + margins.cxLeftWidth,
								rect.Y + margins.cyTopHeight,
								rect.Right - margins.cxRightWidth,
								rect.Bottom - margins.cyBottomHeight);
						}
					}
				}
				finally
				{
					hTheme.Dispose();
				}
			}

			return rect;
		}

		internal static Rectangle AdjustSizingRectangle(string themeClass, int themePart, int themeState, Rectangle rect)
		{
			return AdjustRectangle(ThemeInformation.ThemeControl, themeClass, themePart, themeState, rect, UxTheme.TMT_SIZINGMARGINS);
		}

		internal static string GetFilename(string themeClass, int themePart, int themeState)
		{
			// A null control takes the ThemeControl path in Htheme, so handles for listed classes
			// come from the cache.
			using (Htheme hTheme = new Htheme(themeClass, null))
			{
				if (hTheme.IsValid)
				{
					// The buffer holds 128 characters and 127 is passed as the limit, so the
					// terminating '\0' always fits.
					StringBuilder filename = new StringBuilder(128);

					// 3001 is TMT_FILENAME
					if (UxTheme.GetThemeFilename(hTheme.Handle, themePart, themeState, 3001,
						filename, 127) == 0)
					{
						return filename.ToString();
					}
				}
			}

			return null;
		}

		internal static string ThemePath
		{
			get
			{
				// 256 characters with a limit of 255 leaves room for the terminating '\0'.
				StringBuilder path = new StringBuilder(256);
				// The first buffer receives the current theme file name. The color and size
				// buffers are passed as null with length 0, so they are skipped.
				if (UxTheme.GetCurrentThemeName(path, 255, null, 0, null, 0) == 0)
				{
					return path.ToString();
				}

				return null;
			}
		}

		internal static string ThemeColor
		{
			get
			{
				StringBuilder color = new StringBuilder(256);
				// Same call as ThemePath, but only the color-scheme name is requested.
				if (UxTheme.GetCurrentThemeName(null, 0, color, 255, null, 0) == 0)
				{
					return color.ToString();
				}

				return null;
			}
		}

		internal static int GetEnumValue(string themeClass, int themePart, int themeState, int propertyID)
		{
			using (Htheme hTheme = new Htheme(themeClass, null))
			{
				int value;

				if (hTheme.IsValid)
				{
					if (UxTheme.GetThemeEnumValue(hTheme.Handle, themePart, themeState, propertyID, out value) == 0)
						return value;
				}
			}

			// 0 is returned both on failure and when the property's value is 0.
			return 0;
		}

		internal static void DrawText(IntPtr hdc, string themeClass, int themePart, int themeState, string text, Rectangle bounds, ThemeTextFlags flags)
		{
			using (Htheme hTheme = new Htheme(themeClass, null))
			{
				if (hTheme.IsValid)
				{
					UxTheme.RECT rctg = new UxTheme.RECT(bounds);
					UxTheme.DrawThemeText(hTheme.Handle, hdc, themePart, themeState, text, text.Length, (int)flags, 0, ref rctg);
				}
			}
		}

		internal static Size MeasureText(IntPtr hdc, string text, Size extent, ThemeTextFlags flags)
		{
			// The rectangle starts at (0, 0), so after measuring, Right and Bottom are the text's
			// width and height.
			UxTheme.RECT rc = new UxTheme.RECT(new Rectangle(Point.Empty, extent));
			DrawText(hdc, text, text.Length, ref rc, (int)flags | 1024); // DT_CALCRECT

			return new Size(rc.Right, rc.Bottom);
		}

		[DllImport("user32", EntryPoint="DrawText")]
		[SuppressUnmanagedCodeSecurity()]
		private static extern int DrawText(IntPtr hdc, string lpStr, int nCount, ref UxTheme.RECT lpRect, int wFormat);

		/// <summary>
		/// A handle with _CachedHandle true belongs to HthemeCache and survives Dispose. Others are
		/// closed when disposed.
		/// </summary>
		private struct Htheme : IDisposable
		{
			#region "Static members"

			/// <summary>
			/// Subscribes once per AppDomain so that the cache is cleared whenever the theme
			/// changes.
			/// </summary>
			static Htheme()
			{
				ThemeInformation.ThemeChanged += new EventHandler(ThemeInformation_ThemeChanged);
			}

			private static void ThemeInformation_ThemeChanged(object sender, EventArgs e)
			{
				// A theme change makes every cached handle stale, so they are closed and the cache
				// is swapped for an empty one.
				foreach (Htheme cached in HthemeCache)
					if (cached.IsValid) UxTheme.CloseThemeData(cached.Handle);
				// The new array has KnownThemeClasses.Length entries, all with zero handles, so
				// each class reopens its handle on next use.
				HthemeCache = new Htheme[KnownThemeClasses.Length];
			}

			static private Htheme[] HthemeCache = new Htheme[26];
			/// <summary>
			/// Searched with Array.BinarySearch, so the entries must stay in sorted order.
			/// HthemeCache is indexed in parallel and must have the same length.
			/// </summary>
			static private string[] KnownThemeClasses = new string[26]
			{
				"Button",
				"Clock",
				"ComboBox",
				"Edit",
				"ExplorerBar",
				"Globals",
				"Header",
				"ListView",
				"Menu",
				"MenuBand",
				"Page",
				"Progress",
				"Rebar",
				"Scrollbar",
				"Spin",
				"StartPanel",
				"Status",
				"Tab",
				"TaskBand",
				"TaskBar",
				"Toolbar",
				"Tooltip",
				"Trackbar",
				"TrayNotify",
				"Treeview",
				"Window"
			};

			#endregion

			private bool _CachedHandle;
			private IntPtr _Handle;

			public Htheme(string themeClass, Control control)
				: this(themeClass, control == null ? IntPtr.Zero : control.Handle)
			{
			}

			public Htheme(string themeClass, IntPtr windowHandle)
			{
				// No window given means ThemeControl's handle is used. That sends the request down
				// the caching path.
				if (windowHandle == IntPtr.Zero)
				{
					// themes require a valid hwnd
					windowHandle = ThemeInformation.ThemeControl.Handle;
				}
				else if (windowHandle != ThemeInformation.ThemeControl.Handle)
				{
					// don't cache one-time themes
					_CachedHandle = false;
					// Handles for any other window are opened fresh and always closed on Dispose.
					_Handle = UxTheme.OpenThemeData(windowHandle, themeClass);
					return;
				}

				int index = Array.BinarySearch(KnownThemeClasses, themeClass);
				if (index >= 0)
				{
					// The struct is copied out, filled in and written back, because changing the
					// copy alone would not update the array.
					Htheme cachedTheme = HthemeCache[index];
					if (cachedTheme._Handle == IntPtr.Zero)
					{
						// load if it hasn't been cached yet
						cachedTheme._Handle = UxTheme.OpenThemeData(ThemeInformation.ThemeControl.Handle, themeClass);
						HthemeCache[index] = cachedTheme;
					}

					_Handle = cachedTheme._Handle;
					_CachedHandle = true;
				}
				else
				{
					// Classes not in the list are opened for ThemeControl each time and closed on
					// Dispose.
					_Handle = UxTheme.OpenThemeData(ThemeInformation.ThemeControl.Handle, themeClass);
					_CachedHandle = false;
				}
			}

			public bool IsValid
			{
				get { return _Handle != IntPtr.Zero; }
			}

			public IntPtr Handle
			{
				get { return _Handle; }
			}

			public void Dispose()
			{
				if (!_CachedHandle)
				{
					// Called even when _Handle is zero, for example when OpenThemeData failed.
					UxTheme.CloseThemeData(_Handle);
					_Handle = IntPtr.Zero;
				}
			}
		}
	}
}
