/*
 * Paints a themed track bar: the channel, then the thumb, then tick marks, then the focus
 * rectangle. The channel and thumb rectangles and the tick positions come from the native control
 * through track bar messages, in client coordinates, and are shifted by the origin of the bounds
 * before drawing. Tick placement works in a horizontal frame: Orientate swaps a vertical bar's
 * rectangles into that frame, the tick is placed above or below the thumb, and Orientate swaps it
 * back.
 */
namespace Skybound.VisualStyles.Rendering
{
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using Skybound.Windows.Graphics;
    using Skybound.Windows.InteropServices;

	internal sealed class TrackBarRenderer
	{
		#region Constructors

		private TrackBarRenderer()
		{
		}

		#endregion

		public static Rectangle GetThumbRectangle(TrackBar control)
		{
			RECT rect;
			User32.SendMessage(new HandleRef(control, control.Handle), Winapi.TBM_GETTHUMBRECT, 0, out rect);
			return rect.ToRectangle();
		}

		private static void FlipRectangleXY(ref Rectangle rect)
		{
			// Swaps the axes and widens the new right edge by one. Example: left 2, top 10, right
			// 20, bottom 100 becomes left 10, top 2, right 101, bottom 20.
			rect = Rectangle.FromLTRB(rect.Top, rect.Left, rect.Bottom + 1, rect.Right);
		}

		private static Rectangle GetTrackRectangle(TrackBar control)
		{
			RECT rect;
			User32.SendMessage(new HandleRef(control, control.Handle), Winapi.TBM_GETCHANNELRECT, 0, out rect);
			Rectangle r = rect.ToRectangle();

			if (control.Orientation == Orientation.Vertical)
				FlipRectangleXY(ref r);

			return r;
		}

		private static int[] GetTicks(TrackBar control)
		{
			Rectangle r = GetTrackRectangle(control);
			Rectangle t = GetThumbRectangle(control);

			// For vertical bars the thumb is flipped so that its Width runs along the track.
			if (control.Orientation == Orientation.Vertical)
			{
				FlipRectangleXY(ref t);
				FlipRectangleXY(ref r);
			}

			// The native tick count already follows TickFrequency and counts both end ticks.
			int tickCount = User32.SendMessage(new HandleRef(control, control.Handle), Winapi.TBM_GETNUMTICS, 0, 0);

			int[] ticks = new int[tickCount];

			// The end ticks sit half a thumb inside the track ends. Example: a track from 8 to 108
			// with an 11-wide thumb gives 13 and 102. Native positions fill only the entries
			// between them, so tickCount - 2 positions are requested; with a count of two, only
			// the ends are set.
			ticks[0] = r.X + t.Width / 2;
			ticks[ticks.Length - 1] = r.Right - t.Width / 2 - 1;

			for (int i = 0; i < tickCount - 2; i++)
				ticks[i + 1] = User32.SendMessage(new HandleRef(control, control.Handle), Winapi.TBM_GETTICPOS, i, 0);

			return ticks;
		}

		public static void DrawTrackBar(DeviceContext dc, TrackBar trackBar, ThemeButtonState state, Rectangle bounds, Rectangle clipBounds)
		{
			// Empty bounds draw nothing, not even the focus rectangle.
			if (bounds.Width < 1 || bounds.Height < 1)
				return;

			bool horizontal = trackBar.Orientation == Orientation.Horizontal;

			Rectangle rect = GetTrackRectangle(trackBar);
			Rectangle r = new Rectangle(bounds.X + rect.X, bounds.Y + rect.Y, rect.Width, rect.Height);

			ThemePaint.Draw(dc.Handle, trackBar.Handle, ThemeClasses.Trackbar, horizontal ? Winapi.TKP_TRACK : Winapi.TKP_TRACKVERT, 0, r, clipBounds);

			Rectangle thumb = GetThumbRectangle(trackBar);
			Rectangle t = new Rectangle(bounds.X + thumb.X, bounds.Y + thumb.Y, thumb.Width, thumb.Height);

			ThemePaint.Draw(dc.Handle, trackBar.Handle, ThemeClasses.Trackbar, GetThumbPart(trackBar), GetThumbState(trackBar, state), t, clipBounds);

			if (trackBar.TickStyle != TickStyle.None)
			{
				bool topLeft = trackBar.TickStyle == TickStyle.Both || trackBar.TickStyle == TickStyle.TopLeft;
				bool bottomRight = trackBar.TickStyle == TickStyle.Both || trackBar.TickStyle == TickStyle.BottomRight;

				Rectangle orientedThumb = Orientate(horizontal, thumb);
				Rectangle tickRect = Rectangle.Empty;

				int[] ticks = GetTicks(trackBar);

				for (int i = 0; i < ticks.Length; i++)
				{
					// End ticks are 4 pixels long and inner ticks are 3.
					int height = (i == 0 || i == ticks.Length - 1) ? 4 : 3;

					tickRect = new Rectangle(ticks[i], 0, 1, height);

					if (topLeft)
					{
						// Example: a thumb top of 10 and an end tick give Y = 5, so the tick
						// covers 5 to 8 and leaves one free pixel above the thumb. Below the
						// thumb, a bottom of 30 starts the tick at 31.
						tickRect.Y = orientedThumb.Top - tickRect.Height - 1;
						r = Orientate(horizontal, tickRect);
						r.Offset(bounds.X, bounds.Y);
						dc.FillRectangle(SystemColors.ControlDark, r);
					}

					if (bottomRight)
					{
						tickRect.Y = orientedThumb.Bottom + 1;
						r = Orientate(horizontal, tickRect);
						r.Offset(bounds.X, bounds.Y);
						dc.FillRectangle(SystemColors.ControlDark, r);
					}
				}
			}

			if (trackBar.Focused && ControlRenderer.ShouldShowFocusCues(trackBar))
			{
				RECT rc = new RECT(bounds);
				User32.DrawFocusRect(dc.Handle, ref rc);
			}
		}

		/// <summary>
		/// For vertical bars, swaps X with Y and Width with Height. Applying it twice returns the
		/// input, so the same call converts rectangles both into and out of the horizontal frame.
		/// </summary>
		private static Rectangle Orientate(bool horiz, Rectangle rect)
		{
			if (horiz)
				return rect;
			else
				return new Rectangle(rect.Top, rect.Left, rect.Height, rect.Width);
		}

		/// <summary>
		/// Picks the thumb shape from where the ticks are. Ticks on both sides give the plain
		/// thumb, top or left ticks point the thumb that way, and no ticks or bottom/right ticks
		/// point it bottom or right.
		/// </summary>
		private static int GetThumbPart(TrackBar trackBar)
		{
			if (trackBar.Orientation == Orientation.Vertical)
			{
				switch (trackBar.TickStyle)
				{
					case TickStyle.Both: return Winapi.TKP_THUMBVERT;
					case TickStyle.TopLeft: return Winapi.TKP_THUMBLEFT;
					default: return Winapi.TKP_THUMBRIGHT;
				}
			}
			else
			{
				switch (trackBar.TickStyle)
				{
					case TickStyle.Both: return Winapi.TKP_THUMB;
					case TickStyle.TopLeft: return Winapi.TKP_THUMBTOP;
					default: return Winapi.TKP_THUMBBOTTOM;
				}
			}
		}

		/// <summary>
		/// Maps the button state onto a thumb state, treating Defaulted as focused; any other value
		/// gives state 0.
		/// </summary>
		private static int GetThumbState(TrackBar trackBar, ThemeButtonState state)
		{
			switch (state)
			{
				case ThemeButtonState.Normal: return Winapi.TUS_NORMAL;
				case ThemeButtonState.Hot: return Winapi.TUS_HOT;
				case ThemeButtonState.Pressed: return Winapi.TUS_PRESSED;
				case ThemeButtonState.Defaulted: return Winapi.TUS_FOCUSED;
				case ThemeButtonState.Disabled: return Winapi.TUS_DISABLED;
				default: return 0;
			}
		}
	}
}
