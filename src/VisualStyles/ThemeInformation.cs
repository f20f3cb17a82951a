using System;
using System.Windows.Forms;

namespace Skybound.VisualStyles
{
	/// <summary>
	/// Holds what is known of the system's visual styles and tells when the theme changes.
	/// </summary>
	internal sealed class ThemeInformation
	{
		private const int WM_THEMECHANGED = 0x031A;

		private static bool _IsRead;
		private static bool _VisualStylesEnabled;
		private static Control _ThemeControl;

		private ThemeInformation()
		{
		}

		/// <summary>
		/// Raised after the theme information has been read again because the theme changed.
		/// </summary>
		public static event EventHandler ThemeChanged;

		/// <summary>
		/// Gets whether the system supports themes and the application is themed.
		/// </summary>
		public static bool VisualStylesSupported
		{
			get { return OSFeature.Feature.IsPresent(OSFeature.Themes) && UxTheme.IsAppThemed(); }
		}

		/// <summary>
		/// Gets whether visual styles were in use when the theme information was last read.
		/// </summary>
		public static bool VisualStylesEnabled
		{
			get
			{
				if (!_IsRead) UpdateThemeInformation();
				return _VisualStylesEnabled;
			}
		}

		/// <summary>
		/// Reads the theme information again.
		/// </summary>
		public static void UpdateThemeInformation()
		{
			_VisualStylesEnabled = VisualStylesSupported;
			_IsRead = true;
		}

		/// <summary>
		/// Gets the hidden control whose window opens theme data when no control is given.
		/// </summary>
		public static Control ThemeControl
		{
			get
			{
				// Its window is made when a caller first reads its Handle.
				if (_ThemeControl == null) _ThemeControl = new ThemeListener();
				return _ThemeControl;
			}
		}

		private class ThemeListener : Control
		{
			public ThemeListener()
			{
				Visible = false;
			}

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == WM_THEMECHANGED)
				{
					UpdateThemeInformation();
					if (ThemeChanged != null) ThemeChanged(null, EventArgs.Empty);
				}
				base.WndProc(ref m);
			}
		}
	}
}
