namespace Skybound.VisualStyles.Rendering;
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Skybound.Windows;
using Skybound.Windows.Graphics;
using Skybound.Windows.InteropServices;

internal sealed class TabControlRenderer
{

	[DllImport("kernel32", CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
	private static extern IntPtr LoadLibrary(string lpFileName);
	[DllImport("kernel32", CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool FreeLibrary(IntPtr hModule);

	[DllImport("gdi32", CharSet = CharSet.Auto)]
	private static extern int GetTextExtentPoint32(IntPtr hdc, string lpszString, int cbString, out SIZE lpSize);

	private const int DT_VCENTER = 0x4;
	private const int DT_SINGLELINE = 0x20;
	private const int DT_CALCRECT = 0x400;
	private const int DT_NOPREFIX = 0x800;
	private const int DT_HIDEPREFIX = 0x100000;
	private const int ST_TILE = 2;

	private static WindowsBitmap? BitmapDown;
	private static WindowsBitmap? BitmapLeft;
	private static WindowsBitmap? BitmapRight;
	private static WindowsBrush? BrushDown;
	private static WindowsBrush? BrushLeft;
	private static WindowsBrush? BrushRight;

	private static Hashtable LogFontCache = new();

	public static void DrawTabPage(DeviceContext dc, TabAlignment alignment, Rectangle bounds, Rectangle clipBounds)
	{
		if (alignment == TabAlignment.Top)
		{
			// The theme sizing margins are taken off the bounds so the top body image lines up
			// with the page. For example, margins (2,1,-2,-3) turn (10,10)-(110,60) into
			// (8,9)-(112,63).
			Rectangle sz = ThemePaint.AdjustSizingRectangle(ThemeClasses.Tab, ThemeParts.TabPane, 0, default(Rectangle));

			// The clip is limited to the page before the bounds are enlarged, so the bigger image
			// never paints outside the original page.
			clipBounds.Intersect(bounds);
			bounds = Rectangle.FromLTRB(bounds.X - sz.X, bounds.Y - sz.Y, bounds.Right - sz.Width,
					bounds.Bottom - sz.Height);

			ThemePaint.Draw(dc.Handle, ThemeInformation.ThemeControl.Handle, ThemeClasses.Tab, ThemeParts.TabPane, 0, bounds, clipBounds);
		}
		else
		{
			// The rotated images load lazily on the first non-top draw. If the theme has no body
			// file, both sets stay null, nothing is painted, and the load is tried again on every
			// call.
			if (BitmapDown == null && BrushDown == null)
			{
				LoadRotatedBodyBitmaps(dc);
			}

			if (BrushDown != null)
			{
				WindowsBrush br = alignment == TabAlignment.Bottom ? BrushDown :
					alignment == TabAlignment.Left ? BrushLeft! : BrushRight!;
				dc.FillRectangle(br, bounds);
			}
			else if (BitmapDown != null)
			{
				WindowsBitmap wb = alignment == TabAlignment.Bottom ? BitmapDown :
					alignment == TabAlignment.Left ? BitmapLeft! : BitmapRight!;

				dc.DrawBitmap(wb, bounds, new Rectangle(0, 0, wb.Width, wb.Height));
			}
		}
	}

	static TabControlRenderer()
	{
		ThemeInformation.ThemeChanged += ThemeInformation_ThemeChanged;
	}

	private static void ThemeInformation_ThemeChanged(object? sender, EventArgs e)
	{
		// Both caches are cleared so the next draw rebuilds the images from the new theme.
		DisposeRotatedBitmaps();
		DisposeRotatedBrushes();    // actually not necessary, unless body of TabPage is drawn with brush rather than bitmap
	}

	private static void LoadRotatedBodyBitmaps(DeviceContext dc)
	{
		string? name = ThemePaint.GetFilename(ThemeClasses.Tab, ThemeParts.TabPane, 0);

		if (name != null && name.Length > 0)
		{
			name = name.Replace("\\", "_").Replace(".", "_");

			Size size = Size.Empty;
			IntPtr hModule = LoadLibrary(ThemePaint.ThemePath);

			try
			{
				using WindowsBitmap wb = new WindowsBitmap(hModule, name, true);
				size = wb.Size;

				Rectangle rc = ThemePaint.AdjustSizingRectangle(ThemeClasses.Tab, ThemeParts.TabPane, 0, new Rectangle(0, 0, size.Width, size.Height));
				using DeviceContext sourceDC = new DeviceContext(wb);
				using DeviceContext tempDC = new DeviceContext();
				POINTAPI[] points = new POINTAPI[3];

				// *** bitmaps ***

				// needs up to 8 rotations to handle all alignment and mirroring options.
				// mirroring can be handled by reflecting the mouse coordinates. That leaves only two unique
				// bitmaps, one rotated clockwise, and one counter-clockwise.

				points[0] = new POINTAPI(0, (rc.Height - 1));
				// PlgBlt maps the source onto the parallelogram whose upper-left, upper-right and
				// lower-left corners are these points. Putting the upper corners on row h-1 and
				// the lower-left on row -1 flips the image vertically, so the top tab body becomes
				// the bottom one.
				points[1] = new POINTAPI(rc.Width, (rc.Height - 1));
				points[2] = new POINTAPI(0, -1);

				BitmapDown = new WindowsBitmap(rc.Width, rc.Height);
				tempDC.Select(BitmapDown);
				Gdi32.PlgBlt(tempDC.Handle, ref points[0], sourceDC.Handle, rc.X, rc.Y, rc.Width, rc.Height, IntPtr.Zero, 0, 0);
				tempDC.Unselect();

				points[0] = new POINTAPI(0, 0);
				// Upper-left (0,0), upper-right (0,w), lower-left (h,0) swaps the axes. A 100x20
				// source becomes a 20x100 bitmap for left tabs.
				points[1] = new POINTAPI(0, rc.Width);
				points[2] = new POINTAPI(rc.Height, 0);

				BitmapLeft = new WindowsBitmap(rc.Height, rc.Width);
				tempDC.Select(BitmapLeft);      // ccw
				Gdi32.PlgBlt(tempDC.Handle, ref points[0], sourceDC.Handle, rc.X, rc.Y, rc.Width, rc.Height, IntPtr.Zero, 0, 0);
				tempDC.Unselect();

				points[0] = new POINTAPI(rc.Height, 0);
				// The same transpose mirrored along X gives the bitmap for right tabs, again sized
				// Height x Width.
				points[1] = new POINTAPI(rc.Height, rc.Width);
				points[2] = new POINTAPI(0, 0);

				BitmapRight = new WindowsBitmap(rc.Height, rc.Width);
				tempDC.Select(BitmapRight);     // cw
				Gdi32.PlgBlt(tempDC.Handle, ref points[0], sourceDC.Handle, rc.X, rc.Y, rc.Width, rc.Height, IntPtr.Zero, 0, 0);
				tempDC.Unselect();

				// When the theme asks for a tiled body, brushes built from the three bitmaps
				// replace them and the bitmaps are released. DrawTabPage checks the brushes before
				// the bitmaps, so only one of the two sets is ever in use.
				int sizingType = ThemePaint.GetEnumValue(ThemeClasses.Tab, ThemeParts.TabPane, 0, 4004);

				// *** brushes ***

				if (sizingType == ST_TILE)
				{
					BrushDown = new WindowsBrush(BitmapDown);
					BrushLeft = new WindowsBrush(BitmapLeft);
					BrushRight = new WindowsBrush(BitmapRight);
					DisposeRotatedBitmaps();
				}
			}
			finally
			{
				FreeLibrary(hModule);
			}
		}
	}

	private static void DisposeRotatedBitmaps()
	{
		foreach (WindowsBitmap? wb in new WindowsBitmap?[] { BitmapDown, BitmapLeft, BitmapRight })
		{
			if (wb != null) wb.Dispose();
		}
		BitmapDown = null;
		BitmapLeft = null;
		BitmapRight = null;
	}

	private static void DisposeRotatedBrushes()
	{
		foreach (WindowsBrush? wb in new WindowsBrush?[] { BrushDown, BrushLeft, BrushRight })
		{
			if (wb != null) wb.Dispose();
		}
		BrushDown = null;
		BrushLeft = null;
		BrushRight = null;
	}

	private static Rectangle[] GetButtonRectangles(TabControl tab)
	{
		// The array is sized by the page count and filled up to TabCount.
		Rectangle[] res = new Rectangle[tab.TabPages.Count];
		for (int i = 0; i < tab.TabCount; i++)
		{
			res[i] = tab.GetTabRect(i);
		}
		return res;
	}

	private static void DrawButtons(DeviceContext dc, TabControl tabControl, Rectangle[] buttons, Rectangle bounds, Rectangle uprightDisplay)
	{
		if (buttons.Length > 0)
		{
			int hotIndex = GetHotTabIndex(tabControl, buttons);
			int selectedIndex = tabControl.SelectedIndex;

			for (int i = 0; i < buttons.Length; i++)
			{
				if (i != selectedIndex)
				{
					DrawTabButton(dc, tabControl, bounds, buttons[i], hotIndex == i ? ThemeButtonState.Hot : ThemeButtonState.Normal);
				}
			}

			// paint selected last, since it may overlap the other tabs
			if (selectedIndex >= 0)
			{
				DrawTabButton(dc, tabControl, bounds, buttons[selectedIndex], ThemeButtonState.Pressed);
			}
		}
	}

	private static void DrawBackground(DeviceContext dc, TabControl tabControl, Rectangle[] buttons, Rectangle bounds)
	{
		User32.GetClientRect(tabControl.Handle, out RECT rc);
		Rectangle ltrClient = rc.ToRectangle();

		Rectangle uprightClient = MakeUpright(tabControl, ltrClient);
		Rectangle uprightDisplay = MakeUpright(tabControl, tabControl.DisplayRectangle);

		// vertical is one pixel too high, since it doesn't paint the top line (where the buttons are drawn).
		uprightDisplay.Y -= 2;
		uprightDisplay.Height += 7;

		Rectangle rectDisplay = Rectangle.Inflate(uprightDisplay, 4, 0);
		rectDisplay.Height -= 1;

		if (tabControl.Alignment == TabAlignment.Top)
		{
			rectDisplay.Offset(bounds.Location);
			ThemePaint.Draw(dc.Handle, ThemeClasses.Tab, ThemeParts.TabPane, 0, rectDisplay);
			DrawButtons(dc, tabControl, buttons, bounds, uprightDisplay);
		}
		else
		{
			using WindowsBitmap wb = new WindowsBitmap(uprightClient.Width, uprightClient.Height);
			using DeviceContext scratch = new DeviceContext(wb);

			// default background drawing:
			// if top aligned, (way) too much region is painted for both Windows XP and Windows Vista
			// Vista: matches bounds
			// XP: matches eclient and bounds

			Rectangle rectContent = Rectangle.FromLTRB(uprightDisplay.X, uprightDisplay.Y + 2, uprightDisplay.Right, uprightDisplay.Bottom - 5);
			// Bottom alignment with top content

			// top never painted by native control:
			Rectangle[] rects = new[]
				{
						new Rectangle(0, 0, uprightClient.Width, rectContent.Y),
						new Rectangle(0, rectContent.Y, rectContent.X, rectContent.Height),
						new Rectangle(rectContent.Right, rectContent.Y, uprightClient.Right - rectContent.Right, rectContent.Height),
						new Rectangle(0, rectContent.Bottom, uprightClient.Width, uprightClient.Bottom - rectContent.Bottom)
					};

			POINTAPI[] ptsArray = new POINTAPI[3];

			Rectangle source = Rectangle.Empty;

			switch (tabControl.Alignment)
			{
				// First the existing screen pixels of the top strip are copied into the upright
				// scratch bitmap, using the same rotation as the alignment, so the theme draws
				// over the real background.
				case TabAlignment.Bottom:
					ptsArray[0] = new POINTAPI(0, rects[0].Height);
					ptsArray[1] = new POINTAPI(rects[0].Width, rects[0].Height);
					ptsArray[2] = new POINTAPI(0, -1);
					source = new Rectangle(bounds.X, bounds.Bottom - rects[0].Height - 1, rects[0].Width, rects[0].Height);
					break;
				case TabAlignment.Left:
					ptsArray[0] = new POINTAPI(0, 0);
					ptsArray[1] = new POINTAPI(0, rects[0].Height);
					ptsArray[2] = new POINTAPI(rects[0].Width, 0);
					source = new Rectangle(bounds.X, bounds.Y, rects[0].Height, rects[0].Width);
					break;
				case TabAlignment.Right:
					ptsArray[0] = new POINTAPI(0, rects[0].Height);
					ptsArray[1] = new POINTAPI(0, 0);
					ptsArray[2] = new POINTAPI(rects[0].Width, rects[0].Height);
					source = new Rectangle(bounds.Right - rects[0].Height, bounds.Y, rects[0].Height, rects[0].Width);
					break;
			}

			Gdi32.PlgBlt(scratch.Handle, ref ptsArray[0], dc.Handle, source.X, source.Y, source.Width, source.Height, IntPtr.Zero, 0, 0);

			// paint the background into the upright main DC
			for (int i = 0; i < 4; i++)
			{
				ThemePaint.Draw(scratch.Handle, tabControl.Handle, ThemeClasses.Tab, ThemeParts.TabPane, 0, rectDisplay, rects[i]);
			}

			DrawButtons(scratch, tabControl, buttons, uprightClient, uprightDisplay);

			// paint the tab control directly into the screen DC.
			// this avoids some artifacting
			// Vertical case:
			// rotate counter-clockwise
			// new X = M - old Y
			// new Y = old X
			// new W = old H
			// new H = old W

			// bounds is always client.

			POINTAPI[] pts = new POINTAPI[4 * 3];
			int k = 0;
			for (int j = 0; j < 4; j++)
			{
				switch (tabControl.Alignment)
				{
					case TabAlignment.Bottom:
						// This is the reverse mapping from upright scratch coordinates back to the
						// control. For bottom tabs Y is flipped: with a client height of 300, a
						// strip at y=0 with height 20 lands between rows 299 and 279.
						pts[k] = new POINTAPI(rects[j].X, uprightClient.Height - rects[j].Y - 1);
						pts[k + 1] = new POINTAPI(rects[j].Right, uprightClient.Height - rects[j].Y - 1);
						pts[k + 2] = new POINTAPI(rects[j].X, uprightClient.Height - rects[j].Bottom - 1);
						break;
					case TabAlignment.Left:
						// For left tabs this is a transpose: upright (x,y) goes to screen (y,x).
						pts[k] = new POINTAPI(rects[j].Y, rects[j].X);
						pts[k + 1] = new POINTAPI(rects[j].Y, rects[j].Right);
						pts[k + 2] = new POINTAPI(rects[j].Bottom, rects[j].X);
						break;
					case TabAlignment.Right:
						// For right tabs the transpose is also mirrored: upright y goes to screen
						// x = client height - y.
						pts[k] = new POINTAPI(uprightClient.Height - rects[j].Y, rects[j].X);
						pts[k + 1] = new POINTAPI(uprightClient.Height - rects[j].Y, rects[j].Right);
						pts[k + 2] = new POINTAPI(uprightClient.Height - rects[j].Bottom, rects[j].X);
						break;
				}

				k += 3;
			}

			// The points are control-local up to here. They are shifted to the target DC's origin
			// only once, after all four strips are built.
			for (int j = 0; j < pts.Length; j++)
			{
				pts[j].X += bounds.X;
				pts[j].Y += bounds.Y;
			}

			for (int j = 0; j < 4; j++)
			{
				Gdi32.PlgBlt(dc.Handle, ref pts[j * 3], scratch.Handle, rects[j].X, rects[j].Y, rects[j].Width, rects[j].Height,
						IntPtr.Zero, 0, 0);
			}

			Rectangle displayRect = tabControl.DisplayRectangle;
			displayRect.Offset(bounds.Location);
			// The page body is drawn last, over the area the strips leave open.
			DrawTabPage(dc, tabControl.Alignment, displayRect, displayRect);
		}
	}

	private static void DrawTabButton(DeviceContext dc, TabControl tabControl, Rectangle tabControlBounds, Rectangle tabButtonBounds, ThemeButtonState state)
	{
		// in order to avoid double lines, adjacent buttons are slightly shifted according to the tab page location.

		// the selected tab often overlaps two adjacent tabs

		Rectangle rect = GetAdjustedTabRect(tabControl, tabButtonBounds, state);
		rect = MakeUpright(tabControl, rect);

		// GetAdjustedTabRect moves normal tabs by a net 0 and pressed tabs by -2. Because of that,
		// an X of 0 or 2 both mean the first tab.
		bool isLeft = (rect.X == 0 || rect.X == 2);
		bool isRight = (rect.Right == tabControlBounds.Width);  // Width is not adjusted for MakeUpright, since it's local

		rect.Offset(tabControlBounds.Location);

		int part = 0;
		// The theme part ids are 1 for an interior tab, 2 for the first, 3 for the last and 4 for
		// a single tab that touches both edges.
		if (isLeft) part = isRight ? ThemeParts.TabItemBothEdge : ThemeParts.TabItemLeftEdge;    // one tab with both edges, or the first tab
		else if (isRight) part = ThemeParts.TabItemRightEdge;     // the last tab
		else part = ThemeParts.TabItem;  // interior tab

		ThemePaint.Draw(dc.Handle, ThemeClasses.Tab, part, GetTabButtonStateID(state), rect);
	}

	private static int GetTabButtonStateID(ThemeButtonState state)
	{
		// Theme state ids: 3 selected, 2 hot, 1 normal.
		if (state == ThemeButtonState.Pressed) return 3;
		if (state == ThemeButtonState.Hot) return 2;
		return 1;
	}

	private static Rectangle GetAdjustedTabRect(TabControl tabControl, Rectangle tabButtonBounds, ThemeButtonState state)
	{
		// The adjustments below are in upright terms, so the conversion has to happen first and
		// MakeRotated undoes it at the end.
		Rectangle rect = MakeUpright(tabControl, tabButtonBounds); // should be first
		if (rect.Left < 0)
			return Rectangle.Empty; // selected tab can return odd results, especially for Windows Classic theme
		rect.X -= 2;

		// center the hot highlight around the bounds of the button
		if (state == ThemeButtonState.Pressed)
		{
			// Net change for the selected tab: X -2, Y -2, Width +4, Height +4. A tab at
			// (10,2,60,20) becomes (8,0,64,24). Normal tabs keep their rectangle.
			rect.Height += 3;
			rect.Y -= 2;
			rect.Width += 4;
		}
		else
		{
			rect.X += 2;
			rect.Height -= 1;
		}

		rect.Height += 1;
		return MakeRotated(tabControl, rect);
	}

	public static void DrawTabControl(DeviceContext dc, TabControl tabControl, Rectangle bounds, Rectangle clipBounds)
	{
		Rectangle[] buttons = GetButtonRectangles(tabControl);
		DrawBackground(dc, tabControl, buttons, bounds);

		nint hdc = dc.Handle;

		// just in case transparency is not in use, always draw the text transparent.
		// WM_PRINT calls SetBkMode( ,OPAQUE)

		if (tabControl.TabCount > 0)
		{
			using WindowsFont tabFont = CreateEscapedFont(tabControl);
			dc.Select(tabFont);
			// WM_PRINT can leave the DC in opaque mode, which would paint a box behind every
			// glyph.
			dc.BackColor = Color.Transparent;       // each letter is otherwise drawn on a box

			int selectedIndex = tabControl.SelectedIndex;
			int hotIndex = GetHotTabIndex(tabControl, buttons);

			if (tabControl.DrawMode == TabDrawMode.OwnerDrawFixed)
			{
				using (Graphics g = Graphics.FromHdc(hdc))
				{
					for (int i = 0; i < tabControl.TabCount; i++)
					{
						DrawItemState state = (i == selectedIndex) ? DrawItemState.Selected : DrawItemState.Default;

						if (!tabControl.Enabled)
							state |= DrawItemState.Disabled;

						if (tabControl.Focused)
							state |= DrawItemState.Focus;

						if (!ControlRenderer.ShouldShowFocusCues(tabControl))
							state |= DrawItemState.NoFocusRect;

						if (hotIndex == i)
							state |= DrawItemState.HotLight;

						Rectangle tabRect = buttons[i];
						tabRect.Offset(bounds.X, bounds.Y);
						DrawItemEventArgs e = new DrawItemEventArgs(g, tabControl.Font, tabRect, i, state,
								SystemColors.ControlText, SystemColors.Control);

						// Owner-draw tabs are handed to the control's protected OnDrawItem through
						// reflection, so the application's DrawItem handlers paint each tab onto
						// this DC.
						MethodInfo method = typeof(TabControl).GetMethod("OnDrawItem", BindingFlags.NonPublic | BindingFlags.Instance);
						method.Invoke(tabControl, new object[] { e });
					}
				}
			}
			else
			{
				bool vertical = IsVerticalAlignment(tabControl);

				for (int i = 0; i < tabControl.TabCount; i++)
				{
					TabPage tabPage = tabControl.TabPages[i];
					Rectangle button = buttons[i];

					button.Offset(bounds.X, bounds.Y);

					// Tabs fully outside the clip are skipped. Only the text pass does this; the
					// backgrounds were already painted.
					if (!clipBounds.IntersectsWith(button))
						continue;

					Rectangle text = button;

					// manage text placement for 4 different tab alignments
					switch (tabControl.Alignment)
					{
						case TabAlignment.Top:
							text.Inflate(-6, -2);

							if (i != selectedIndex)
								text.Y += 2;
							text.Y -= 1;

							break;

						case TabAlignment.Bottom:
							text.Inflate(-5, -2);

							if (i != selectedIndex)
								text.Y -= 2;

							break;

						case TabAlignment.Left:
							text.Inflate(-2, -5);

							if (i != selectedIndex)
								text.X += 2;

							text.Y += text.Height - 2;

							break;

						case TabAlignment.Right:
							text.Inflate(-2, -5);

							if (i != selectedIndex)
								text.X -= 2;

							text.X += text.Width;
							break;
					}

					Size imageSize = Size.Empty;

					if (tabPage.ImageIndex >= 0 && tabControl.ImageList != null)
					{
						imageSize = tabControl.ImageList.ImageSize;
					}

					if (tabControl.SizeMode != TabSizeMode.Normal)
					{
						// In fixed and fill size modes the caption is centered inside the tab.
						// Measure the text, add the icon plus a 6-pixel gap, and split the slack
						// between both sides. For example, a 100-pixel area and 80 pixels of
						// content give pad=10. Negative slack is limited to -4, which widens by at
						// most 4 pixels per side.
						GetTextExtentPoint32(hdc, tabPage.Text, tabPage.Text.Length, out SIZE textSize);

						// get the preferred the unconstrained size
						int contentLength = textSize.cx;

						// add padding for the text and image
						if (imageSize.Width > 0)
							contentLength += (vertical ? imageSize.Height : imageSize.Width) + 6;

						// find the extra pixels that need drawing
						int pad = Math.Max(((vertical ? text.Height : text.Width) - contentLength) / 2, -4);

						if (pad >= -4)  // -4 indicates the error condition
						{
							if (vertical)
							{
								// Vertical text runs upward on left tabs and downward on right
								// tabs, so the sign of the inset flips.
								text.Inflate(0, tabControl.Alignment == TabAlignment.Left ? pad : -pad);
							}
							else
							{
								text.Inflate(-pad, 0);

								if (imageSize == Size.Empty)
								{
									text.Width += 1;
								}
							}
						}
					}

					if (imageSize != Size.Empty)
					{
						nint handle = tabControl.ImageList!.Handle;
						Point p = text.Location;

						if (tabControl.Alignment == TabAlignment.Top)
						{
							// icon on left and text to right
							text.X += imageSize.Width + 6;
							text.Width -= imageSize.Width + 6;

							p.Y += (text.Height - 1 - imageSize.Height) / 2;
						}
						else if (tabControl.Alignment == TabAlignment.Bottom)
						{
							// icon on left and text to right
							text.X += imageSize.Width + 6;
							text.Width -= imageSize.Width + 6;

							p.Y += (text.Height - 1 - imageSize.Height) / 2;
						}
						else if (tabControl.Alignment == TabAlignment.Left)
						{
							// icon over text

							p.Y -= imageSize.Height;
							p.X += (text.Width - 4 - imageSize.Width) / 2;

							text.Y -= imageSize.Height + 6;
						}
						else if (tabControl.Alignment == TabAlignment.Right)
						{
							// icon over text

							p.X -= imageSize.Width + (text.Width - 4 - imageSize.Width) / 2;

							text.Y += imageSize.Height + 6;
							text.Height -= imageSize.Height + 6;
						}

						// draw the image (bottom aligned)
						ComCtl32.ImageList_Draw(handle, tabPage.ImageIndex, hdc, p.X, p.Y, 0);
					}

					// draw the focus rectangle

					if (ControlRenderer.ShouldShowFocusCues(tabControl) && tabControl.Focused && selectedIndex == i)
					{
						dc.TextColor = Color.Black;
						RECT rc = new RECT(Rectangle.Inflate(button, -1, -1));
						User32.DrawFocusRect(hdc, ref rc);
					}

					// draw the text
					// vertical text is always drawn in an angle of 90 degrees for XP and Vista

					if (tabControl.Alignment == TabAlignment.Top || tabControl.Alignment == TabAlignment.Bottom)
					{
						ThemePaint.DrawText(
								hdc,
								ThemeClasses.Tab,
								ThemeParts.TabItem,
								1,
								tabPage.Text,
								text,
								(ThemeTextFlags)(DT_VCENTER |
										DT_SINGLELINE |
										(ControlRenderer.ShouldShowKeyboardCues(tabControl) ? 0 : DT_HIDEPREFIX))
						);
					}
					else
					{
						// the text is clipped to the current tabitem (but not the image!)
						// I can't figure out how to combine the tab rgn with the escaped font rgn

						using WindowsRegion? oldClip = dc.GetClip();

						// The escaped font draws past the tab, so the caption is clipped to the
						// tab minus 2 pixels and the earlier clip is restored afterwards. The icon
						// is drawn before this clip is set.
						dc.CombineClip(Rectangle.Inflate(button, -2, -2), WindowsCombineMode.Intersect)?.Dispose();
						dc.TextColor = ThemePaint.GetForeColor(tabControl, ThemeClasses.Tab, 0, 0);
						DrawMirroredText(tabControl, hdc, text.X, text.Y, text, tabPage.Text);
						dc.SetClip(oldClip);
					}
				}
			}

			dc.Unselect();
		}
	}

	#region Utility functions

	/// <summary>
	/// Returns true if <see cref="TabControl.Alignment"/> is <see cref="TabAlignment.Left"/> or <see cref="TabAlignment.Right"/>
	/// </summary>
	private static bool IsVerticalAlignment(TabControl tab)
	{
		return tab.Alignment == TabAlignment.Left || tab.Alignment == TabAlignment.Right;
	}

	/// <summary>
	/// When <see cref="TabControl.Alignment"/> is <see cref="TabAlignment.Left"/> or <see cref="TabAlignment.Right"/>, width and height are swapped.
	/// </summary>
	private static Size SwapWhenVertical(TabControl tab, Size sz)
	{
		return IsVerticalAlignment(tab) ? new Size(sz.Height, sz.Width) : sz;
	}

	/// <summary>
	/// When <see cref="TabControl.Alignment"/> is <see cref="TabAlignment.Left"/> or <see cref="TabAlignment.Right"/>, x and y are swapped.
	/// </summary>
	private static Point SwapWhenVertical(TabControl tab, Point pt)
	{
		return IsVerticalAlignment(tab) ? new Point(pt.Y, pt.X) : pt;
	}

	/// <summary>
	/// Rotates a rectangle according to <see cref="TabControl.Alignment"/>. The resulting rectangle is desribed in upright coordinates.
	/// </summary>
	private static Rectangle MakeUpright(TabControl tab, Rectangle rect)
	{
		switch (tab.Alignment)
		{
			case TabAlignment.Right:    // rotate counterclockwise
				// Right tabs: (x,y,w,h) becomes (y, Width - Right, h, w). With a control 200 wide,
				// a tab at (180,10,20,60) becomes (10,0,60,20).
				return new Rectangle(rect.Y, tab.Width - rect.Right, rect.Height, rect.Width);
			case TabAlignment.Left:     // rotate clockwise       
				return new Rectangle(rect.Y, rect.Left, rect.Height, rect.Width);
			case TabAlignment.Bottom:  // rotate 180ccw            
				// Bottom tabs only flip Y: with a height of 300, (5,280,60,20) becomes
				// (5,0,60,20).
				return new Rectangle(rect.X, tab.Height - rect.Y - rect.Height, rect.Width, rect.Height);
			default:
				return rect;
		}
	}

	/// <summary>
	/// Rotates a rectangle according to <see cref="TabControl.Alignment"/>. The resulting rectangle is desribed in rotated coordinates.
	/// </summary>
	private static Rectangle MakeRotated(TabControl control, Rectangle rect)
	{
		switch (control.Alignment)
		{
			case TabAlignment.Right:    // rotate counterclockwise
				// This is the inverse of MakeUpright. It uses the client size, whereas MakeUpright
				// uses the full control size.
				return new Rectangle(control.ClientRectangle.Width - rect.Bottom, rect.X, rect.Height, rect.Width);
			case TabAlignment.Left:     // rotate clockwise         
				return new Rectangle(rect.Y, rect.Left, rect.Height, rect.Width);
			case TabAlignment.Bottom:  // rotate 180ccw            
				return new Rectangle(rect.X, control.ClientRectangle.Height - rect.Y - rect.Height, rect.Width, rect.Height);
			default:
				return rect;
		}
	}

	/// <summary>
	/// Returns true when <see cref="Control.RightToLeft"/> is <see cref="RightToLeft.Yes"/>
	/// </summary>
	private static bool IsMirrored(TabControl tab)
	{
		// Mirroring is read from the window's extended style rather than from the RightToLeft
		// property.
		return ((User32.GetWindowLong(tab.Handle, User32.GWL_EXSTYLE) & User32.WS_EX_LAYOUTRTL) != 0);
	}

	/// <summary>
	/// Reflects a control horizontally according to <see cref="Control.RightToLeft"/> .
	/// </summary>
	private static int RtlMirror(TabControl tab, int ltrX)
	{
		// The X is reflected inside the control's bounds: with bounds X=10 and Right=210, an X of
		// 30 maps to 190.
		return (IsMirrored(tab)) ? tab.Bounds.Right - (ltrX - tab.Bounds.X) : ltrX;
	}

	/// <summary>
	/// Reflects a rectangle relative to a control, horizontally according to <see cref="Control.RightToLeft"/> .
	/// </summary>
	private static Rectangle RtlMirror(TabControl tab, Rectangle ltrRect)
	{
		return IsMirrored(tab) ? new Rectangle(tab.Bounds.Right - (ltrRect.X - tab.Bounds.X) - ltrRect.Width, ltrRect.Y, ltrRect.Width, ltrRect.Height) : ltrRect;
	}

	/// <summary>
	/// Returns a WindowsFont constructed by converting tab.Font to a LOGFONT. Results are cached.
	/// </summary>
	private static WindowsFont CreateEscapedFont(TabControl tab)
	{
		Font baseFont = tab.Font;

		// LOGFONTs are cached per Font instance, and entries are never removed here. Escapement is
		// set on each call, after the cache lookup, since tab controls of every alignment share it.
		object logFontEntry = LogFontCache[baseFont]!;
		WindowsFont.LOGFONT logFont;

		if (logFontEntry == null)
		{
			logFontEntry = new WindowsFont.LOGFONT();
			baseFont.ToLogFont(logFontEntry);
			logFont = (WindowsFont.LOGFONT)logFontEntry;
			logFont.lfFaceName = tab.Font.Name;
			LogFontCache[baseFont] = logFont;
		}
		else
		{
			logFont = (WindowsFont.LOGFONT)logFontEntry;
		}

		// this is required for Windows 2000 to honor the character rotations.
		// for Windows XP and Vista, the escapement is overridden in favor of vertical character rotations.      
		logFont.lfEscapement = 0;
		if (!IsMirrored(tab))
		{
			switch (tab.Alignment)
			{
				case TabAlignment.Left:
					// Escapement is in tenths of a degree: 900 runs the text upward at 90 degrees,
					// 2700 runs it downward at 270 degrees. Mirrored controls keep 0 and rely on
					// the transform in DrawMirroredText.
					logFont.lfEscapement = 900;
					break;
				case TabAlignment.Right:
					logFont.lfEscapement = 2700;
					break;
			}
		}

		return new WindowsFont(logFont);
	}

	/// <summary>
	/// Draws a string according to <see cref="Control.RightToLeft"/> .
	/// </summary>
	/// <remarks>
	/// The text is drawn starting at (x, y) using the current selected font. However, escapement can only make the text
	/// travel to the right, either diagonally or horizontally. To make the text languages mirror properly, it's necessary
	/// to emulate a rotational escapement, and a mirroring of the characters themselves.
	/// </remarks>
	private static void DrawMirroredText(TabControl tab, nint hdc, int x, int y, Rectangle ltrBounds, string text)
	{
		// if RTL is not enabled, none of this work is needed
		if (IsMirrored(tab))
		{
			// width of stretched text, calculated according to current style
			RECT rct = new RECT();
			User32.DrawText(hdc, text, text.Length, ref rct, DT_NOPREFIX | DT_CALCRECT);
			int w = rct.Right - rct.Left;

			// get the existing state, since we're about to twiddle it
			Gdi32.SetGraphicsMode(hdc, Gdi32.GM_ADVANCED);
			Gdi32.GetWorldTransform(hdc, out var savedTransform);
			XFORM xtr = new XFORM();

			// matrix that glides to the right and wraps onto the next lines
			if (IsVerticalAlignment(tab))
			{
				if (tab.Alignment == TabAlignment.Right)
				{
					float rot = (float)(Math.PI / 2);     // 90deg cw, view is ccw

					xtr.eM11 = (float)Math.Cos(rot);
					xtr.eM12 = -(float)Math.Sin(rot);
					xtr.eM21 = -(float)Math.Sin(rot);
					xtr.eM22 = (float)Math.Cos(rot);

					xtr.eDx = x;
					// Rotating about the origin moves the text off its start point, so the
					// translation adds the measured width w.
					xtr.eDy = (y + w);
				}
				else
				{
					float rot = (float)(-Math.PI / 2);        // 90deg ccw, view is cw

					xtr.eM11 = (float)Math.Cos(rot);
					xtr.eM12 = -(float)Math.Sin(rot);
					xtr.eM21 = -(float)Math.Sin(rot);
					xtr.eM22 = (float)Math.Cos(rot);

					xtr.eDx = x;
					xtr.eDy = (y - w);
				}
			}
			else
			{
				// horizontal mirroring
				xtr.eM11 = -1;
				xtr.eM12 = 0;
				xtr.eM21 = 0;
				xtr.eM22 = +1;
				xtr.eDx = tab.Width;
				xtr.eDy = 0;
			}

			Gdi32.SetWorldTransform(hdc, ref xtr);

			if (IsVerticalAlignment(tab))
			{
				Gdi32.TextOut(hdc, 0, 0, text, text.Length);
			} // horizontal alignment
			else
			{
				Gdi32.TextOut(hdc, tab.Width - x - w, y, text, text.Length);
			}

			Gdi32.SetWorldTransform(hdc, ref savedTransform);
			Gdi32.SetGraphicsMode(hdc, Gdi32.GM_COMPATIBLE);
		}
		else
		{
			// draw text normally, as specified by the current font escapement
			Gdi32.TextOut(hdc, x, y, text, text.Length);
		}
	}

	private static int GetHotTabIndex(TabControl tabControl, Rectangle[] buttons)
	{
		Point p = tabControl.PointToClient(Control.MousePosition);

		for (int i = 0; i < buttons.Length; i++)
		{
			Rectangle r = buttons[i];

			// Right and bottom tabs have their hit area shifted by one pixel before testing.
			if (tabControl.Alignment == TabAlignment.Right) r.X += 1;
			else if (tabControl.Alignment == TabAlignment.Bottom) r.Y += 1;

			if (r.Contains(p))
			{
				POINTAPI pt = new POINTAPI(p.X, p.Y);
				// The tab only counts as hot when the point is not over a child window of the
				// control, such as the scroll arrows.
				IntPtr h = User32.ChildWindowFromPoint(tabControl.Handle, pt);

				if (h == tabControl.Handle)
				{
					return i;
				}
			}
		}

		return -1;
	}

	#endregion
}
