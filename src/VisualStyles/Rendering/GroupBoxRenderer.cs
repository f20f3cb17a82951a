/*
 * Draws a themed group box frame and caption into a device context. With no caption the frame is
 * drawn at once. Otherwise the caption is measured with theme text or with GDI+, depending on
 * whether enhanced text applies. The frame is then drawn clipped around a gap for the caption, and
 * the caption is drawn with the same method used to measure it. The finally block releases any
 * font selected into the context and any StringFormat.
 */
using System.Drawing;
using System.Windows.Forms;

using Skybound.Windows.Graphics;

namespace Skybound.VisualStyles.Rendering
{
	internal sealed class GroupBoxRenderer
	{
		#region Constructors

		private GroupBoxRenderer()
		{
		}

		#endregion

		public static void DrawGroupBox(DeviceContext dc, GroupBox groupBox,
			System.Drawing.Rectangle bounds, System.Drawing.Rectangle clipBounds)
		{
			Font font = groupBox.Font; 
			bool enabled = groupBox.Enabled;
			string text = groupBox.Text;

			if (text.Length == 0)
			{
				// With no caption the frame top is lowered by half the font height, which is where
				// a caption's midline would put it.
				DrawBox(groupBox, dc, groupBox.Enabled, Rectangle.FromLTRB(bounds.X, bounds.Y + font.Height / 2, bounds.Right, bounds.Bottom), clipBounds);
				return;
			}

			bool enhancedText = VisualStyleFilter.IsVisualStyleTextEnhanced(groupBox);
			bool rightToLeft = groupBox.RightToLeft == RightToLeft.Yes;
			StringFormat sf = null;
			ThemeTextFlags textFlags = ThemeTextFlags.AlignLeft;
			WindowsFont clientFont = null;

			try
			{
				if (enhancedText)
				{
					// Enhanced text measures and draws with the font selected in the context, so
					// the control's font is selected here first.
					dc.Select((clientFont = new WindowsFont(font)));
					textFlags = rightToLeft ? ThemeTextFlags.RightToLeft : 0;
				}
				else
				{
					sf = ControlRenderer.GetStringFormat(groupBox);

					sf.FormatFlags |= StringFormatFlags.NoWrap;
					sf.Trimming = StringTrimming.Character;
				}

				Size captionSize = enhancedText ? ThemePaint.MeasureText(dc.Handle, text, new Size(32767, 32767), textFlags) : ControlRenderer.MeasureString(sf, font, text);
				// Example: a caption measuring 50 by 13 becomes 58 wide after this padding. The
				// frame top drops to bounds.Y + 6, and the gap is 52 wide, starting 6 pixels in,
				// or ending 6 pixels from the right edge when right to left.
				captionSize.Width += 8;

				Rectangle r = Rectangle.FromLTRB(bounds.X, bounds.Y + captionSize.Height / 2, bounds.Right, bounds.Bottom);
				Rectangle textRect = new Rectangle(bounds.X + 6, bounds.Y, captionSize.Width - 6, captionSize.Height);
				if (rightToLeft) textRect.X = bounds.Right - textRect.Width - 6;

				// Builds a region from the bounds less the caption gap and clips to it, so the frame
				// line is kept out of the caption area. The previous clip is restored after drawing.
				using (WindowsRegion region = new WindowsRegion(bounds, textRect))
				using (WindowsRegion oldRegion = dc.CombineClip(region, WindowsCombineMode.Intersect))
				{
					DrawBox(groupBox, dc, enabled, r, clipBounds);
					dc.SetClip(oldRegion);
				}

				// Only the GDI+ branch uses this color; the theme branch takes its color from the
				// part and state.
				Color color = enabled ? ThemePaint.GetForeColor(groupBox, ThemeClasses.Button, Winapi.BP_GROUPBOX, 0) : SystemColors.GrayText;

				Point point = textRect.Location + new Size(0, captionSize.Height / 2);
				if (enhancedText)
				{
					ThemePaint.DrawText(dc.Handle, ThemeClasses.Button, Winapi.BP_GROUPBOX, enabled ? Winapi.GBS_NORMAL : Winapi.GBS_DISABLED, text,
						Rectangle.FromLTRB(point.X + 1, bounds.Y, bounds.Right - 8, 32767), textFlags);
				}
				else
				{
					// For right to left text the anchor point moves to the right end of the
					// caption gap.
					if (rightToLeft) point += new Size(textRect.Width, 0);

					Graphics g = Graphics.FromHdc(dc.Handle);
					try
					{
						using (Brush brush = new SolidBrush(color))
						{
							g.DrawString(text, font, brush, point, sf);
						}
					}
					finally
					{
						if (null != g) g.Dispose();
					}
				}
			}
			finally
			{
				if (null != sf) sf.Dispose();
				// The font is unselected before it is disposed, so the context doesn't keep a
				// deleted font selected.
				if (null != clientFont)
				{
					dc.Unselect();
					clientFont.Dispose();
				}
			}
		}

		private static void DrawBox(GroupBox groupBox, DeviceContext dc, bool enabled, Rectangle bounds, Rectangle clipBounds)
		{
			ThemePaint.Draw(
				dc.Handle, groupBox.Handle, ThemeClasses.Button,
				Winapi.BP_GROUPBOX, enabled ? Winapi.GBS_NORMAL : Winapi.GBS_DISABLED,
				bounds, clipBounds);
		}
	}
}
