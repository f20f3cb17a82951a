using System.Drawing;
using System.Windows.Forms;


namespace Skybound.VisualStyles.Rendering
{
	internal class TrackBarRenderer : VisualStyleRenderer
	{
		private Rectangle _channelBounds;
		private Rectangle _thumbBounds;
		private TickStyle _tickStyle;
		private Orientation _orientation;
		private ControlState _state;
		private int[] _ticks;
		private int _tickFrequency;
		
		
		// initialized without orientation
		public TrackBarRenderer()
		{
		}
		
		
		public TrackBarRenderer(System.Windows.Forms.TrackBar trackBar) : base(trackBar)
		{
			TickPlacement = trackBar.TickStyle;
			TrackOrientation = trackBar.Orientation;
			_channelBounds = GetChannelBounds(trackBar);
			_thumbBounds = GetThumbBounds(trackBar);
			_ticks = GetTickPositions(trackBar);
			_tickFrequency = trackBar.TickFrequency;
		}

		/// <summary>
		/// Gets the dimensions of the thumb.
		/// </summary>
		/// <param name="trackBar">The track bar to query.</param>
		/// <returns>The <see cref="Rectangle"/> that encompasses the thumb button.</returns>
		public static Rectangle GetThumbBounds(System.Windows.Forms.TrackBar trackBar)
		{
			NativeRect rect;
			// Reading trackBar.Handle creates the window if needed. The rectangle comes back in
			// the control's own coordinates.
			NativeWindowMethods.SendMessage(new System.Runtime.InteropServices.HandleRef(trackBar, trackBar.Handle), Winapi.TBM_GETTHUMBRECT, 0, out rect);
			return rect.ToRectangle();
		}
		
		private static Rectangle GetThumbRect(System.Windows.Forms.TrackBar trackBar)
		{
			NativeRect rect;
			NativeWindowMethods.SendMessage(new System.Runtime.InteropServices.HandleRef(trackBar, trackBar.Handle), Winapi.TBM_GETTHUMBRECT, 0, out rect);
			if (trackBar.Orientation == Orientation.Vertical)
			{
				Swap(ref rect);
			}

			return rect.ToRectangle();
		}
		
		// swap horizontal and vertical coordinates
		private static void Swap(ref NativeRect r)
		{
			// Transposes the rectangle for vertical bars and then moves Left in by one. For
			// example, (2, 5, 20, 30) becomes (6, 2, 30, 20).
			int temp = r.Left;
			r.Left = r.Top;
			r.Top = temp;
			temp = r.Right;
			r.Right = r.Bottom;
			r.Bottom = temp;
			r.Left = r.Left + 1;
		}
		
		private static Rectangle GetChannelBounds(System.Windows.Forms.TrackBar trackBar)
		{
			NativeRect rect;
			NativeWindowMethods.SendMessage(new System.Runtime.InteropServices.HandleRef(trackBar, trackBar.Handle), Winapi.TBM_GETCHANNELRECT, 0, out rect);
			if (trackBar.Orientation == Orientation.Vertical)
			{
				Swap(ref rect);
			}

			return rect.ToRectangle();
		}
		
		private static Rectangle GetChannelRect(System.Windows.Forms.TrackBar trackBar)
		{
			NativeRect rect;
			NativeWindowMethods.SendMessage(new System.Runtime.InteropServices.HandleRef(trackBar, trackBar.Handle), Winapi.TBM_GETCHANNELRECT, 0, out rect);
			return rect.ToRectangle();
		}

		private static int[] GetTickPositions(System.Windows.Forms.TrackBar trackBar)
		{
			Rectangle channelRect = GetChannelRect(trackBar);
			Rectangle thumbRect = GetThumbRect(trackBar);
			
			int ntics = NativeWindowMethods.SendMessage(new System.Runtime.InteropServices.HandleRef(trackBar, trackBar.Handle), Winapi.TBM_GETNUMTICS, 0, 0);
			// The control's count already follows the tick frequency and includes both ends, so
			// the array has the two ends computed here plus one per middle tick it reports.
			ntics -= 2;
			
			// allocate elements for starting/ending tics
			int[] ticks = new int[ntics + 2];
			// The end ticks sit half a thumb in from the channel ends. For example, a channel from
			// 8 to 108 with an 11 px thumb gives 13 and 102.
			ticks[0] = channelRect.X + thumbRect.Width / 2;
			ticks[ticks.Length - 1] = channelRect.Right - thumbRect.Width / 2 - 1;
			
			// allocate middle tics
			for (int i = 0; i < ntics; i++)
			{
				ticks[i + 1] = NativeWindowMethods.SendMessage(new System.Runtime.InteropServices.HandleRef(trackBar, trackBar.Handle), Winapi.TBM_GETTICPOS, i, 0);
			}
			
			return ticks;
		}

		/// <summary>
		/// Gets or sets the dimensions of the channel.
		/// </summary>
		public Rectangle ChannelBounds
		{
			get
			{
				return _channelBounds;
			}
			set
			{
				_channelBounds = value;
			}
		}

		/// <summary>
		/// Gets or sets the dimensions of the thumb.
		/// </summary>
		public Rectangle ThumbBounds
		{
			get
			{
				return _thumbBounds;
			}
			set
			{
				_thumbBounds = value;
			}
		}

		/// <summary>
		/// Gets or sets the mode in which ticks are drawn.
		/// </summary>
		public TickStyle TickPlacement
		{
			get
			{
				return _tickStyle;
			}
			set
			{
				_tickStyle = value;
			}
		}

		/// <summary>
		/// Gets or sets a new value indicating whether the trackbar is horizontally or vertically oriented.
		/// </summary>
		public Orientation TrackOrientation
		{
			get
			{
				return _orientation;
			}
			set
			{
				_orientation = value;
			}
		}

		/// <summary>
		/// Gets or sets the state of the thumb.
		/// </summary>
		public ControlState State
		{
			get
			{
				return _state;
			}
			set
			{
				_state = value;
			}
		}

		/// <summary>
		/// Gets or sets the positions of the ticks.
		/// </summary>
		public int[] TickPositions
		{
			get
			{
				return _ticks;
			}
			set
			{
				_ticks = value;
			}
		}

		/// <summary>
		/// Gets or sets a number indicating the tick frequency.
		/// </summary>
		public int TickSpacing
		{
			get
			{
				// Values below 1 are treated as 1.
				if (_tickFrequency >= 1)
				{
					return _tickFrequency;
				}
				else
				{
					return 1;
				}
			}
			set
			{
				_tickFrequency = value;
			}
		}
		
		public override void Render(System.Drawing.Graphics gr)
		{
			if (Bounds.Width < 1 || Bounds.Height < 1)
			{
				return;
			}
			
			// Drawing goes into a Bounds-sized bitmap, and only the DrawBounds portion is copied
			// to the target.
			using (Bitmap bitmap = new Bitmap(Bounds.Width, Bounds.Height))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					// draw background
					ThemePaint.DrawBackground(g, Control, DrawBounds);
					
					// draw channel
					ThemePaint.Draw(g, Control, ThemeClasses.Trackbar, (TrackOrientation != Orientation.Horizontal) ? Winapi.TKP_TRACKVERT : Winapi.TKP_TRACK, 0, _channelBounds, DrawBounds);
					
					// draw thumb
					ThemePaint.Draw(g, Control, ThemeClasses.Trackbar, GetThumbPartId(), (int)State, _thumbBounds, DrawBounds);
					
					// draw ticks
					if (TickPlacement != TickStyle.None)
					{
						// topLeft draws ticks above or left of the thumb, and bottomRight below or
						// right, depending on orientation.
						bool topLeft = TickPlacement == TickStyle.Both || TickPlacement == TickStyle.TopLeft;
						bool bottomRight = TickPlacement == TickStyle.Both || TickPlacement == TickStyle.BottomRight;
						Rectangle thumb = GetNormalizedRectangle(_thumbBounds);
						Rectangle tickRect = Rectangle.Empty;
						
						for (int i = 0; i < _ticks.Length; i++)
						{
							// the first and last ticks are longer
							int height = (i != 0 && i != _ticks.Length - 1) ? 3 : 4;
							tickRect = new Rectangle(_ticks[i], 0, 1, height);
							
							if (topLeft)
							{
								// Each tick sits 1 px outside the thumb and is transposed back for
								// vertical bars.
								tickRect.Y = thumb.Top - tickRect.Height - 1;
								g.FillRectangle(SystemBrushes.ControlDark, GetNormalizedRectangle(tickRect));
							}
							
							if (bottomRight)
							{
								tickRect.Y = thumb.Bottom + 1;
								g.FillRectangle(SystemBrushes.ControlDark, GetNormalizedRectangle(tickRect));
							}
						}
					}
					
					// draw focus rect if necessary
					if (Focused && ShowFocusCues)
					{
						ControlPaint.DrawFocusRectangle(g, Bounds);
					}
				}
				
				// draw the image to the target
				gr.DrawImage(
					bitmap,
					DrawBounds.X,
					DrawBounds.Y,
					DrawBounds,
					GraphicsUnit.Pixel);
			}
		}

		private Rectangle GetNormalizedRectangle(Rectangle c)
		{
			if (_orientation == Orientation.Horizontal)
			{
				return c;
			}

			// Swaps the axes so that horizontal layout math also serves vertical bars.
			return new Rectangle(c.Top, c.Left, c.Height, c.Width);
		}

		private int GetThumbPartId()
		{
			// The thumb part depends on both the orientation and the side the ticks are on.
			if (TrackOrientation == Orientation.Vertical)
			{
				switch (TickPlacement)
				{
					case TickStyle.Both:
						return Winapi.TKP_THUMBVERT;
					case TickStyle.TopLeft:
						return Winapi.TKP_THUMBLEFT;
					default:
						return Winapi.TKP_THUMBRIGHT;
				}
			}
			
			switch (TickPlacement)
			{
				case TickStyle.Both:
					return Winapi.TKP_THUMB;
				case TickStyle.TopLeft:
					return Winapi.TKP_THUMBTOP;
				default:
					return Winapi.TKP_THUMBBOTTOM;
			}
		}
	}
}
