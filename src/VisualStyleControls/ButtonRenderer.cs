using System.Drawing;
using System.Windows.Forms;
using Skybound.VisualStyles;

namespace VisualStyleControls {
	/// <summary>Button rendering class.</summary>
	internal class ButtonRenderer : ButtonBaseRenderer {
		/// <summary>Creates a new instance of the <see cref="ButtonRenderer"/> class.</summary>
		/// <param name="button">The <see cref="System.Windows.Forms.Button"/> to render.</param>
		public ButtonRenderer(System.Windows.Forms.Button button) : base(button) {
			TextAlign = button.TextAlign;
			ImageAlign = button.ImageAlign;
		}

		/// <summary>Creates a new instance of the <see cref="ButtonRenderer"/> class.</summary>
		public ButtonRenderer() {
		}

		/// <summary>Gets the rectangle for content, for this button.</summary>
		protected override Rectangle GetInnerRect() {
			// Content is inset 4 pixels left and right and 5 top and bottom; a button narrower
			// than 8 or lower than 10 yields a negative size.
			return new Rectangle(Bounds.X + 4, Bounds.Y + 5, Bounds.Width - 8, Bounds.Height - 10);
		}

		/// <summary>Gets the border width setting for this button.</summary>
		protected override int BorderWidth {
			get { return 1; }
		}

		/// <summary>Gets the state setting for this button.</summary>
		protected override int StateIndex {
			// The state index is the plain integer value of ui, so the order of its values must
			// match the theme's button states.
			get { return (int)ui; }
		}

		/// <summary>Paints the button.</summary>
		/// <param name="g">The <see cref="Graphics"/> to paint on.</param>
		public override void Paint(Graphics g) {
			// Only defers to the base painter; kept so that a Button-specific step has an obvious
			// place.
			base.Paint(g);
		}
	}
}
