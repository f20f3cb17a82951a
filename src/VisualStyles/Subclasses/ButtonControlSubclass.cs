using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Skybound.Windows.Graphics;
using Skybound.Windows.InteropServices;
using Skybound.VisualStyles.Rendering;
using ButtonRenderer = Skybound.VisualStyles.Rendering.ButtonRenderer;
using TrackBarRenderer = Skybound.VisualStyles.Rendering.TrackBarRenderer;

namespace Skybound.VisualStyles.Subclasses
{
    internal sealed class ButtonControlSubclass : ControlSubclass
    {
        // Type of Button control (ie: Button, CheckBox, RadioButton, TrackBar)
        private ButtonControlType ControlType;

        // Shared data
        private static Control _HotControl;
        private static Control _FocusedControl;
        private static bool _IsMouseDown;

        public ButtonControlSubclass(Control control)
            : base(control)
        {
            // The order matters because the up/down button window is identified only by its
            // parent; any other control throws and cannot be subclassed.
            if (control is Button) ControlType = ButtonControlType.Button;
            else if (control is CheckBox) ControlType = ButtonControlType.CheckBox;
            else if (control is RadioButton) ControlType = ButtonControlType.RadioButton;
            else if (control is TrackBar) ControlType = ButtonControlType.TrackBar;
            else if (control.Parent is UpDownBase) ControlType = ButtonControlType.UpDownButtons;
            else throw new Exception();
        }

        /// <summary>
        /// Hover, focus and press state is static and shared by every subclassed control, since
        /// only one control can be hot, focused or pressed at a time.
        /// </summary>
        private static Control HotControl
        {
            get { return _HotControl; }
            set
            {
                // Both the old and the new control are invalidated so that one drops its hot look
                // and the other gains it.
                if (_HotControl != value)
                {
                    if (_HotControl != null)
                        _HotControl.Invalidate();

                    _HotControl = value;

                    if (_HotControl != null)
                        _HotControl.Invalidate();
                }
            }
        }

        private static Control FocusedControl
        {
            get { return _FocusedControl; }
            set
            {
                if (_FocusedControl != value)
                {
                    if (_FocusedControl != null)
                        _FocusedControl.Invalidate();

                    _FocusedControl = value;

                    if (_FocusedControl != null)
                        _FocusedControl.Invalidate();
                }
            }
        }

        private static bool IsMouseDown
        {
            get { return _IsMouseDown; }
            set
            {
                // Both invalidations target the same HotControl; setting the same value again
                // causes no repaint.
                if (_IsMouseDown != value)
                {
                    // Invalidate the HotControl immediatly so that we're not waiting for a WM_MOUSEMOVE message
                    if (_HotControl != null)
                        _HotControl.Invalidate();

                    _IsMouseDown = value;

                    if (_HotControl != null)
                        _HotControl.Invalidate();
                }
            }
        }

        private static bool IsSpaceBarDown
        {
            get
            {
                int state = User32.GetAsyncKeyState(Keys.Space);
                // GetAsyncKeyState sets the high bit while the key is down and the low bit if it
                // was pressed since the last call; only the high bit tells that it is down now.
                return (state & 0x8000) != 0;
            }
        }

        protected override bool ProcessMessage(ref Message m)
        {
            switch (m.Msg)
            {
                // CheckBox/RadioButton messages
                case Msgs.WM_SETFOCUS:
                    FocusedControl = Control.FromHandle(m.HWnd);
                    return false; // Process default window procedure as well

                case Msgs.WM_KILLFOCUS:
                    // If this control lost focus while it is the focused control, release the pressed
                    // state when it is also hot, so that it is repainted unpressed.
                    Control control = Control.FromHandle(m.HWnd);
                    // Only clears state the losing control owns, so a focus change that already
                    // moved FocusedControl elsewhere is left alone.
                    if (FocusedControl == control)
                    {
                        if (HotControl == control)
                            IsMouseDown = false;

                        FocusedControl = null;
                    }
                    return false; // Process default window procedure as well

                // Mouse move/down/up/leave tracking
                case Msgs.WM_MOUSEMOVE:
                    return WmMouseMove(ref m);

                case Msgs.WM_LBUTTONDOWN:
                    IsMouseDown = true;

                    // The message is handed on here, not by returning false, so the check on the
                    // next lines runs after the default handling.
                    BaseWndProc(ref m);

                    // The default procedure runs the button's modal mouse capture loop and returns
                    // only after release; if the left button is no longer down (high bit clear),
                    // the press ended inside that call, so the pressed look is cleared here.
                    if ((User32.GetAsyncKeyState(Keys.LButton) >> 15) == 0)
                        IsMouseDown = false;

                    // Don't call base wndproc again
                    return true;

                case Msgs.WM_LBUTTONDBLCLK:
                    IsMouseDown = true;

                    return false; // Process default window procedure as well

                // Clearing the flag before default processing ensures that any repaint triggered
                // by the click is drawn unpressed.
                case Msgs.WM_LBUTTONUP: // 'UP' operation requires IsMouseDown property be false
                    IsMouseDown = false;

                    return false; // Process default window procedure as well

                case Msgs.WM_MOUSELEAVE:
                    // If this is the last known HotControl, remove our hot tracking
                    if (HotControl == Control)
                        HotControl = null;

                    break;

                // Custom paint requests
                case Msgs.WM_PAINT:
                case Msgs.WM_ERASEBKGND:
                case Msgs.WM_PRINTCLIENT:
                    // Only ButtonBase controls with FlatStyle.Standard get themed painting; other
                    // flat styles are painted by the control itself, and handling the message here
                    // prevents the base class from painting over them.
                    if ((ControlType == ButtonControlType.Button ||
                        ControlType == ButtonControlType.CheckBox ||
                        ControlType == ButtonControlType.RadioButton) &&
                        (Control as ButtonBase).FlatStyle != FlatStyle.Standard)
                    {
                        BaseWndProc(ref m);
                        return true; // Don't call base wndproc again
                    }
                    break;
            }

            return base.ProcessMessage(ref m);
        }

        private bool WmMouseMove(ref Message m)
        {
            // While the mouse is down, the control only stays hot while the pointer is inside it
            if ((IsMouseDown) && !Control.ClientRectangle.Contains(new Point((int)m.LParam)))
                HotControl = null;
            else
                HotControl = Control;

            // For UpDown buttons
            if (Control.Parent is UpDownBase)
            {
                // The up/down buttons are two parts in one window, so each move repaints to update
                // which half is hot even when the hot control is unchanged.
                Control.Invalidate();
            }

            return false;
        }

        // Buttons supports painting but invokes the system paint on FlatStyle other than Standard
        protected override bool SupportPaintControl
        {
            get
            {
                return true;
            }
        }

        // Paints the control
        protected override void PaintControl(DeviceContext dc, PaintControlFlags flags, Rectangle bounds, Rectangle clipBounds)
        {
            switch (ControlType)
            {
                case ButtonControlType.Button:
                    ButtonRenderer.DrawPushButton(dc, Control as Button, GetButtonState(), bounds, clipBounds);
                    break;
                case ButtonControlType.CheckBox:
                    ButtonRenderer.DrawCheckBox(dc, Control as CheckBox, GetButtonState(), bounds, clipBounds);
                    break;
                case ButtonControlType.RadioButton:
                    ButtonRenderer.DrawRadioButton(dc, Control as RadioButton, GetButtonState(), bounds, clipBounds);
                    break;
                case ButtonControlType.TrackBar:
                    TrackBarRenderer.DrawTrackBar(dc, Control as TrackBar, GetButtonState(), bounds, clipBounds);
                    break;
                case ButtonControlType.UpDownButtons:
                    ButtonRenderer.DrawUpDownButtons(dc, Control, GetUpDownState(false), GetUpDownState(true), bounds, clipBounds);
                    break;
            }
        }

        // Get current state of control
        private ThemeButtonState GetButtonState()
        {
            // Disabled always takes priority over every other state.
            if (!Control.Enabled)
            {
                return ThemeButtonState.Disabled;
            }
            else if (ControlType == ButtonControlType.TrackBar)
            {
                Rectangle thumb = TrackBarRenderer.GetThumbRectangle(Control as TrackBar);
                // For a track bar only the thumb reacts to the mouse; a focused bar with the
                // pointer elsewhere is drawn as Defaulted.
                if (thumb.Contains(Control.PointToClient(Control.MousePosition)))
                {
                    return IsMouseDown ? ThemeButtonState.Pressed : ThemeButtonState.Hot;
                }
                else if (Control.Focused)
                {
                    return ThemeButtonState.Defaulted;
                }
            }
            else
            {
                // A pressed look requires focus, plus either a mouse press while hot or a held
                // space bar.
                if (Control == FocusedControl &&
                    ((Control == HotControl && IsMouseDown) || IsSpaceBarDown))
                {
                    return ThemeButtonState.Pressed;
                }
                else if (Control == HotControl)
                {
                    return ThemeButtonState.Hot;
                }
                else if (ControlType == ButtonControlType.Button && IsDefaultButton(Control as Button))
                {
                    return ThemeButtonState.Defaulted;
                }
            }

            return ThemeButtonState.Normal;
        }

        // Get current state of the up/down buttons
        private ThemeButtonState GetUpDownState(bool downButton)
        {
            // The pointer is tested against each half separately, so only the half under it
            // appears hot or pressed.
            Rectangle rect = ButtonRenderer.GetUpDownButtonBounds(Control.ClientRectangle, downButton);
            if (rect.Contains(Control.PointToClient(Control.MousePosition)))
            {
                return IsMouseDown ? ThemeButtonState.Pressed : ThemeButtonState.Hot;
            }
            return ThemeButtonState.Normal;
        }

        // Checks whether a button is currently the default button
        private static bool IsDefaultButton(Button button)
        {
            // IsDefault is a non-public Button property read by reflection; if it is absent,
            // GetProperty returns null and this call throws.
            return (bool)button.GetType().GetProperty("IsDefault", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(button, null);
        }

        // Control type enum
        private enum ButtonControlType
        {
            Button,
            CheckBox,
            RadioButton,
            TrackBar,
            UpDownButtons,
        }
    }
}
