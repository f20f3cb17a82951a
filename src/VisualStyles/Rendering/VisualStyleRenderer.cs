using System.Drawing;
using System.Reflection;
using System.Windows.Forms;


namespace Skybound.VisualStyles.Rendering
{
	/// <summary>
	/// Base class for visual style renderers that provides access to common rendering properties and methods.
	/// </summary>
	internal class VisualStyleRenderer
	{
		#region Private Fields
		
		// bounds of control
		private Rectangle _bounds;
		
		// bounds of control when rendered with themes
		private Rectangle _drawBounds;
		
		private Image _image;
		private string _text;
		private Font _font;
		private Color _backColor;
		private Color _foreColor;
		private bool _focused;
		private bool _showFocusCues;
		private bool _showKeyboardCues;
		private bool _controlEnabled;
		private bool _rightToLeft;
		private Control _control;
		
		#endregion
		

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of <see cref="VisualStyleRenderer"/>.
		/// </summary>
		public VisualStyleRenderer()
		{
		}
		
		
		/// <summary>
		/// Initializes a new instance of <see cref="VisualStyleRenderer"/> by copying another instance.
		/// </summary>
		/// <param name="obj">An instance of <see cref="VisualStyleRenderer"/> to copy.</param>
		/// <exception cref="System.ArgumentNullException">The object is a <b>null</b> reference.</exception>
		public VisualStyleRenderer(VisualStyleRenderer obj)
		{
			// A null source is rejected before any field is read. Fields that hold objects (font,
			// image, control) are shared by reference with the source, not duplicated.
			if (obj == null)
			{
				throw new System.ArgumentNullException("obj");
			}

			this._bounds = obj._bounds;
			this._drawBounds = obj._drawBounds;
			this._text = obj._text;
			this._font = obj._font;
			this._backColor = obj._backColor;
			this._foreColor = obj._foreColor;
			this._focused = obj._focused;
			this._controlEnabled = obj._controlEnabled;
			this._image = obj._image;
			this._showFocusCues = obj._showFocusCues;
			this._showKeyboardCues = obj._showKeyboardCues;
			this._rightToLeft = obj._rightToLeft;
			this._control = obj._control;
		}
		
		
		/// <summary>
		/// Initializes a new instance of <see cref="VisualStyleRenderer"/> from a Windows Forms control.
		/// </summary>
		/// <param name="c">The control to draw with visual styles.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="c"/> is null.</exception>
		public VisualStyleRenderer(Control c)
		{
			if (c == null)
			{
				throw new System.ArgumentNullException("c");
			}
			
			// Only the size is taken, so Bounds starts at 0,0 in the control's own coordinates
			// rather than its parent's. DrawBounds starts out identical to it.
			_bounds.Size = c.Size;
			_drawBounds = _bounds;

			this._text = c.Text;
			this._font = c.Font;
			this._backColor = c.BackColor;
			this._foreColor = c.ForeColor;
			this._focused = c.Focused;
			this._controlEnabled = c.Enabled;
			// Control has no Image property of its own, so it is looked up by name on the runtime
			// type. Controls without a public Image property leave the image null.
			this._image = ReflectGetProperty(c, "Image", null, BindingFlags.Instance | BindingFlags.Public) as Image;
			this._showFocusCues = GetShowFocusCues(c);
			this._showKeyboardCues = GetShowKeyboardCues(c);
			this._rightToLeft = (c.RightToLeft == System.Windows.Forms.RightToLeft.Yes);
			this._control = c;
		}
		
		
		#endregion
		
		
		#region Control Reflection
		
		// gets a property reflected from the Control instance and returns the default value if the property doesn't exist
		private static object ReflectGetProperty(Control c, string property, object defaultValue, BindingFlags flags)
		{
			// A missing property yields defaultValue instead of throwing. An existing property is
			// read through its getter on c.
			System.Reflection.PropertyInfo p = c.GetType().GetProperty(property, flags);
			if (p == null)
			{
				return defaultValue;
			}
			else
			{
				return p.GetValue(c, null);
			}
		}
		
		
		/// <summary>
		/// Returns <b>true</b> if the inheritting control ShowFocusCues property is true.
		/// </summary>
		/// <param name="c">The control to test.</param>
		/// <returns><b>true</b> if the inheritting control ShowFocusCues property is true; <b>false</b> otherwise.</returns>
		public static bool GetShowFocusCues(Control c)
		{
			// ShowFocusCues is not public on Control, so it needs non-public instance binding. The
			// cast assumes the property is a bool; false is used when it is absent.
			return (bool)ReflectGetProperty(c, "ShowFocusCues", false, BindingFlags.NonPublic | BindingFlags.Instance);
		}
		
		
		/// <summary>
		/// Returns <b>true</b> if the inheritting control ShowKeyboardCues property is true.
		/// </summary>
		/// <param name="c">The control to test.</param>
		/// <returns><b>true</b> if the inheritting control ShowKeyboardCues property is true; <b>false</b> otherwise.</returns>
		public static bool GetShowKeyboardCues(Control c)
		{
			return (bool)ReflectGetProperty(c, "ShowKeyboardCues", false, BindingFlags.NonPublic | BindingFlags.Instance);
		}
		
		#endregion

		
		#region Public Properties

		/// <summary>
		/// Returns <b>true</b> if the <see cref="VisualStyleRenderer.BackColor"/> is a valid background color.
		/// </summary>
		protected bool HasBackColor
		{
			get
			{
				// Empty and Transparent both mean no fill. Color.Equals also compares the
				// named-color state, so an ARGB value built with FromArgb that matches Transparent
				// still counts as a back color.
				return !_backColor.Equals(Color.Empty) && !_backColor.Equals(Color.Transparent);
			}
		}
		
		
		/// <summary>
		/// Returns <b>true</b> if the <see cref="VisualStyleRenderer.ForeColor"/> is a valid foreground color and there is text to draw.
		/// </summary>
		protected bool HasTextAppearance
		{
			get
			{
				// Text is only worth drawing with a visible color, a font and at least one
				// character. A null or empty string is false.
				return !_foreColor.Equals(Color.Empty) && !_foreColor.Equals(Color.Transparent) && _font != null && _text != null && _text.Length > 0;
			}
		}
		

		/// <summary>
		/// Returns <b>true</b> if the current visual style is enabled and allowed.
		/// </summary>
		/// <seealso cref="ThemeInformation.VisualStylesEnabled"/>.
		protected bool CanUseVisualStyles
		{
			get
			{
				// The system-wide theme state and the per-instance StylesAllowed switch must both
				// permit themed drawing.
				return ThemeInformation.VisualStylesEnabled && _stylesAllowed;
			}
		}

		#endregion


		#region	Public Methods

		/// <summary>
		/// Generates a <see cref="StringFormat" /> that supports <see cref="VisualStyleRenderer.ShowKeyboardCues"/>
		/// and <see cref="VisualStyleRenderer.RightToLeft"/> properties.
		/// </summary>
		/// <returns>A new <see cref="StringFormat"/> object.</returns>
		/// <seealso cref="VisualStyleRenderer.ShowKeyboardCues"/>
		public virtual StringFormat CreateStringFormat()
		{
			// Starting from GenericTypographic avoids the extra padding GDI+ adds by default, so
			// measured and drawn text line up. Callers own and dispose the returned format.
			StringFormat fmt = new StringFormat(StringFormat.GenericTypographic);
			
			fmt.LineAlignment = StringAlignment.Center;
			// Show underlines the character after '&' and Hide drops the underline. In both cases
			// the '&' itself is not drawn.
			fmt.HotkeyPrefix = _showKeyboardCues ? System.Drawing.Text.HotkeyPrefix.Show : System.Drawing.Text.HotkeyPrefix.Hide;
			if (_rightToLeft)
			{
				fmt.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
			}
			
			return fmt;
		}
		
		/// <summary>
		/// Gets the actual size, in pixels, of a text string.
		/// </summary>
		/// <returns>The size, in pixels, of a text string.</returns>
		public Size MeasureText()
		{
			using (StringFormat fmt = CreateStringFormat())
			{
				// The whole string is measured as one character range, so a null Text throws here.
				// The layout rectangle is unbounded, so the text never wraps.
				fmt.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(0, _text.Length) });
				
				// Size.Ceiling rounds each side up, for example 40.2 x 13.6 becomes 41 x 14.
				// MeasureGraphics is a single Graphics shared by every renderer.
				return Size.Ceiling(MeasureGraphics.MeasureCharacterRanges(_text, _font, new RectangleF(0, 0, float.MaxValue, float.MaxValue), fmt)[0].GetBounds(MeasureGraphics).Size);
			}
		}
		
		/// <summary>
		/// Correctly maps a rectangle to a right-to-left <see cref="Graphics"/> surface.
		/// </summary>
		/// <param name="bounds">The bounds to map.</param>
		/// <returns>A rectangle mapped to the the current <see cref="VisualStyleRenderer.RightToLeft" /> property mode.</returns>
		public Rectangle MirrorRectangle(Rectangle bounds)
		{
			if (_rightToLeft)
			{
				// Flips X within _bounds. For example, with _bounds at X 0 and width 100, bounds at
				// X 10 and width 20 become X 70. Y and the size are unchanged.
				bounds.X = _bounds.Right - (bounds.X - _bounds.Left) - bounds.Width;
			}

			return bounds;
		}
		
		
		/// <summary>
		/// Renders onto the specified device context by calling <see cref="VisualStyleRenderer.Render"/> with a graphics created from it.
		/// </summary>
		/// <param name="hdc">The handle of the device context to draw on.</param>
		public virtual void PaintToHdc(nint hdc)
		{
			// Render must finish before the Graphics is disposed at the end of the using block.
			using (Graphics g = System.Drawing.Graphics.FromHdc(hdc))
			{
				Render(g);
			}
		}
		
		/// <summary>
		/// Draws the visual style element onto the specified graphics surface.
		/// </summary>
		/// <param name="g">The <see cref="Graphics"/> to draw on.</param>
		public virtual void Render(Graphics g)
		{
		}
		#endregion
		
		#region Public Properties
		
		/// <summary>
		/// Gets or sets the bounds of the server control when rendered visually.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				return _bounds;
			}
			set
			{
				_bounds = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the bounds of the server control used when drawn with visual styles.
		/// </summary>
		public Rectangle DrawBounds
		{
			get
			{
				return _drawBounds;
			}
			set
			{
				_drawBounds = value;
			}
		}
		
		/// <summary>
		/// Gets an image related to the visual style element.
		/// </summary>
		public Image Image
		{
			get
			{
				return _image;
			}
			set
			{
				_image = value;
			}
		}

		/// <summary>
		/// Gets or sets a text string related to the visual style element.
		/// </summary>
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a Font related to the visual style element.
		/// </summary>
		public Font Font
		{
			get
			{
				return _font;
			}
			set
			{
				_font = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a Color related to the visual style element.
		/// </summary>
		public Color BackColor
		{
			get
			{
				return _backColor;
			}
			set
			{
				_backColor = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a Color related to the visual style element.
		/// </summary>
		public Color ForeColor
		{
			get
			{
				return _foreColor;
			}
			set
			{
				_foreColor = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the server control displays focus rectangles.
		/// </summary>
		public bool ShowFocusCues
		{
			get
			{
				return _showFocusCues;
			}
			set
			{
				_showFocusCues = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the server control displays keyboard shortcuts.
		/// </summary>
		public bool ShowKeyboardCues
		{
			get
			{
				return _showKeyboardCues;
			}
			set
			{
				_showKeyboardCues = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if the server control has the input focus when rendered visually.
		/// </summary>
		public bool Focused
		{
			get
			{
				return _focused;
			}
			set
			{
				_focused = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if the server control is rendered visually with its enabled property set to <b>true</b> .
		/// </summary>
		public bool Enabled
		{
			get
			{
				return _controlEnabled;
			}
			set
			{
				_controlEnabled = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether to mirror text for right-to-left languages.
		/// </summary>
		public bool RightToLeft
		{
			get
			{
				return _rightToLeft;
			}
			set
			{
				_rightToLeft = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the Control to render by visual style.
		/// </summary>
		public Control Control
		{
			get
			{
				return _control;
			}
			set
			{
				_control = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether to consider the current theme.  Set this value to <b>false</b>
		/// to disable the theme-specified appearance and render the control with regular metrics.
		/// </summary>
		public bool StylesAllowed
		{
			get
			{
				return _stylesAllowed;
			}
			set
			{
				_stylesAllowed = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether rendering is skipped.
		/// </summary>
		public bool SkipRender
		{
			get
			{
				return _skipRender;
			}
			set
			{
				_skipRender = value;
			}
		}
		
		#endregion
		
		#region Rendering Options
		
		private bool _stylesAllowed = true;
		private bool _skipRender = false;
		/// <summary>
		/// A 1x1 bitmap surface used only to measure text. Nothing is drawn on it.
		/// </summary>
		internal static System.Drawing.Graphics MeasureGraphics = System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap(1, 1));
		
		#endregion
	}
}
