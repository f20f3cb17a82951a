using System.Collections;
using System.Windows.Forms;
using Skybound.VisualStyles.Subclasses;

namespace Skybound.VisualStyles
{
	/// <summary>
	/// Keeps the visual style setting of each control and decides which controls are themed.
	/// </summary>
	internal sealed class VisualStyleFilter
	{
		/// <summary>
		/// The filter whose settings the provider reads and writes.
		/// </summary>
		public static readonly VisualStyleFilter Global = new VisualStyleFilter();

		private static bool EnhancedDefault = true;

		private Hashtable Settings = new Hashtable();

		private VisualStyleFilter()
		{
		}

		public VisualStyleEnhanced GetVisualStyleEnhanced(Control control)
		{
			object value = Settings[control];
			return value == null ? VisualStyleEnhanced.Default : (VisualStyleEnhanced)value;
		}

		/// <summary>
		/// Sets whether controls left at Default draw their text with the theme.
		/// </summary>
		public static void SetEnhancedDefault(bool value)
		{
			EnhancedDefault = value;
		}

		public static void SetVisualStyleEnhancedInternal(Control control, VisualStyleEnhanced value, bool designMode)
		{
			Global.Settings[control] = value;

			// In the designer only the value is kept; the control is themed at run time.
			if (!designMode)
				ControlSubclass.SetSubclassed(control, value != VisualStyleEnhanced.No);
		}

		/// <summary>
		/// Determines whether the control may be themed at all.
		/// </summary>
		public static bool IsVisualStyleEnhanced(Control control)
		{
			return Global.GetVisualStyleEnhanced(control) != VisualStyleEnhanced.No;
		}

		/// <summary>
		/// Determines whether the control's text is drawn with the theme's text call.
		/// </summary>
		public static bool IsVisualStyleTextEnhanced(Control control)
		{
			switch (Global.GetVisualStyleEnhanced(control))
			{
				case VisualStyleEnhanced.Yes: return true;
				case VisualStyleEnhanced.No: return false;
				default: return EnhancedDefault;
			}
		}
	}
}
