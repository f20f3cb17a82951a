using System.Drawing;
using System.Windows.Forms;
using Skybound.VisualStyles;

namespace VisualStyleControls {
	/// <summary>Spinner rendering class.</summary>
	internal class SpinButtonRenderer : RendererBase {
		private PressState _upState;
		private PressState _downState;

		/// <summary>Creates a new instance of the <see cref="SpinButtonRenderer"/> class.</summary>
		/// <param name="upDown">The control to render.</param>
		public SpinButtonRenderer(Control upDown) : base(upDown) {
		}

		/// <summary>Creates a new instance of the <see cref="SpinButtonRenderer"/> class.</summary>
		public SpinButtonRenderer() {
		}

		/// <summary>The visual state of the up arrow.</summary>
		public PressState UpButtonState {
			get { return _upState; }
			set { _upState = value; }
		}

		/// <summary>The visual state of the down arrow.</summary>
		public PressState DownButtonState {
			get { return _downState; }
			set { _downState = value; }
		}

		/// <summary>Gets the client rectangle of the up arrow.</summary>
		/// <param name="upDown">The control to retrieve.</param>
		public static Rectangle GetUpperHalf(Control upDown) {
			// With an odd height the lower half gets the extra pixel: height 21 gives an up rect
			// of 10 and a down rect from 10 to 21.
			return new Rectangle(0, 0, upDown.Width, upDown.Height/2);
		}

		/// <summary>Gets the client rectangle of the down arrow.</summary>
		/// <param name="upDown">The control to retrieve.</param>
		public static Rectangle GetLowerHalf(Control upDown) {
			return Rectangle.FromLTRB(0, upDown.Height/2, upDown.Width, upDown.Height);
		}

		/// <summary>Paints the spinner.</summary>
		/// <param name="g">The <see cref="Graphics"/> to paint on.</param>
		public override void Paint(Graphics g) {
			// Both halves share ContentBounds as the clip, so each arrow is drawn into its own
			// half but clipped to the same area.
			ThemePaint.Draw(g, OwnerControl, ThemeClasses.Spin, ThemeParts.SpinUp, ToInt(_upState), GetUpperHalf(OwnerControl), ContentBounds);
			ThemePaint.Draw(g, OwnerControl, ThemeClasses.Spin, ThemeParts.SpinDown, ToInt(_downState), GetLowerHalf(OwnerControl), ContentBounds);
		}

		private int ToInt(PressState state) {
			// A disabled control overrides any press state, so a stale Pressed or Hot value never
			// shows on a disabled spinner.
			if (!OwnerControl.Enabled)
				return 4;
			if (state == PressState.Pressed)
				return 3;
			if (state == PressState.Hot)
				return 2;
			// Any state that is neither Pressed nor Hot, including the default, maps to the normal
			// look.
			return 1;
		}
	}
}
