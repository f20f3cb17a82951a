/*
 * Draws a spin control as two themed halves, the upper one from UpState and the lower one from
 * DownState, each turned into a theme state number by GetState.
 */
using System.Drawing;
using System.Windows.Forms;


namespace Skybound.VisualStyles.Rendering
{
	internal class UpDownRenderer : VisualStyleRenderer
	{
		private ControlState _upState;
		private ControlState _downState;
		
		public UpDownRenderer(Control upDown) : base(upDown)
		{
		}
		
		public UpDownRenderer()
		{
		}
		
		public ControlState UpState
		{
			get
			{
				return _upState;
			}
			set
			{
				_upState = value;
			}
		}
		
		public ControlState DownState
		{
			get
			{
				return _downState;
			}
			set
			{
				_downState = value;
			}
		}
		
		public static Rectangle GetUpBounds(Control c)
		{
			return new Rectangle(0, 0, c.Width, c.Height / 2);
		}
		
		/// <summary>
		/// The split is at Height / 2, so an odd height gives the extra pixel to the down half: a
		/// height of 21 gives an up half from 0 to 10 and a down half from 10 to 21.
		/// </summary>
		public static Rectangle GetDownBounds(Control c)
		{
			return Rectangle.FromLTRB(0, c.Height / 2, c.Width, c.Height);
		}
		
		public override void Render(Graphics g)
		{
			ThemePaint.Draw(g, Control, ThemeClasses.Spin, ThemeParts.SpinUp, GetState(UpState), GetUpBounds(Control), DrawBounds);
			ThemePaint.Draw(g, Control, ThemeClasses.Spin, ThemeParts.SpinDown, GetState(DownState), GetDownBounds(Control), DrawBounds);
		}
		
		/// <summary>
		/// Enabled is checked first, so a disabled control overrides a Pressed or Hot arrow state.
		/// </summary>
		private int GetState(ControlState state)
		{
			if (!Control.Enabled)
			{
				return 4;
			}
			
			if (state == ControlState.Pressed)
			{
				return 3;
			}
			else if (state == ControlState.Hot)
			{
				return 2;
			}
			
			return 1;
		}
	}
}
