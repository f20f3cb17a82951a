using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;


namespace Skybound.VisualStyles.Rendering
{
	/// <summary>
	/// Subclasses supply the theme part ids, the state id and the glyph size. The base lays out the
	/// image, text and glyph and paints through an off-screen buffer.
	/// </summary>
	internal abstract class ButtonRendererBase : VisualStyleRenderer
	{
		/// <summary>
		/// Raster operation for BitBlt that copies the source pixels straight over the destination.
		/// </summary>
		private const int SRCCOPY = 0x00CC0020;
		
		private ContentAlignment _textAlign;
		private ContentAlignment _imageAlign;
		private ContentAlignment _glyphAlign;
		private ControlState _buttonState;
		
		public ButtonRendererBase(System.Windows.Forms.Control button) : base(button)
		{
		}
		
		public ButtonRendererBase()
		{
		}
		
		#region Public Properties
		
		/// <summary>
		/// Gets or sets the alignment of the text on the button.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Drawing.ContentAlignment"/> that represents the alignment
		/// of the text on the button.
		/// </returns>
		public ContentAlignment TextAlign
		{
			get
			{
				return _textAlign;
			}
			set
			{
				_textAlign = value;
			}
		}
		
		
		/// <summary>
		/// Gets or sets the alignment of the image that is displayed on the button.
		/// </summary>
		/// <returns>
		/// One of the <see cref="T:System.Drawing.ContentAlignment"/> values.
		/// </returns>
		public ContentAlignment ImageAlign
		{
			get
			{
				return _imageAlign;
			}
			set
			{
				_imageAlign = value;
			}
		}


		/// <summary>
		/// Gets or sets the alignment of the glyph within the button bounds.
		/// </summary>
		public ContentAlignment GlyphAlign
		{
			get
			{
				return _glyphAlign;
			}
			set
			{
				_glyphAlign = value;
			}
		}


		/// <summary>
		/// Gets or sets a value specifying the visual state of the button.
		/// </summary>
		public ControlState State
		{
			get
			{
				return _buttonState;
			}
			set
			{
				_buttonState = value;
			}
		}
		
		#endregion
		
		
		#region Public Methods
		
		/// <summary>
		/// Gets a rectangle for the image on a button control.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Drawing.Rectangle"/> that represents the bounds of the button image.
		/// </returns>
		public Rectangle GetImageBounds()
		{
			if (Image == null)
			{
				return Rectangle.Empty;
			}
			
			// Layout uses integer division. For example, content at X 5 and width 90 with a 16 px
			// centered image gives X = 5 + (90 - 16) / 2 = 42.
			Rectangle imageBounds = Rectangle.Round(GetContentBounds());
			// For right-to-left the alignment is mirrored, so a left-aligned image is placed on
			// the right.
			ContentAlignment _imageAlign = AlignmentHelper.MirrorAlignment(ImageAlign, RightToLeft);
			
			if (AlignmentHelper.IsCenterAligned(_imageAlign))
			{
				imageBounds.X += (imageBounds.Width - Image.Width) / 2;
			}
			else if (AlignmentHelper.IsRightAligned(_imageAlign))
			{
				imageBounds.X = imageBounds.Right - Image.Width;
			}
			
			if (AlignmentHelper.IsMiddleAligned(_imageAlign))
			{
				imageBounds.Y += (imageBounds.Height - Image.Height) / 2;
			}
			else if (AlignmentHelper.IsBottomAligned(_imageAlign))
			{
				imageBounds.Y = imageBounds.Bottom - Image.Height;
			}
			
			// The size is set last because the offsets above still need the content rectangle's
			// width and height.
			imageBounds.Size = Image.Size;
			
			return imageBounds;
		}
		
		/// <summary>
		/// Gets a rectangle for the glyph on a button control.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Drawing.Rectangle"/> that represents the bounds of the button glyph.
		/// </returns>
		public Rectangle GetGlyphBounds()
		{
			int x = Bounds.X;
			int y = Bounds.Y;
			
			// The glyph is placed against Bounds, not the content bounds, so it ignores the margin
			// a subclass adds there.
			ContentAlignment glyphAlign = AlignmentHelper.MirrorAlignment(GlyphAlign, RightToLeft);
			
			if (AlignmentHelper.IsBottomAligned(glyphAlign))
			{
				y = Bounds.Bottom - GlyphSize.Height;
			}
			else if (AlignmentHelper.IsMiddleAligned(glyphAlign))
			{
				y = Bounds.Y + (Bounds.Height - GlyphSize.Height) / 2;
			}
			
			if (AlignmentHelper.IsRightAligned(glyphAlign))
			{
				x = Bounds.Right - GlyphSize.Width;
			}
			else if (AlignmentHelper.IsCenterAligned(glyphAlign))
			{
				x = Bounds.X + (Bounds.Width - GlyphSize.Width) / 2;
			}
			
			Point result = new Point(x, y);
			
			return new Rectangle(result, GlyphSize);
		}
		
		/// <summary>
		/// Gets the rectangle to use for text and image layout.
		/// </summary>
		/// <returns>The <see cref="Rectangle"/> that describes the bounds of the control based on layout bounds.</returns>
		protected virtual Rectangle GetContentBounds()
		{
			return Bounds;
		}
		
		/// <summary>
		/// Gets a value indicating if the inheritting control draws its focus rectangle around the text.
		/// </summary>
		protected virtual bool TextFocusRectangle
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// Gets a <see cref="StringFormat" /> that supports <see cref="VisualStyleRenderer.ShowKeyboardCues" />
		/// based on <see cref="ButtonRendererBase.TextAlign" />.
		/// </summary>
		/// <returns>A <see cref="StringFormat"/> based on <see cref="ButtonRendererBase.TextAlign"/>.</returns>
		/// <seealso cref="VisualStyleRenderer.ShowKeyboardCues"/>
		public override StringFormat CreateStringFormat()
		{
			StringFormat fmt = base.CreateStringFormat();
			
			fmt.LineAlignment = AlignmentHelper.GetLineAlignment(TextAlign);
			fmt.Alignment = AlignmentHelper.GetAlignment(TextAlign, false);
			fmt.Trimming = StringTrimming.Character;
			fmt.FormatFlags &= ~StringFormatFlags.LineLimit;
			
			return fmt;
		}
		
		#endregion
		
		#region Drawing
		
		public override void PaintToHdc(nint hdc)
		{
			Rectangle oldBounds = Bounds;
			
			// A zero or negative size would produce nothing to copy, so painting stops here.
			if (oldBounds.Width < 1 || Bounds.Height < 1)
			{
				return;
			}
			
			nint bufferHdc = ThemeHandleProvider.FromControl(Control).Buffer.Hdc;
			// Order matters: the parent background first, so transparent parts of the theme part
			// show through, then the background part, then the glyph, then image and text on top.
			ThemePaint.DrawParentBackground(bufferHdc, Control.Handle, Bounds);
			
			// A part id of 0 means the subclass has no part of that kind to draw.
			if (BackgroundPartId != 0)
			{
				ThemePaint.DrawToHdc(bufferHdc, Control, ThemeClasses.Button, BackgroundPartId, StateId, Bounds, DrawBounds);
			}
			
			bool hasGlyph = GlyphSize != Size.Empty;
			if (hasGlyph && GlyphPartId != 0)
			{
				ThemePaint.DrawToHdc(bufferHdc, Control, ThemeClasses.Button, GlyphPartId, StateId, GetGlyphBounds(), DrawBounds);
			}
			
			// draw the image and text into the buffer
			using (Graphics memoryGraphics = Graphics.FromHdc(bufferHdc))
			{
				// The Graphics is disposed before the copy, so its drawing has reached the buffer
				// when BitBlt reads it.
				Render(memoryGraphics);
			}
			
			// copy the buffer to the target device context, from where the content was drawn
			NativeWindowMethods.BitBlt(hdc, Bounds.Left, Bounds.Top, Bounds.Width, Bounds.Height, bufferHdc, Bounds.Left, Bounds.Top, SRCCOPY);
		}
		
		public override void Render(System.Drawing.Graphics g)
		{
			// draw image
			if (Image != null)
			{
				Rectangle imageBounds = GetImageBounds();
				
				// Disabled buttons draw a grayed image blended against BackColor.
				if (State != ControlState.Disabled)
				{
					g.DrawImage(Image, imageBounds);
				}
				else
				{
					ControlPaint.DrawImageDisabled(g, Image, imageBounds.X, imageBounds.Y, BackColor);
				}
			}
			
			// draw the text
			if (Text != null && Text.Length > 0)
			{
				// The text color comes from the theme for the current part and state, not from
				// ForeColor.
				Color color = ThemePaint.GetForeColor(
					Control,
					ThemeClasses.Button,
					BackgroundPartId,
					StateId);
				
				using (StringFormat fmt = CreateStringFormat())
					using (Brush b = new SolidBrush(color))
				{
					// XOR toggles NoClip. GenericTypographic sets it, so this clears it and the
					// text is clipped to the content bounds.
					fmt.FormatFlags ^= StringFormatFlags.NoClip;
					
					// draw the text
					g.DrawString(
						Text,
						Font,
						b,
						GetContentBounds(),
						fmt);
					
					if (Focused && ShowFocusCues)
					{
						if (TextFocusRectangle)
						{
							fmt.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(0, Text.Length) });
							
							// measure the text to place the focus rectangle around it
							Region[] rgn = g.MeasureCharacterRanges(Text, Font, GetContentBounds(), fmt);
							
							for (int i = 0; i < rgn.Length; i++)
							{
								Rectangle r = Rectangle.Ceiling(rgn[i].GetBounds(g));
								rgn[i].Dispose();
								
								// Grows the measured text box by one pixel on each side
								// horizontally and shifts it up. For example, (10, 8, 30, 12)
								// becomes (9, 6, 32, 14).
								r.Offset(-1, -2);
								r.Width += 2;
								r.Height += 2;
								
								// Keeps the right edge within Bounds.
								if (r.Right > Bounds.Right)
								{
									r.Width = Bounds.Right - r.X;
								}
								
								ControlPaint.DrawFocusRectangle(g, r);
							}
						}
						else
						{
							// Without a text rectangle the focus cue is inset 3 px on every side
							// of the whole button.
							ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(Bounds, -3, -3));
						}
					}
				}
			}
		}
		#endregion
		
		#region Protected Properties
		
		/// <summary>
		/// Returns the height and width of the glyph drawn by the visual style element.
		/// </summary>
		protected virtual Size GlyphSize
		{
			get
			{
				return Size.Empty;
			}
		}
		
		/// <summary>
		/// Gets the ID of the background part (visual style element) that this class is presenting.
		/// </summary>
		protected virtual int BackgroundPartId
		{
			get
			{
				return 0;
			}
		}
		
		/// <summary>
		/// Gets the ID of the glyph part (visual style element) that this class is presenting.
		/// </summary>
		protected virtual int GlyphPartId
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Gets the ID of the state of the part that this class is presenting.
		/// </summary>
		protected abstract int StateId
		{
			// Every subclass must map its state to the theme's state id.
			get;
		}
		#endregion
	}
}
