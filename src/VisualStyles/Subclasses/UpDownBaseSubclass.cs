/*
 * Propagates the theme-disabled flag of an UpDownBase to its child controls: setting it stores the
 * value, then copies it to each child's subclass, skipping children without one.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace Skybound.VisualStyles.Subclasses
{
	internal sealed class UpDownBaseSubclass : ContainerControlSubclass
	{

		public UpDownBaseSubclass(UpDownBase upDown) : base(upDown)
		{
		}

		public override bool IsThemeDisabled
		{
			get
			{
				return base.IsThemeDisabled;
			}
			set
			{
				base.IsThemeDisabled = value;

				foreach (Control subControl in (Control as UpDownBase).Controls)
				{
					ControlSubclass subClass = ControlSubclass.GetSubclass(subControl);
					if (subClass != null)
						subClass.IsThemeDisabled = value;
				}
			}
		}

	}

}
