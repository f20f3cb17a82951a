#region Using directives

using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Windows.Forms;
using Skybound.VisualStyles;

#endregion

namespace VisualStyleControls {
	/// <summary>Base class for a control renderer.</summary>
	internal class RendererBase {
		private Rectangle _clientRect;
		private Rectangle _clipRect;
		private Image _image;
		private string _text;
		private Font _font;
		private Color _backColor;
		private Color _foreColor;
		private bool _renderFocusCue;
		private bool _showKeyboardCues;
		private bool _renderFocus;
		private bool _enabled;
		private bool _rightToLeft;
		private Control _ctrl;
		private bool _visualStylesEnabled = true;
		private bool _suppressPaint = false;

		/// <summary>Creates a new instance of the <see cref="RendererBase"/> class.</summary>
		public RendererBase() {}

		/// <summary>Copy constructor.</summary>
		public RendererBase(RendererBase obj) {
			if (obj == null)
				throw new ArgumentNullException("obj");

			_clientRect = obj.Bounds;
			_clipRect = obj.ContentBounds;
			_text = obj.Text;
			_font = obj.TextFont;
			_backColor = obj.BackgroundColor;
			_foreColor = obj.ForegroundColor;
			_renderFocus = obj.IsFocused;
			_enabled = obj.IsEnabled;
			_image = obj.BackgroundImage;
			_showKeyboardCues = obj.KeyboardCuesShown;
			_renderFocusCue = obj.FocusCuesShown;
			_rightToLeft = obj.IsRightToLeft;
			_ctrl = obj.OwnerControl;
		}
		
		/// <summary>Creates a new instance of the <see cref="RendererBase"/> class, specifying the <see cref="Control"/> it will render.</summary>
		public RendererBase(Control c) {
			if (c == null)
				throw new ArgumentNullException("c");

			// Only the size is copied, so Bounds always starts at the origin in client
			// coordinates, and the clip starts equal to it.
			_clientRect.Size = c.Size;
			_clipRect = _clientRect;
			_text = c.Text;
			_font = c.Font;
			_backColor = c.BackColor;
			_foreColor = c.ForeColor;
			_renderFocus = c.Focused;
			_enabled = c.Enabled;
			_rightToLeft = c.RightToLeft == RightToLeft.Yes;
			// Read by reflection so any control with a public Image property works; controls
			// without one, or with a non-Image value, give null.
			_image = GetPropertyValue(c, "Image", null, BindingFlags.Public | BindingFlags.Instance) as Image;
			_showKeyboardCues = GetKeyboardCuesShown(c);
			_renderFocusCue = GetFocusCuesShown(c);
			_ctrl = c;
		}

		private static object GetPropertyValue(Control c, string prop, object defaultValue, BindingFlags attributes) {
			PropertyInfo info = c.GetType().GetProperty(prop, attributes);

			if (info == null)
				return defaultValue;

			// A property that exists but has no getter or throws will surface as an exception
			// here, not as the default.
			return info.GetValue(c, null);
		}

		/// <summary>Retrieves whether the control should show the focus cue.</summary>
		public static bool GetFocusCuesShown(Control c) {
			// ShowFocusCues is non-public on Control and read by reflection; the cast assumes the
			// found property returns a bool.
			return (bool)GetPropertyValue(c, "ShowFocusCues", false, BindingFlags.Instance | BindingFlags.NonPublic);
		}

		/// <summary>Retrieves whether the control should show keyboard cues.</summary>
		public static bool GetKeyboardCuesShown(Control c) {
			return (bool)GetPropertyValue(c, "ShowKeyboardCues", false, BindingFlags.Instance | BindingFlags.NonPublic);
		}

		/// <summary>Gets whether the background color is set.</summary>
		protected bool HasBackColor {
			// Empty and Transparent both count as unset, so no background fill should follow for
			// either.
			get { return !_backColor.Equals(Color.Empty) && !_backColor.Equals(Color.Transparent); }
		}

		/// <summary>Gets whether the foreground color is set and there is text to draw with a font.</summary>
		protected bool CanDrawText {
			// False for null or empty text, a missing font or an unset or transparent colour, so
			// callers can skip drawing.
			get { return !_foreColor.Equals(Color.Empty) && !_foreColor.Equals(Color.Transparent) && _font != null && _text != null  && _text.Length > 0; }
		}

		/// <summary>Gets whether the control should display using visual styles.</summary>
		protected bool VisualStylesActive {
			// Both the system setting and this renderer's own switch must allow themes.
			get { return ThemeInformation.VisualStylesEnabled && _visualStylesEnabled; }
		}

		/// <summary>Retrieves a <see cref="StringFormat"/> object for formatting text.</summary>
		public virtual StringFormat CreateStringFormat() {
			StringFormat format = new StringFormat();

			format.LineAlignment = StringAlignment.Center;
			format.HotkeyPrefix = KeyboardCuesShown ? System.Drawing.Text.HotkeyPrefix.Show : System.Drawing.Text.HotkeyPrefix.Hide;

			if (IsRightToLeft)
				format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;

			return format;
		}

		/// <summary>Retrieves the current size of the text.</summary>
		public Size MeasureText() {
			using (StringFormat format = CreateStringFormat()) {
				// One range covers the whole text; MeasureText throws if Text is null, so callers
				// should check CanDrawText first.
				format.SetMeasurableCharacterRanges(new CharacterRange[] {new CharacterRange(0, Text.Length)});

				// The layout rectangle is unbounded so the text never wraps, and Size.Ceiling
				// rounds up so a 10.2-pixel width becomes 11.
				return Size.Ceiling(MeasureGraphics.MeasureCharacterRanges(Text, TextFont, new RectangleF(0, 0, float.MaxValue, float.MaxValue), format)[0].GetBounds(MeasureGraphics).Size);
			}
		}

		/// <summary>Flips a rectangle to fit the control's right-to-left settings, if applicable.</summary>
		public Rectangle MirrorForRightToLeft(Rectangle rect) {
			if (IsRightToLeft)
				rect.X = Bounds.Right - (rect.X - Bounds.Left) - rect.Width;

			return rect;
		}

		/// <summary>Paints a control.</summary>
		/// <param name="hDC">The <see cref="IntPtr"/> handle to a device context to paint with.</param>
		public virtual void PaintToDeviceContext(IntPtr hDC) {
			// The Graphics wraps the caller's device context and is disposed right after painting;
			// the DC itself stays the caller's.
			using (Graphics g = Graphics.FromHdc(hDC))
				Paint(g);
		}

		/// <summary>Paints a control.</summary>
		public virtual void Paint(Graphics g) {}

		/// <summary>Gets or sets the client rectangle of a control.</summary>
		public Rectangle Bounds {
			get { return _clientRect; }
			set { _clientRect = value; }
		}

		/// <summary>Gets or sets the clip rectangle of a control.</summary>
		public Rectangle ContentBounds {
			get { return _clipRect; }
			set { _clipRect = value; }
		}

		/// <summary>Gets or sets an <see cref="Image"/> to display for this control.</summary>
		public Image BackgroundImage {
			get { return _image; }
			set { _image = value; }
		}

		/// <summary>Gets or sets the control's text.</summary>
		public string Text {
			get { return _text; }
			set { _text = value; }
		}

		/// <summary>Gets or sets the control's typeface <see cref="Font"/> object.</summary>
		public Font TextFont {
			get { return _font; }
			set { _font = value; }
		}

		/// <summary>Gets or sets the control's background <see cref="Color"/> object.</summary>
		public Color BackgroundColor {
			get { return _backColor; }
			set { _backColor = value; }
		}

		/// <summary>Gets or sets the control's foreground <see cref="Color"/> object.</summary>
		public Color ForegroundColor {
			get { return _foreColor; }
			set { _foreColor = value; }
		}

		/// <summary>Gets or sets a value indicating whether focus cues should be rendered.</summary>
		public bool FocusCuesShown {
			get { return _renderFocusCue; }
			set { _renderFocusCue = value; }
		}

		/// <summary>Gets or sets a value indicating whether keyboard cues should be displayed.</summary>
		public bool KeyboardCuesShown {
			get { return _showKeyboardCues; }
			set { _showKeyboardCues = value; }
		}

		/// <summary>Gets or sets whether the control has the focus.</summary>
		public bool IsFocused {
			get { return _renderFocus; }
			set { _renderFocus = value; }
		}

		/// <summary>Gets or sets a value indicating whether the control is enabled.</summary>
		public bool IsEnabled {
			get { return _enabled; }
			set { _enabled = value; }
		}

		/// <summary>Gets or sets whether the control is rendering using right-to-left.</summary>
		public bool IsRightToLeft {
			get { return _rightToLeft; }
			set { _rightToLeft = value; }
		}

		/// <summary>Gets or sets the <see cref="Control"/> object this instance will render.</summary>
		public Control OwnerControl {
			get { return _ctrl; }
			set { _ctrl = value; }
		}

		/// <summary>Gets or sets whether to use visual styles.</summary>
		public bool VisualStylesAllowed {
			get { return _visualStylesEnabled; }
			set { _visualStylesEnabled = value; }
		}

		/// <summary>Gets or sets whether painting is suppressed.</summary>
		public bool SuppressPaint {
			get { return _suppressPaint; }
			set { _suppressPaint = value; }
		}

		// this is purely for sizing text; it is never actually rendered
		internal static Graphics MeasureGraphics = Graphics.FromImage(new Bitmap(1, 1));
	}
}
