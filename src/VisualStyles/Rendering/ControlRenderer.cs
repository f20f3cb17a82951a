using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Skybound.VisualStyles.Subclasses;
using Skybound.Windows.Graphics;

namespace Skybound.VisualStyles.Rendering
{
	/// <summary>
	/// Helpers shared by the renderers: keyboard and focus cues, text formats and themed text.
	/// </summary>
	internal sealed class ControlRenderer
	{
		/// <summary>
		/// One graphics, kept for the whole process, measures every string.
		/// </summary>
		private static readonly Graphics MeasureGraphics = Graphics.FromImage(new Bitmap(1, 1));

		private ControlRenderer()
		{
		}

		/// <summary>
		/// A subclassed control answers from the UI state its subclass keeps; any other control
		/// is asked directly.
		/// </summary>
		public static bool ShouldShowFocusCues(Control control)
		{
			ControlSubclass subclass = ControlSubclass.GetSubclass(control);
			return subclass != null ? subclass.ShowFocusCues : VisualStyleProvider.ShouldShowFocusCues(control);
		}

		public static bool ShouldShowKeyboardCues(Control control)
		{
			ControlSubclass subclass = ControlSubclass.GetSubclass(control);
			return subclass != null ? subclass.ShowKeyboardCues : VisualStyleProvider.ShouldShowKeyboardCues(control);
		}

		/// <summary>
		/// Determines whether the control's BackColor was set rather than inherited.
		/// </summary>
		public static bool ShouldSerializeBackColor(Control control)
		{
			ControlSubclass subclass = ControlSubclass.GetSubclass(control);
			if (subclass != null) return subclass.ShouldSerializeBackColor();

			MethodInfo method = typeof(Control).GetMethod("ShouldSerializeBackColor", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return (bool)method.Invoke(control, null);
		}

		/// <summary>
		/// Returns a new format that shows or hides the hotkey prefix by the keyboard cues and
		/// reads right to left when the control does.
		/// </summary>
		public static StringFormat GetStringFormat(Control control)
		{
			StringFormat format = new StringFormat();
			format.HotkeyPrefix = ShouldShowKeyboardCues(control) ? System.Drawing.Text.HotkeyPrefix.Show : System.Drawing.Text.HotkeyPrefix.Hide;
			if (control.RightToLeft == RightToLeft.Yes)
				format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
			return format;
		}

		public static Size MeasureString(StringFormat format, Font font, string text)
		{
			lock (MeasureGraphics)
			{
				return Size.Ceiling(MeasureGraphics.MeasureString(text, font, PointF.Empty, format));
			}
		}

		/// <summary>
		/// Text wraps, and a control that does not use mnemonics shows its ampersands.
		/// </summary>
		public static ThemeTextFlags GetThemeTextFlags(Control control)
		{
			ThemeTextFlags flags = ThemeTextFlags.WordWrap;

			if ((control is Label && !(control as Label).UseMnemonic) ||
				(control is ButtonBase && !(control as ButtonBase).UseMnemonic))
				flags |= ThemeTextFlags.PrefixNone;

			return flags;
		}

		/// <summary>
		/// Draws the control's text with the theme, in the control's font, aligned by textAlign.
		/// </summary>
		public static void DrawText(DeviceContext dc, string themeClass, int themePart, int themeState, Control control, Rectangle bounds, ContentAlignment textAlign)
		{
			ThemeTextFlags flags = ButtonRenderer.GetThemeTextFlags(control);
			ContentAlignment align = ButtonRenderer.RtlTranslate(textAlign, control.RightToLeft == RightToLeft.Yes);

			switch (ButtonRenderer.GetAlignment(align, false))
			{
				case StringAlignment.Center: flags |= ThemeTextFlags.AlignCenter; break;
				case StringAlignment.Far: flags |= ThemeTextFlags.AlignRight; break;
			}

			switch (ButtonRenderer.GetLineAlignment(align))
			{
				case StringAlignment.Center: flags |= ThemeTextFlags.AlignMiddle; break;
				case StringAlignment.Far: flags |= ThemeTextFlags.AlignBottom; break;
			}

			using (WindowsFont font = new WindowsFont(control.Font))
			{
				dc.Select(font);
				ThemePaint.DrawText(dc.Handle, themeClass, themePart, themeState, control.Text, bounds, flags);
				dc.Unselect();
			}
		}
	}
}
