using System;
using System.Windows.Forms;
using System.Drawing;
using Skybound.Windows.InteropServices;
using Skybound.Windows.Graphics;

namespace Skybound.VisualStyles.Rendering
{
	/// <summary>
	/// Provides utility method for painting themed <b>CheckedListBox</b> controls.
	/// </summary>
	internal sealed class CheckedListBoxItemRenderer
	{
		/// <summary>
		/// Static-only helper; the private constructor prevents instances.
		/// </summary>
		private CheckedListBoxItemRenderer()
		{
		}

		/// <summary>
		/// One shared off-screen surface and bitmap serve every list box, so drawing must stay on
		/// one thread and one item at a time.
		/// </summary>
		private static DeviceContext ItemBuffer;
		private static WindowsBitmap ItemBufferBitmap;

		/// <summary>
		/// Gets a buffer of the requested minimumSize.  Creates a new buffer if the minimumSize is
		/// larger than the current buffer, else reuses the current buffer.
		/// </summary>
		private static DeviceContext GetItemBuffer(Size minimumSize)
		{
			// The buffer only grows, never shrinks, so a small item after a large one reuses the
			// larger bitmap and the blit copies only the top-left part.
			bool createNew = false;

			if (ItemBufferBitmap == null)
			{
				createNew = true;
			}
			else
			{
				if (ItemBufferBitmap.Width < minimumSize.Width || ItemBufferBitmap.Height < minimumSize.Height)
				{
					createNew = true;

					// The bitmap must be unselected from the device context before it is disposed,
					// because a bitmap still selected into a DC cannot be freed.
					ItemBuffer.Unselect();
					ItemBufferBitmap.Dispose();
				}
			}

			if (createNew)
			{
				// Each side gets its remainder modulo 16 added as slack, so a 100 by 18 request
				// makes a 104 by 20 bitmap. A side that is already a multiple of 16 gets no slack.
				Size newBufferSize = new Size(
					minimumSize.Width + (minimumSize.Width % 16),
					minimumSize.Height + (minimumSize.Height % 16));

				ItemBufferBitmap = new WindowsBitmap(
					newBufferSize.Width, newBufferSize.Height,
					WindowsBitmapFormat.DisplayCompatible);

				// The device context is made once and kept; only the bitmap in it is swapped.
				if (ItemBuffer == null)
					ItemBuffer = new DeviceContext();
				ItemBuffer.Select(ItemBufferBitmap);
			}

			return ItemBuffer;
		}

		/// <summary>
		/// Draws one item off-screen and copies it to dc in one blit, which keeps the item from
		/// flickering while it is repainted.
		/// </summary>
		public static void DrawItem(
			DeviceContext dc,
			CheckedListBox listBox, int index, Rectangle bounds, DrawItemState state)
		{
			// An index out of range, such as -1 for an empty list, only clears the bounds to the
			// back color.
			if (index < 0 || index >= listBox.Items.Count)
			{
				dc.FillRectangle(listBox.BackColor, bounds);
				return;
			}

			DeviceContext buffer = GetItemBuffer(bounds.Size);
			Rectangle localBounds = new Rectangle(Point.Empty, bounds.Size);

			buffer.FillRectangle(listBox.BackColor, localBounds);

			// Setup some initial values
			Rectangle stateBounds = new Rectangle(
				localBounds.X + 1, localBounds.Y, 14, 14);
			// Centers the 14 pixel check box vertically; for a 20 pixel item it sits at y 3.
			stateBounds.Y += (localBounds.Height - stateBounds.Height) / 2;

			if (listBox.RightToLeft == RightToLeft.Yes)
			{
				// In right-to-left layout the check box moves flush to the right edge.
				stateBounds.X = localBounds.Right - stateBounds.Width;
			}

			// Draw the state (checkbox, radio button, etc)
			ThemePaint.Draw(
				buffer.Handle, ThemeClasses.Button, ThemeParts.ButtonCheckBox,
				GetItemThemeState(listBox, index), stateBounds);

			// Draw the item text
			Rectangle textBounds = localBounds;
			// Text starts 16 pixels in, past the 14 pixel box and its 1 pixel left margin.
			textBounds.X += 16;
			textBounds.Width -= 16;
			if (listBox.RightToLeft == RightToLeft.Yes)
			{
				// In right-to-left layout the text ends 2 pixels left of the check box.
				textBounds.X = stateBounds.X - textBounds.Width - 2;
			}

			// Items narrower than the check box area draw no text, highlight or focus mark.
			if (textBounds.Width > 0)
			{
				Color textColor = listBox.ForeColor;

				// If the item is selected, draw the highlight,
				// and flip the fore and back colors
				if ((state & DrawItemState.Selected) == DrawItemState.Selected)
				{
					buffer.FillRectangle(SystemColors.Highlight, textBounds);
					textColor = SystemColors.HighlightText;
				}
				else
				{
					if ((state & DrawItemState.Disabled) == DrawItemState.Disabled)
					{
						textColor = SystemColors.GrayText;
					}
				}

				// If the listbox applied the Focus state, draw the focus rect
				if (listBox.Focused &&
					(state & DrawItemState.NoFocusRect) != DrawItemState.NoFocusRect &&
					(state & DrawItemState.Focus) == DrawItemState.Focus)
				{
					RECT rcFocus = new RECT(textBounds);
					User32.DrawFocusRect(buffer.Handle, ref rcFocus);
				}

				// Draw the item's text
				using (Graphics g = Graphics.FromHdc(buffer.Handle))
				{
					using (StringFormat format = new StringFormat())
					using (Brush textBrush = new SolidBrush(textColor))
					{
						format.FormatFlags |= StringFormatFlags.NoWrap;
						if (listBox.RightToLeft == RightToLeft.Yes)
						{
							format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
						}

						// Offset by 1 pixel vertically since DrawFocusRect adds 1 pixel
						// padding for no reason.
						textBounds.Y += 1; 
						textBounds.Height -= 2;

						g.DrawString(
							listBox.GetItemText(listBox.Items[index]),
							listBox.Font,
							textBrush,
							textBounds,
							format);
					}
				}
			}

			// The buffer is drawn from its origin, so only its top bounds.Size area reaches the
			// target.
			dc.DrawFromDevice(buffer, bounds, localBounds.Location);
		}

		/// <summary>
		/// Maps the item's check state and the control's enabled state to a theme state of the
		/// check box part.
		/// </summary>
		private static int GetItemThemeState(CheckedListBox listBox, int index)
		{
			CheckState state = listBox.GetItemCheckState(index);

			// Determine the proper visual state
			if (state == CheckState.Checked)
			{
				return listBox.Enabled ? (int)ThemeStates.ButtonCheckBoxCheckedNormal : (int)ThemeStates.ButtonCheckBoxCheckedDisabled;
			}
			else if (state == CheckState.Indeterminate)
			{
				return listBox.Enabled ? (int)ThemeStates.ButtonCheckBoxMixedNormal : (int)ThemeStates.ButtonCheckBoxMixedDisabled;
			}
			else
			{
				return listBox.Enabled ? (int)ThemeStates.ButtonCheckBoxUncheckedNormal : (int)ThemeStates.ButtonCheckBoxUncheckedDisabled;
			}
		}
	}
}
