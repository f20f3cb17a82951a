using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Skybound.VisualStyles;
using Win32Interop;

namespace VisualStyleControls {
	/// <summary>Trackbar rendering class.</summary>
	internal class TrackBarRenderer : RendererBase {
		private const int TBM_GETTICPOS = 1039;
		private const int TBM_GETNUMTICS = 1040;
		private const int TBM_GETTHUMBRECT = 1049;
		private const int TBM_GETCHANNELRECT = 1050;

		// thumb/track/tick rectangles
		private Rectangle _trackRect;
		private Rectangle _thumbRect;

		// visual properties
		private System.Windows.Forms.TickStyle _tickStyle;
		private Orientation _orientation;
		private PressState _thumbState;
		private int[] _ticks;
		private int _frequency;

		/// <summary>Creates a new instance of the <see cref="TrackBarRenderer"/> class.</summary>
		public TrackBarRenderer() : base() {}

		/// <summary>Creates a new instance of the <see cref="TrackBarRenderer"/> class.</summary>
		/// <param name="trackBar">The <see cref="System.Windows.Forms.TrackBar"/> to render.</param>
		public TrackBarRenderer(System.Windows.Forms.TrackBar trackBar) : base(trackBar) {
			TickPlacement = trackBar.TickStyle;
			BarOrientation = trackBar.Orientation;
			// The channel is stored already swapped for vertical bars, while CalculateTicks reads
			// it unswapped, so the two must not be mixed.
			ChannelRect = GetChannelRectForPainting(trackBar);
			ThumbRect = GetThumbRect(trackBar);
			TickPositions = CalculateTicks(trackBar);
			TickFrequency = trackBar.TickFrequency;
		}

		/// <summary>Gets the rectangle of the thumb for a given <see cref="System.Windows.Forms.TrackBar"/>.</summary>
		/// <param name="trackBar">The <see cref="System.Windows.Forms.TrackBar"/> to retrieve the rectangle from.</param>
		public static Rectangle GetThumbRect(System.Windows.Forms.TrackBar trackBar) {
			NativeMethods.NativeRect rect;
			NativeMethods.SendMessage(new HandleRef(trackBar, trackBar.Handle), TBM_GETTHUMBRECT, 0, out rect);
			return rect.ToRectangle();
		}

		private static Rectangle GetThumbRectForPainting(System.Windows.Forms.TrackBar trackBar) {
			NativeMethods.NativeRect rect;
			NativeMethods.SendMessage(new HandleRef(trackBar, trackBar.Handle), TBM_GETTHUMBRECT, 0, out rect);
			if (trackBar.Orientation == Orientation.Vertical)
				SwapXY(ref rect);
			return rect.ToRectangle();
		}

		private static void SwapXY(ref NativeMethods.NativeRect rect) {
			// switch x and y in the RECT structure to render it correctly horizontally
			rect.Top ^= rect.Left;
			rect.Left ^= rect.Top;
			rect.Top ^= rect.Left;

			rect.Bottom ^= rect.Right;
			rect.Right ^= rect.Bottom;
			rect.Bottom ^= rect.Right;

			// widen by one pixel on the right
			rect.Right++;
		}

		private static Rectangle GetChannelRectForPainting(System.Windows.Forms.TrackBar trackBar) {
			NativeMethods.NativeRect rect;
			NativeMethods.SendMessage(new HandleRef(trackBar, trackBar.Handle), TBM_GETCHANNELRECT, 0, out rect);
			if (trackBar.Orientation == Orientation.Vertical)
				SwapXY(ref rect);
			return rect.ToRectangle();
		}

		private static Rectangle GetTrackRectInternal(System.Windows.Forms.TrackBar trackBar) {
			NativeMethods.NativeRect rect;
			NativeMethods.SendMessage(new HandleRef(trackBar, trackBar.Handle), TBM_GETCHANNELRECT, 0, out rect);

			return rect.ToRectangle();
		}

		private static int[] CalculateTicks(System.Windows.Forms.TrackBar trackBar) {
			Rectangle channelRect = GetTrackRectInternal(trackBar);
			Rectangle thumbRect = GetThumbRectForPainting(trackBar);

			int count = NativeMethods.SendMessage(new HandleRef(trackBar, trackBar.Handle), TBM_GETNUMTICS, 0, 0);
			// The native tick count already follows TickFrequency and includes both ends, which
			// are computed here; count is left with the middle ticks.
			count -= 2;

			// the first and last ticks sit at the ends of the channel
			int[] ticks = new int[count + 2];
			// The channel is read unswapped but the thumb swapped, so for a vertical bar the thumb
			// width here is its extent along the channel.
			ticks[0] = channelRect.X + thumbRect.Width/2;

			for (int i = 0; i < count; i++)
				ticks[i+1] = NativeMethods.SendMessage(new HandleRef(trackBar, trackBar.Handle), TBM_GETTICPOS, i, 0);
			
			// to properly draw the last tick,
			// we need to adjust it by the width of the channel and
			// half the width of the slider
			ticks[ticks.Length-1] = channelRect.Right - thumbRect.Width/2 - 1;

			return ticks;
		}

		/// <summary>The rectangle of the channel.</summary>
		public Rectangle ChannelRect {
			get { return _trackRect; }
			set { _trackRect = value; }
		}

		/// <summary>The rectangle of the thumb.</summary>
		public Rectangle ThumbRect {
			get { return _thumbRect; }
			set { _thumbRect = value; }
		}

		/// <summary>The ticks to draw.</summary>
		public TickStyle TickPlacement {
			get { return _tickStyle; }
			set { _tickStyle = value; }
		}

		/// <summary>The orientation of the trackbar.</summary>
		public Orientation BarOrientation {
			get { return _orientation; }
			set { _orientation = value; }
		}

		/// <summary>The thumb state.</summary>
		public PressState ThumbState {
			get { return _thumbState; }
			set { _thumbState = value; }
		}

		/// <summary>The positions of the ticks to draw.</summary>
		public int[] TickPositions {
			get { return _ticks; }
			set { _ticks = value; }
		}

		/// <summary>The frequency of ticks.</summary>
		public int TickFrequency {
			// Values below 1 read as 1.
			get { return _frequency < 1 ? 1 : _frequency; }
			set { _frequency = value; }
		}

		/// <summary>Renders the control.</summary>
		public override void Paint(Graphics g) {
			Rectangle rect = Bounds;

			// we do this to prevent exceptions
			// from being thrown by GDI+
			if (rect.Width < 1 || rect.Height < 1)
				return;

			// Painting goes to an off-screen bitmap first and is copied to g at the end; the
			// bitmap is disposed when Paint returns.
			using Bitmap baseImage = new Bitmap(rect.Width, rect.Height);
			Graphics baseGraphics = Graphics.FromImage(baseImage);

			try {
				ThemePaint.DrawBackground(baseGraphics, OwnerControl, ContentBounds);

				bool isUpper = TickPlacement == TickStyle.Both || TickPlacement == TickStyle.TopLeft;
				bool isLower = TickPlacement == TickStyle.Both || TickPlacement == TickStyle.BottomRight;

				// Tick rows are placed relative to the thumb in unrotated space, then rotated back
				// for vertical bars.
				Rectangle tickRect = RotateRect(ThumbRect);

				// draw tracker
				ThemePaint.Draw(baseGraphics, OwnerControl, ThemeClasses.Trackbar, BarOrientation == Orientation.Horizontal ? ThemeParts.TrackBarTrack : ThemeParts.TrackBarTrackVert, 0, ChannelRect, ContentBounds);

				// draw slider
				ThemePaint.Draw(baseGraphics, OwnerControl, ThemeClasses.Trackbar, GetThumbPartNumber(), (int)ThumbState, ThumbRect, ContentBounds);

				if (TickPlacement != TickStyle.None) {
					// draw ticks
					Rectangle rcTick;

					for (int i = 0; i < TickPositions.Length; i++) {
						// the first and last pip are longer
						int pipHeight = (i == 0 || i == TickPositions.Length - 1) ? 4 : 3;

						rcTick = new Rectangle(TickPositions[i], 0, 1, pipHeight);

						if (isUpper) {
							// Ticks sit one pixel clear of the thumb: above its top edge, or below
							// its bottom edge in the lower branch.
							rcTick.Y = tickRect.Top - rcTick.Height - 1;
							baseGraphics.FillRectangle(SystemBrushes.ControlDark, RotateRect(rcTick));
						}
					
						if (isLower) {
							rcTick.Y = tickRect.Bottom + 1;
							baseGraphics.FillRectangle(SystemBrushes.ControlDark, RotateRect(rcTick));
						}
					}
				}

				if (IsFocused && FocusCuesShown)
					ControlPaint.DrawFocusRectangle(baseGraphics, Bounds);
			}
			finally {
				if (baseGraphics != null)
					baseGraphics.Dispose();
			}

			g.DrawImage(baseImage, ContentBounds.X, ContentBounds.Y, ContentBounds, GraphicsUnit.Pixel);
		}

		private Rectangle RotateRect(Rectangle rect) {
			if (BarOrientation == Orientation.Horizontal)
				return rect;

			// Swaps X with Y and width with height, turning a horizontal layout into a vertical
			// one; applying it twice returns the input.
			return new Rectangle(rect.Top, rect.Left, rect.Height, rect.Width);
		}

		private int GetThumbPartNumber() {
			// Theme part numbers depend on which side the ticks are on; None and BottomRight share
			// the default case.
			if (BarOrientation == Orientation.Vertical) {
				switch (TickPlacement) {
					case TickStyle.Both:
						return ThemeParts.TrackBarThumbVert;
					case TickStyle.TopLeft:
						return ThemeParts.TrackBarThumbLeft;
					default:
						return ThemeParts.TrackBarThumbRight;
				}
			}
			else {
				switch (TickPlacement) {
					case TickStyle.Both:
						return ThemeParts.TrackBarThumb;
					case TickStyle.TopLeft:
						return ThemeParts.TrackBarThumbTop;
					default:
						return ThemeParts.TrackBarThumbBottom;
				}
			}
		}
	}
}
