/*
 * Paints push buttons, check boxes, radio buttons and up-down buttons with visual styles, and lays
 * out labels the same way without a themed part. Each public Draw method turns the control's check
 * state and the caller's ThemeButtonState into a Button or Spin part and state number. It wraps
 * the control in a ButtonInfo and hands both to DrawLayout, which draws the themed background or
 * glyph first, then the image, then the text and focus cue on top. Text goes through GDI+ with a
 * StringFormat built from the text alignment, unless the control is marked for enhanced text; then
 * ControlRenderer draws it after the GDI+ Graphics is disposed. Up-down buttons skip DrawLayout
 * and draw two Spin parts into the upper and lower halves of the bounds.
 */
#region Using Directives

using System.Drawing;
using System.Windows.Forms;

using Skybound.Windows.Graphics;

#endregion

namespace Skybound.VisualStyles.Rendering
{
    /// <summary>
    /// Contains methods for rendering buttons and button-like controls with visual styles.
    /// </summary>
    internal sealed class ButtonRenderer
    {
        #region Constants

        /// <summary>
        /// Part numbers passed to ThemePaint for the Button theme class; NoPart tells DrawLayout to
        /// draw no themed element at all, which is how labels are laid out.
        /// </summary>
        private const int NoPart = 0;
        private const int PushButtonPart = 1;
        private const int RadioButtonPart = 2;
        private const int CheckBoxPart = 3;

        /// <summary>
        /// State numbers for the push button part, also used when a check box or radio button has
        /// button appearance.
        /// </summary>
        private const int PushButtonNormal = 1;
        private const int PushButtonHot = 2;
        private const int PushButtonPressed = 3;
        private const int PushButtonDisabled = 4;
        private const int PushButtonDefaulted = 5;

        /// <summary>
        /// State numbers shared by the check box and radio button parts; radio buttons use only the
        /// Checked and Unchecked groups.
        /// </summary>
        private const int UncheckedNormal = 1;
        private const int UncheckedHot = 2;
        private const int UncheckedPressed = 3;
        private const int UncheckedDisabled = 4;
        private const int CheckedNormal = 5;
        private const int CheckedHot = 6;
        private const int CheckedPressed = 7;
        private const int CheckedDisabled = 8;
        private const int MixedNormal = 9;
        private const int MixedHot = 10;
        private const int MixedPressed = 11;
        private const int MixedDisabled = 12;

        /// <summary>
        /// Part and state numbers for the Spin theme class, used only by DrawUpDownButtons.
        /// </summary>
        private const int SpinUpPart = 1;
        private const int SpinDownPart = 2;
        private const int SpinNormal = 1;
        private const int SpinHot = 2;
        private const int SpinPressed = 3;
        private const int SpinDisabled = 4;

        #endregion

        /// <summary>
        /// The private constructor prevents instances; every member is static.
        /// </summary>
        private ButtonRenderer()
        {
        }

        #region Private Methods
        /// <summary>
        /// Gathers what DrawLayout needs from either a ButtonBase or a Label, so both kinds of
        /// control share one layout path.
        /// </summary>
        private struct ButtonInfo
        {
            public Control Control;
            public Image Image;
            public ContentAlignment ImageAlign;
            public ContentAlignment TextAlign;

            public ButtonInfo(ButtonBase button)
            {
                Control = button;
                Image = button.Image;
                ImageAlign = button.ImageAlign;
                TextAlign = button.TextAlign;
            }

            public ButtonInfo(Label label)
            {
                Control = label;
                Image = label.Image;
                ImageAlign = label.ImageAlign;
                TextAlign = label.TextAlign;
            }
        }

        /// <summary>
        /// Callers pass themePart and themeState already chosen, and glyphAlign as the check box or
        /// radio glyph position; glyphAlign is used only for parts other than PushButtonPart and
        /// NoPart.
        /// </summary>
        private static void DrawLayout(DeviceContext dc, ButtonInfo button,
            Rectangle bounds, int themePart, int themeState, ContentAlignment glyphAlign)
        {
            Control control = button.Control;
            bool rightToLeft = (control.RightToLeft == RightToLeft.Yes);
            bool pushButton = (themePart == PushButtonPart);

            // draw the themed button or glyph
            if (themePart != NoPart)
            {
                Rectangle themeBounds;
                if (pushButton)
                {
                    // the button is drawn over the whole area; content goes inside its borders
                    themeBounds = bounds;
                    // From here on, bounds holds the adjusted rectangle, so the content inset, the
                    // text layout and the push button focus rectangle below are all measured from
                    // it, not from the original bounds.
                    bounds = ThemePaint.AdjustContentRectangle(control, ThemeClasses.Button, themePart, themeState, bounds);
                }
                else
                {
                    // determine the checkmark's size
                    ContentAlignment align = RtlTranslate(glyphAlign, rightToLeft);
                    Size boxSize = new Size(13, 13);

                    // compute the checkmark's position
                    int xPos = bounds.X, yPos = bounds.Y;
                    // Vertical and horizontal placement are chosen separately; top or left
                    // alignment keeps the bounds origin. For example, bounds (0,0,100,23) with
                    // MiddleLeft gives yPos = 0 + (23 - 13) / 2 = 5 and xPos = 0.
                    if ((align & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0) yPos = bounds.Bottom - boxSize.Height;
                    else if ((align & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight)) != 0) yPos = bounds.Y + (bounds.Height - boxSize.Height) / 2;
                    if ((align & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0) xPos = bounds.Right - boxSize.Width;
                    else if ((align & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0) xPos = bounds.X + (bounds.Width - boxSize.Width) / 2;

                    themeBounds = new Rectangle(xPos, yPos, boxSize.Width, boxSize.Height);
                }

                ThemePaint.Draw(dc.Handle, ThemeClasses.Button, themePart, themeState, themeBounds);
            }

            // the content rectangle is the space where content is rendered (after borders are taken into account)
            Rectangle contentBounds = bounds;

            // obtain a GDI+ graphics object that can be used to paint non-themed items that must be painted over the theme elements
            Graphics graphics = Graphics.FromHdc(dc.Handle);
            // The finally block disposes the Graphics even when drawing throws, because it was
            // created from the device context handle.
            try
            {
                // modify the content rectangle to accommodate visual style borders
                if (pushButton)
                {
                    // Insets the content 1 pixel on the left and right and 2 pixels on the top and
                    // bottom, so (0,0,75,23) becomes (1,2,73,19).
                    contentBounds = new Rectangle(bounds.X + 1, bounds.Y + 2, bounds.Width - 2, bounds.Height - 4);
                }
                else if (themePart != NoPart)
                {
                    // The alignment is mirrored first, so a left-aligned glyph on a right-to-left
                    // control counts as right-aligned. For example, bounds (0,0,100,20) with a
                    // left glyph gives content (18,0,82,20); otherwise the content keeps its
                    // origin and loses 18 pixels from its width.
                    if ((RtlTranslate(glyphAlign, rightToLeft) & (ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft)) != 0)
                    {
                        // offset the content rectangle if it's left-aligned to allow for the width of the checkmark
                        contentBounds = new Rectangle(bounds.X + 18, bounds.Y, bounds.Width - 18, bounds.Height);
                    }
                    else
                    {
                        // make sure text is not covered by the checkmark
                        contentBounds = new Rectangle(bounds.Location, bounds.Size - new Size(18, 0));
                    }
                }

                // Left and top alignments leave the image at the content origin. For example,
                // content (1,2,73,19) with a 16x16 image centred in both directions gives x = 1 +
                // (73 - 16) / 2 = 29 and y = 2 + (19 - 16) / 2 = 3.
                if (button.Image != null)
                {
                    int xPos = contentBounds.X, yPos = contentBounds.Y;
                    ContentAlignment align = RtlTranslate(button.ImageAlign, rightToLeft);

                    if ((align & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0)
                        xPos += (contentBounds.Width - button.Image.Width) / 2;
                    else if ((align & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0)
                        xPos = contentBounds.Right - button.Image.Width;

                    if ((align & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleRight | ContentAlignment.MiddleCenter)) != 0)
                        yPos += (contentBounds.Height - button.Image.Height) / 2;
                    else if ((align & (ContentAlignment.BottomLeft | ContentAlignment.BottomRight | ContentAlignment.BottomCenter)) != 0)
                        yPos = contentBounds.Bottom - button.Image.Height;

                    // A disabled control gets a greyed copy of the image drawn against
                    // SystemColors.Control instead of the image itself.
                    if (control.Enabled)
                        graphics.DrawImage(button.Image, xPos, yPos, button.Image.Width, button.Image.Height);
                    else
                        ControlPaint.DrawImageDisabled(graphics, button.Image, xPos, yPos, SystemColors.Control);
                }

                // Empty text skips the GDI+ text and the focus cue, but the enhanced text call
                // after the finally block still runs.
                if (control.Text.Length > 0)
                {
                    Color textColor = (control.Enabled ? control.ForeColor : SystemColors.GrayText);
                    // When enhanced text is on, this block is skipped, so neither the GDI+ text
                    // nor the focus rectangle is drawn here.
                    if (!VisualStyleFilter.IsVisualStyleTextEnhanced(control))
                    {
                        using (StringFormat format = GetStringFormat(button))
                        using (Brush brush = new SolidBrush(textColor))
                        {
                            // draw the text within the content rectangle
                            graphics.DrawString(control.Text, control.Font, brush, contentBounds, format);

                            // draw the focus cues
                            if (control.Focused && ControlRenderer.ShouldShowFocusCues(control))
                            {
                                if (!pushButton)
                                {
                                    // Measures the laid-out text so the focus rectangle wraps only
                                    // the text for check boxes and radio buttons.
                                    format.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(0, control.Text.Length) });
                                    Rectangle focusRect = Rectangle.Ceiling(graphics.MeasureCharacterRanges(control.Text, control.Font, contentBounds, format)[0].GetBounds(graphics));
                                    // Grows the measured box 1 pixel left, 1 right and 2 up,
                                    // keeping its bottom edge: (20,5,40,13) becomes (19,3,42,15).
                                    // It is then clipped so its right edge stays 1 pixel inside
                                    // bounds, and moved down if its top is above bounds.
                                    focusRect.Offset(-1, -2);
                                    focusRect.Width += 2;
                                    focusRect.Height += 2;
                                    if (focusRect.Right > bounds.Right - 1) focusRect.Width = bounds.Right - focusRect.X - 1;
                                    if (focusRect.Top < bounds.Y) focusRect.Y = bounds.Y;
                                    ControlPaint.DrawFocusRectangle(graphics, focusRect);
                                }
                                else
                                {
                                    // Push buttons get the focus rectangle around the whole
                                    // adjusted content area, not just the text.
                                    ControlPaint.DrawFocusRectangle(graphics, bounds);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (graphics != null) graphics.Dispose();
            }

            // Runs after the Graphics is disposed, so the themed text call draws on the device
            // context directly, with the same part, state and content rectangle as the background.
            if (VisualStyleFilter.IsVisualStyleTextEnhanced(control))
            {
                ControlRenderer.DrawText(dc, ThemeClasses.Button, themePart, themeState, control, contentBounds, button.TextAlign);
            }
        }

        #endregion

        #region Internal Methods

        #region GetThemeTextFlags

        /// <summary>
        /// Starts from ControlRenderer's flags for the control and adds the right-to-left and
        /// hidden-prefix flags that apply to buttons.
        /// </summary>
        public static ThemeTextFlags GetThemeTextFlags(Control control)
        {
            ThemeTextFlags flags = ControlRenderer.GetThemeTextFlags(control);
            if (control.RightToLeft == RightToLeft.Yes) flags |= ThemeTextFlags.RightToLeft;
            // Hides mnemonic underlines when ControlRenderer says keyboard cues should not be
            // shown.
            if (!ControlRenderer.ShouldShowKeyboardCues(control)) flags |= ThemeTextFlags.PrefixHide;

            return flags;
        }

        #endregion

        #region GetStringFormat

        /// <summary>
        /// Builds a GDI+ format from the control's text alignment; alignment is resolved with
        /// rightToLeft false, and character trimming replaces the format's previous trimming mode.
        /// </summary>
        private static StringFormat GetStringFormat(ButtonInfo button)
        {
            StringFormat format = ControlRenderer.GetStringFormat(button.Control);
            format.LineAlignment = GetLineAlignment(button.TextAlign);
            format.Alignment = GetAlignment(button.TextAlign, false);
            format.Trimming = StringTrimming.Character;
            // Clearing LineLimit lets a partly visible last line still be drawn.
            format.FormatFlags &= ~StringFormatFlags.LineLimit;
            format.FormatFlags ^= StringFormatFlags.NoClip;
            return format;
        }

        #endregion

        #region GetAlignment

        /// <summary>
        /// Left alignments give Near, centre alignments give Center, and anything else, right
        /// alignments or a value with no bits set, gives Far; rightToLeft swaps Near and Far for
        /// the left and right cases.
        /// </summary>
        public static StringAlignment GetAlignment(ContentAlignment alignment, bool rightToLeft)
        {
            if ((alignment & (ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft)) != 0)
            {
                return rightToLeft ? StringAlignment.Far : StringAlignment.Near;
            }
            else if ((alignment & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0)
            {
                return StringAlignment.Center;
            }

            return rightToLeft ? StringAlignment.Near : StringAlignment.Far;
        }

        #endregion

        #region GetLineAlignment

        /// <summary>
        /// Top alignments give Near, middle alignments give Center, and bottom alignments or a
        /// value with no bits set give Far.
        /// </summary>
        public static StringAlignment GetLineAlignment(ContentAlignment alignment)
        {
            if ((alignment & (ContentAlignment.TopLeft | ContentAlignment.TopCenter | ContentAlignment.TopRight)) != 0)
            {
                return StringAlignment.Near;
            }
            else if ((alignment & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight)) != 0)
            {
                return StringAlignment.Center;
            }

            return StringAlignment.Far;
        }

        #endregion

        #region RtlTranslate

        /// <summary>
        /// Mirrors an alignment horizontally using the ContentAlignment bit layout, where each row
        /// is Left, Center and Right at bit shifts of 0, 1 and 2. Shifting left bits up by 2 makes
        /// them right bits, and the reverse for right bits; centre bits pass through. For example,
        /// MiddleLeft (16) becomes MiddleRight (64).
        /// </summary>
        public static ContentAlignment RtlTranslate(ContentAlignment alignment, bool rightToLeft)
        {
            if (rightToLeft)
            {
                return (ContentAlignment)(((int)(alignment & (ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft)) << 2) |
                    ((int)(alignment & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) >> 2) |
                    ((int)(alignment & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter))));
            }

            return alignment;
        }

        #endregion

        #region DrawLabel

        /// <summary>
        /// Labels use NoPart and state 0, so no theme element is drawn and the content rectangle is
        /// the full bounds.
        /// </summary>
        public static void DrawLabel(DeviceContext dc, Label label, Rectangle bounds, Rectangle clipBounds)
        {
            DrawLayout(dc, new ButtonInfo(label), bounds, NoPart, 0, 0);
        }

        #endregion

        #region DrawPushButton

        public static void DrawPushButton(DeviceContext dc, Button button, ThemeButtonState state, Rectangle bounds, Rectangle clipBounds)
        {
            // The MiddleLeft glyph alignment is passed only to fill the parameter; push buttons
            // never place a glyph.
            DrawLayout(dc, new ButtonInfo(button), bounds, PushButtonPart, GetPushButtonState(state), ContentAlignment.MiddleLeft);
        }

        /// <summary>
        /// Normal and any unlisted value fall through to PushButtonNormal.
        /// </summary>
        private static int GetPushButtonState(ThemeButtonState state)
        {
            switch (state)
            {
                // PushButton only enumerations
                case ThemeButtonState.Disabled: return PushButtonDisabled;
                case ThemeButtonState.Pressed: return PushButtonPressed;
                case ThemeButtonState.Hot: return PushButtonHot;
                case ThemeButtonState.Defaulted: return PushButtonDefaulted;
                default: return PushButtonNormal;
            }
        }

        #endregion

        #region DrawCheckBox

        public static void DrawCheckBox(DeviceContext dc, CheckBox checkBox, ThemeButtonState state, Rectangle bounds, Rectangle clipBounds)
        {
            // A check box with button appearance is drawn as a push button and gets push button
            // state numbers.
            int part = (checkBox.Appearance == Appearance.Button ? PushButtonPart : CheckBoxPart);
            DrawLayout(dc, new ButtonInfo(checkBox), bounds, part, GetCheckBoxState(checkBox, state), checkBox.CheckAlign);
        }

        private static int GetCheckBoxState(CheckBox checkBox, ThemeButtonState state)
        {
            // In button appearance, a disabled control wins first, then hover, then a press or a
            // checked state, so a checked check box looks pressed unless it is hovered.
            if (checkBox.Appearance == Appearance.Button)
            {
                // CheckBox as Button only enumerations
                if (!checkBox.Enabled) return PushButtonDisabled;
                if (state == ThemeButtonState.Hot) return PushButtonHot;
                if (state == ThemeButtonState.Pressed || checkBox.CheckState == CheckState.Checked) return PushButtonPressed;
                return PushButtonNormal;
            }
            else
            {
                // checkmarked states
                if (checkBox.CheckState == CheckState.Checked) switch (state)
                    {
                        case ThemeButtonState.Disabled: return CheckedDisabled;
                        case ThemeButtonState.Hot: return CheckedHot;
                        case ThemeButtonState.Normal: return CheckedNormal;
                        case ThemeButtonState.Pressed: return CheckedPressed;
                    }

                // unchecked states
                if (checkBox.CheckState == CheckState.Unchecked) switch (state)
                    {
                        case ThemeButtonState.Disabled: return UncheckedDisabled;
                        case ThemeButtonState.Hot: return UncheckedHot;
                        case ThemeButtonState.Normal: return UncheckedNormal;
                        case ThemeButtonState.Pressed: return UncheckedPressed;
                    }

                // indeterminate states
                switch (state)
                {
                    case ThemeButtonState.Disabled: return MixedDisabled;
                    case ThemeButtonState.Hot: return MixedHot;
                    case ThemeButtonState.Normal: return MixedNormal;
                    case ThemeButtonState.Pressed: return MixedPressed;
                }
            }

            return 0;
        }

        #endregion

        #region DrawRadioButton

        public static void DrawRadioButton(DeviceContext dc, RadioButton radioButton, ThemeButtonState state, Rectangle bounds, Rectangle clipBounds)
        {
            int part = (radioButton.Appearance == Appearance.Button ? PushButtonPart : RadioButtonPart);
            DrawLayout(dc, new ButtonInfo(radioButton), bounds, part, GetRadioButtonState(radioButton, state), radioButton.CheckAlign);
        }

        private static int GetRadioButtonState(RadioButton radioButton, ThemeButtonState state)
        {
            // The same precedence as check boxes in button appearance applies here: disabled
            // first, then hover, then pressed or checked.
            if (radioButton.Appearance == Appearance.Button)
            {
                // RadioButton as a Button only enumerations
                if (!radioButton.Enabled) return PushButtonDisabled;
                if (state == ThemeButtonState.Hot) return PushButtonHot;
                if (state == ThemeButtonState.Pressed || radioButton.Checked) return PushButtonPressed;
                return PushButtonNormal;
            }
            else
            {
                // checked states
                if (radioButton.Checked) switch (state)
                    {
                        case ThemeButtonState.Disabled: return CheckedDisabled;
                        case ThemeButtonState.Hot: return CheckedHot;
                        case ThemeButtonState.Normal: return CheckedNormal;
                        case ThemeButtonState.Pressed: return CheckedPressed;
                    }

                // unchecked states
                switch (state)
                {
                    case ThemeButtonState.Disabled: return UncheckedDisabled;
                    case ThemeButtonState.Hot: return UncheckedHot;
                    case ThemeButtonState.Normal: return UncheckedNormal;
                    case ThemeButtonState.Pressed: return UncheckedPressed;
                }
            }

            return 0;
        }

        #endregion

        #region DrawUpDownButtons

        public static void DrawUpDownButtons(DeviceContext dc, Control upDownButtons, ThemeButtonState upState, ThemeButtonState downState, Rectangle bounds, Rectangle clipBounds)
        {
            // Both halves are drawn with the control's window handle and clipped to clipBounds;
            // each half gets its own state so hover and press can differ between them.
            ThemePaint.Draw(dc.Handle, upDownButtons.Handle, ThemeClasses.Spin,
                SpinUpPart, GetUpDownButtonState(upDownButtons, upState), GetUpDownButtonBounds(bounds, false), clipBounds);
            ThemePaint.Draw(dc.Handle, upDownButtons.Handle, ThemeClasses.Spin,
                SpinDownPart, GetUpDownButtonState(upDownButtons, downState), GetUpDownButtonBounds(bounds, true), clipBounds);
        }

        /// <summary>
        /// The up half gets Height / 2 rounded down and the down half gets the rest, so a height of
        /// 21 splits into 10 and 11, with the down half starting 10 pixels below the top.
        /// </summary>
        public static Rectangle GetUpDownButtonBounds(Rectangle bounds, bool downButton)
        {
            if (downButton)
            {
                return Rectangle.FromLTRB(bounds.X, bounds.Y + bounds.Height / 2, bounds.Right, bounds.Bottom);
            }
            else
            {
                return new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 2);
            }
        }

        private static int GetUpDownButtonState(Control control, ThemeButtonState state)
        {
            // The control's Enabled flag overrides the passed state, and any state other than Hot
            // or Pressed draws as normal.
            if (!control.Enabled) return SpinDisabled;
            if (state == ThemeButtonState.Hot) return SpinHot;
            if (state == ThemeButtonState.Pressed) return SpinPressed;

            return SpinNormal;
        }

        #endregion

        #endregion
    }
}
