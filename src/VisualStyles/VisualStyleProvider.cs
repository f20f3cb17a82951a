using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Skybound.VisualStyles.Subclasses;


namespace Skybound.VisualStyles
{
	/// <summary>
	/// Performs the functions necessary to make the system apply XP visual styles to third-party controls.
	/// </summary>
	/// <remarks>
	/// You do not need to use this class directly, even if you want visual styles enabled.
	/// </remarks>
	[EditorBrowsable(EditorBrowsableState.Never), ToolboxItem(false)]
	[ProvideProperty("VisualStyleSupport", typeof(Control))]
	public class VisualStyleProvider : Component, IExtenderProvider
	{

		public VisualStyleProvider()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("EnableVisualStyles() is deprecated.  Use VisualStyleContext.Create() instead.")]
		public static void EnableVisualStyles()
		{
			// Kept in a static field so the exit handler can dispose it later.
			_EnableVisualStylesInScope = EnableVisualStylesInScope(true);

			// Dispose of the visual style context on application exit. This fixes intermittent errors thrown during shut down.
			if (!(_EnableVisualStylesInScope is VisualStyleContext.NullVisualStyleContext))
				Application.ApplicationExit += new EventHandler(OnApplicationExit);
		}

		private static void OnApplicationExit(object sender, EventArgs e)
		{
			if (_EnableVisualStylesInScope != null)
				_EnableVisualStylesInScope.Dispose();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("EnableVisualStylesInScope() is deprecated.  Use VisualStyleContext.Create() instead.")]
		public static IDisposable EnableVisualStylesInScope(bool enable)
		{
			// The enhanced default is switched off before the context is created.
			if (enable)
				VisualStyleFilter.SetEnhancedDefault(false);

			// Callers always get an IDisposable back, even with enable false.
			return enable ? VisualStyleContext.Create() : new VisualStyleContext.NullVisualStyleContext();
		}

		bool IExtenderProvider.CanExtend(object control)
		{
			// Must come before the list below because LinkLabel derives from Label and would
			// otherwise be accepted.
			if (control is LinkLabel)
				return false;	// LinkLabel has its own visual style control

			// Checked before TextBox so an up-down's inner edit box is rejected;
			// UpDownBaseSubclass passes the theme state on to these children.
			if (control is Control && (control as Control).Parent is UpDownBase)
				return false;	// The control is a subcontrol of an UpDownBase

			return (control is CheckBox ||
				control is RadioButton ||
				control is GroupBox ||
				control is Label ||
				control is Panel ||
				control is PictureBox ||
				control is Button ||
				control is UserControl ||
				control is TrackBar ||
				control is UpDownBase ||
				control is TextBox ||
				control is CheckedListBox ||
				control is TabControl);
		}

		public void SetVisualStyleSupport(Control control, bool value)
		{
			// Unsupported controls are ignored without error, and the getter reports false for
			// them.
			if (!(this as IExtenderProvider).CanExtend(control))
				return;

			VisualStyleFilter.SetVisualStyleEnhancedInternal(control, value ? VisualStyleEnhanced.Yes : VisualStyleEnhanced.No, this.DesignMode);
		}

		[Description("Indicates whether visual style support is enabled for the current control.")]
		public bool GetVisualStyleSupport(Control control)
		{
			if (!(this as IExtenderProvider).CanExtend(control))
				return false;

			return VisualStyleFilter.Global.GetVisualStyleEnhanced(control) == VisualStyleEnhanced.Yes;
		}

		public static bool ShouldShowFocusCues(Control control)
		{
			// Reads a non-public property by reflection; the cast assumes it exists on the
			// control's type and is bool.
			return (bool) control.GetType().GetProperty("ShowFocusCues", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control, null);
		}

		public static bool ShouldShowKeyboardCues(Control control)
		{
			return (bool) control.GetType().GetProperty("ShowKeyboardCues", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control, null);
		}

		static IDisposable _EnableVisualStylesInScope;

	}

}
