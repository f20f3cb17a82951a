/*
 * Draws a push button. The Button constructor copies the button's text and image alignments, and
 * text and image layout uses bounds inset by five pixels.
 */
using System.Windows.Forms;


namespace Skybound.VisualStyles.Rendering
{
	internal class ButtonRenderer : ButtonRendererBase
	{
		public ButtonRenderer(Button button) : base(button)
		{
			TextAlign = button.TextAlign;
			ImageAlign = button.ImageAlign;
		}
		
		public ButtonRenderer()
		{
		}

		/// <summary>
		/// Five pixels come off each side, so bounds of 0,0,100,30 give 5,5,90,20.
		/// </summary>
		protected override System.Drawing.Rectangle GetContentBounds()
		{
			// provide proper margin around bounds based on border
			return new System.Drawing.Rectangle(
				Bounds.X + 5,
				Bounds.Y + 5,
				Bounds.Width - 10,
				Bounds.Height - 10);
		}

		protected override int BackgroundPartId
		{
			get
			{
				return ThemeParts.ButtonPushButton;
			}
		}

		protected override int StateId
		{
			get
			{
				return (int)State;
			}
		}

		public override void Render(System.Drawing.Graphics g)
		{
			base.Render(g);
		}
	}
}
