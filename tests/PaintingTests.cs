/*
 * Checks the pixels that subclassed controls produce when printed into bitmaps, and the ThemePaint
 * helpers when called directly. Each test builds its controls on a form and shows it, prints a
 * control with Painter.Print, then samples chosen points with AssertPixel. The points are worked
 * out from each control's own geometry (DisplayRectangle, GetTabRect, GetThumbRectangle, the tick
 * messages), so the checks follow wherever the layout puts things rather than fixed coordinates.
 * The last two tests draw straight into a Bitmap through ThemePaint and also check the theme
 * values it reads back.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Skybound.VisualStyles.Rendering;
using Skybound.VisualStyles.Subclasses;
using Skybound.Windows.InteropServices;
using Xunit;
using TrackBarRenderer = Skybound.VisualStyles.Rendering.TrackBarRenderer;

namespace Skybound.VisualStyles.Tests
{
	/// <summary>
	/// Subclassed controls painted through their subclass; the colours are those of the
	/// stand-in's plain theme (pane and selected tab white, other tabs grey, frames grey-blue).
	/// </summary>
	public class PaintingTests
	{
		/// <summary>
		/// AssertPixel and FrameTop mask off alpha, so only the RGB parts of these colours take
		/// part in comparisons.
		/// </summary>
		static readonly Color White = Color.White, Tab = Color.FromArgb(0xDC, 0xDA, 0xD0), Frame = Color.FromArgb(0x91, 0x9B, 0x9C);

		/// <summary>
		/// Compares RGB only because both sides are masked with 0xFFFFFF, so White (0xFFFFFFFF)
		/// matches a sampled 0x00FFFFFF; on failure the message gives the coordinates and the
		/// colour actually found.
		/// </summary>
		static void AssertPixel(Color expected, Bitmap image, int x, int y)
		{
			Assert.True((expected.ToArgb() & 0xFFFFFF) == (image.GetPixel(x, y).ToArgb() & 0xFFFFFF), x + "," + y + " " + image.GetPixel(x, y));
		}

		/// <summary>A point inside a tab clear of its text and of the selected tab, which overlaps its neighbours.</summary>
		static Point Inside(Rectangle r, bool selected) { return new Point(selected ? r.X + 3 : r.Right - 4, r.Y + r.Height / 2); }

		[Fact]
		public void TabControlPaintsPaneAndTabsWhereTheTabsAre()
		{
			Ui.Run(delegate
			{
				using (Form form = new Form())
				{
					// Both tab controls are the same size; the second sits at y = 130 with its
					// tabs along the bottom edge, so the two layouts can be checked the same way.
					TabControl top = new TabControl { Size = new Size(200, 120) };
					TabControl bottom = new TabControl { Location = new Point(0, 130), Size = new Size(200, 120), Alignment = TabAlignment.Bottom };
					// Each gets two pages and page 0 is selected, so GetTabRect(0) is the selected
					// tab and GetTabRect(1) the unselected one.
					foreach (TabControl tabs in new[] { top, bottom })
					{
						tabs.TabPages.Add("One");
						tabs.TabPages.Add("Two");
					}
					form.ClientSize = new Size(220, 260);
					form.Controls.AddRange(new Control[] { top, bottom });
					Ui.Show(form);

					using (Bitmap image = Painter.Print(top))
					{
						Rectangle display = top.DisplayRectangle;
						// The centre of DisplayRectangle lies in the page area, which must be
						// white.
						AssertPixel(White, image, display.X + display.Width / 2, display.Y + display.Height / 2);
						// For a tab rectangle at (2, 2, 40, 18), Inside gives (5, 11) for the
						// selected tab and (38, 11) for the other, which keeps each sample clear
						// of the caption and of the selected tab's overlap.
						Point selected = Inside(top.GetTabRect(0), true), other = Inside(top.GetTabRect(1), false);
						AssertPixel(White, image, selected.X, selected.Y);
						AssertPixel(Tab, image, other.X, other.Y);
					}

					// the strip is drawn upright, then turned over onto the bottom edge; so is the theme's body
					// image, white with the face colour along its foot, which now runs along the top of the page
					using (Bitmap image = Painter.Print(bottom))
					{
						Rectangle display = bottom.DisplayRectangle;
						// The page's top row must carry the colour that the turned-over body image
						// has along its foot, and two rows above the page's bottom it is white
						// again.
						AssertPixel(Color.FromArgb(0xEC, 0xE9, 0xD8), image, display.X + display.Width / 2, display.Y);
						AssertPixel(White, image, display.X + display.Width / 2, display.Bottom - 2);
						Point selected = Inside(bottom.GetTabRect(0), true), other = Inside(bottom.GetTabRect(1), false);
						AssertPixel(White, image, selected.X, selected.Y);
						AssertPixel(Tab, image, other.X, other.Y);
					}
				}
			});
		}

		[Fact]
		public void GroupBoxFrameLeavesAGapForItsCaption()
		{
			Ui.Run(delegate
			{
				using (Form form = new Form())
				{
					GroupBox captioned = new GroupBox { Text = "Caption", Size = new Size(150, 80) };
					GroupBox plain = new GroupBox { Text = "", Location = new Point(0, 90), Size = new Size(150, 80) };
					form.Controls.AddRange(new Control[] { captioned, plain });
					Ui.Show(form);

					// Captured before printing because the expected frame height, the caption row
					// and the clip rectangle below are all derived from it.
					int fontHeight = captioned.Font.Height;
					using (Bitmap image = Painter.Print(captioned))
					{
						// Column 140 is assumed to lie right of the caption text, so the first
						// frame-coloured row there is the top line, which must fall within the
						// caption's height.
						int y = FrameTop(image, 140);
						Assert.InRange(y, 1, fontHeight);
						// On that same row, x = 6 must not be frame-coloured because the caption
						// gap interrupts the line there; ten rows lower, the left edge at x = 0 is
						// frame-coloured.
						Assert.NotEqual(Frame.ToArgb() & 0xFFFFFF, image.GetPixel(6, y).ToArgb() & 0xFFFFFF);
						AssertPixel(Frame, image, 0, y + 10);
					}

					using (Bitmap image = Painter.Print(plain))
					{
						// With no caption the top line is unbroken at fontHeight / 2, at both x =
						// 75 and x = 6, and two rows above it there is no line.
						AssertPixel(Frame, image, 75, fontHeight / 2);
						AssertPixel(Frame, image, 6, fontHeight / 2);
						Assert.NotEqual(Frame.ToArgb() & 0xFFFFFF, image.GetPixel(75, fontHeight / 2 - 2).ToArgb() & 0xFFFFFF);
					}

					// the clip of the caller's DC still holds for the caption drawn after the frame
					using (Bitmap image = Painter.Print(captioned, Rectangle.FromLTRB(0, fontHeight + 2, 150, 80)))
						for (int x = 0; x < 150; x++)
							AssertPixel(Color.Magenta, image, x, fontHeight / 2);
				}
			});
		}

		/// <summary>The row of the frame's top line, found in column x.</summary>
		static int FrameTop(Bitmap image, int x)
		{
			// Scans column x from the top and returns the first row whose RGB equals Frame, or -1
			// when the column has none.
			for (int y = 0; y < image.Height; y++)
				if ((image.GetPixel(x, y).ToArgb() & 0xFFFFFF) == (Frame.ToArgb() & 0xFFFFFF)) return y;
			return -1;
		}

		[Fact]
		public void PanelShowsItsParentBehindIt()
		{
			Ui.Run(delegate
			{
				// Declared outside the using so that the form can still be looked up in the buffer
				// table after it has been disposed.
				Form form = new Form { BackColor = Color.Navy };
				using (form)
				{
					Panel panel = new Panel { Size = new Size(100, 50) };
					form.Controls.Add(panel);
					Ui.Show(form);
					// The panel has no colour of its own, so its centre at (50, 25) must show the
					// form's navy.
					using (Bitmap image = Painter.Print(panel))
						AssertPixel(Color.Navy, image, 50, 25);
				}

				// the form's paint buffer is let go with the form
				Hashtable buffers = (Hashtable)typeof(ControlSubclass).GetNestedType("WindowBuffer", BindingFlags.NonPublic)
					.GetField("Buffers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				// Buffers is the private static Hashtable of WindowBuffer, read by reflection;
				// once the using has disposed the form, the table must no longer hold an entry
				// keyed by it.
				Assert.False(buffers.Contains(form));
			});
		}

		[Fact]
		public void TrackBarDrawsThumbAtItsValueWithTicksBesideIt()
		{
			Ui.Run(delegate
			{
				using (Form form = new Form())
				{
					// TickStyle.Both puts tick rows both above and below the thumb, and Value 4
					// moves the thumb away from the start of the track.
					TrackBar bar = new TrackBar { Size = new Size(200, 45), TickStyle = TickStyle.Both, Value = 4 };
					TrackBar vertical = new TrackBar { Location = new Point(0, 50), Size = new Size(45, 200), Orientation = Orientation.Vertical, Value = 4 };
					TrackBar stepped = new TrackBar { Location = new Point(50, 50), Size = new Size(200, 45), TickStyle = TickStyle.Both, TickFrequency = 3 };
					form.Controls.AddRange(new Control[] { bar, vertical, stepped });
					Ui.Show(form);
					// The thumb rectangle comes from the renderer, so the samples follow wherever
					// it places the thumb for the current value.
					Rectangle thumb = TrackBarRenderer.GetThumbRectangle(bar);
					using (Bitmap image = Painter.Print(bar))
					{
						// The thumb's left edge at mid-height must carry a fixed thumb colour,
						// while three rows above its top and two rows below its bottom lie on the
						// tick rows in ControlDark.
						AssertPixel(Color.FromArgb(0x1C, 0x51, 0x80), image, thumb.X, thumb.Y + thumb.Height / 2);
						AssertPixel(SystemColors.ControlDark, image, thumb.X + thumb.Width / 2, thumb.Top - 3);
						AssertPixel(SystemColors.ControlDark, image, thumb.X + thumb.Width / 2, thumb.Bottom + 2);
					}

					// a vertical bar's track runs down the bar under the thumb, to near its foot
					thumb = TrackBarRenderer.GetThumbRectangle(vertical);
					// Samples the thumb's centre column twelve pixels above the bottom of the
					// client area, where the track must still be drawn.
					using (Bitmap image = Painter.Print(vertical))
						AssertPixel(Color.FromArgb(0xF0, 0xF0, 0xEA), image, thumb.X + thumb.Width / 2, vertical.ClientSize.Height - 12);

					// with a tick every third value, each tick that the control places between the ends is drawn
					HandleRef handle = new HandleRef(stepped, stepped.Handle);
					// TBM_GETNUMTICS also counts the first and last ticks, but TBM_GETTICPOS
					// indexes only the ticks between them, hence the bound of count - 2; with the
					// default range 0 to 10 and a frequency of 3, that means the ticks at 3, 6 and
					// 9, each sampled in the row three pixels above the thumb.
					thumb = TrackBarRenderer.GetThumbRectangle(stepped);
					using (Bitmap image = Painter.Print(stepped))
						for (int i = 0; i < User32.SendMessage(handle, Winapi.TBM_GETNUMTICS, 0, 0) - 2; i++)
							AssertPixel(SystemColors.ControlDark, image, User32.SendMessage(handle, Winapi.TBM_GETTICPOS, i, 0), thumb.Top - 3);
				}
			});
		}

		[Fact]
		public void ThemePaintDrawsPartsAndReadsTheTheme()
		{
			Ui.Run(delegate
			{
				using (Form form = new Form())
				{
					UserControl view = new UserControl();
					form.Controls.Add(view);
					Ui.Show(form);
					using (Bitmap image = new Bitmap(100, 40))
					using (Graphics g = Graphics.FromImage(image))
					{
						g.Clear(Color.Red);
						// The last rectangle clips the drawing: the pane covers the whole 100 x 40
						// area, but only the left 50 columns are painted, so (25, 20) turns white
						// and (75, 20) keeps the red clear colour.
						ThemePaint.Draw(g, view, ThemeClasses.Tab, ThemeParts.TabPane, 0, new Rectangle(0, 0, 100, 40), new Rectangle(0, 0, 50, 40));
						AssertPixel(White, image, 25, 20);
						AssertPixel(Color.Red, image, 75, 20);
					}

					// An unknown theme class gives Color.Empty instead of throwing.
					Assert.Equal(Color.Black.ToArgb(), ThemePaint.GetForeColor(view, ThemeClasses.Button, ThemeParts.ButtonPushButton, 1).ToArgb());
					Assert.Equal(Color.Empty, ThemePaint.GetColor(view, "NoSuchClass", 1, 1, ThemeColor.Text));
					// A 100 x 20 push button rectangle loses 3 pixels on every side for its
					// content, giving left 3, top 3, right 97 and bottom 17.
					Assert.Equal(Rectangle.FromLTRB(3, 3, 97, 17), ThemePaint.AdjustContentRectangle(view, ThemeClasses.Button, ThemeParts.ButtonPushButton, 1, new Rectangle(0, 0, 100, 20)));
					Assert.Equal(1, ThemePaint.GetBorderWidth(view, ThemeClasses.Edit));
					Assert.Equal(8, ThemePaint.GetProgressChunkWidth(view));
					Assert.Equal(2, ThemePaint.GetProgressChunkSpace(view));
				}
			});
		}

		[Fact]
		public void DrawBackgroundFillsOwnBackColorAndNeedsAControl()
		{
			Ui.Run(delegate
			{
				using (Form form = new Form())
				{
					UserControl view = new UserControl { BackColor = Color.Green };
					form.Controls.Add(view);
					Ui.Show(form);
					using (Bitmap image = new Bitmap(20, 20))
					using (Graphics g = Graphics.FromImage(image))
					{
						// The fill must use the control's own green BackColor.
						ThemePaint.DrawBackground(g, view, new Rectangle(0, 0, 20, 20));
						AssertPixel(Color.Green, image, 10, 10);
						// A null control is rejected with ArgumentNullException.
						Assert.Throws<ArgumentNullException>(() => ThemePaint.DrawBackground(g, null, new Rectangle(0, 0, 20, 20)));
					}
				}
			});
		}
	}
}
