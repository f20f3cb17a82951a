/*
 * Declares the uxtheme entry points and native structures used by ThemePaint. Theme functions
 * returning int give an HRESULT, and callers treat 0 as success. The TMT constants are property
 * identifiers passed to GetThemeMargins and GetThemeMetric. The structures are laid out
 * sequentially, so their field order must match the native definitions for marshaling to work.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Skybound.VisualStyles
{
	/// <summary>
	///		UXTheme.dll Interop Stub.
	/// </summary>
	[SuppressUnmanagedCodeSecurity()]
	internal sealed class UxTheme
	{
		/// <summary>
		/// The margin constants select which margin set GetThemeMargins returns in
		/// ThemePaint.AdjustRectangle.
		/// </summary>
		public const int TMT_SIZINGMARGINS = 3601;
		public const int TMT_CONTENTMARGINS = 3602;

		/// <summary>
		/// Property IDs read through GetThemeMetric for the border width and the progress chunk
		/// size and spacing.
		/// </summary>
		public const int TMT_BORDERSIZE = 2403;
		public const int TMT_PROGRESSCHUNKSIZE = 2411;
		public const int TMT_PROGRESSSPACESIZE = 2412;

		[DllImportAttribute("uxtheme", CharSet=CharSet.Unicode)]
		public static extern IntPtr OpenThemeData(
			IntPtr hwnd,
			string pszClassList);

		[DllImportAttribute("uxtheme", CharSet=CharSet.Unicode)]
		public static extern bool CloseThemeData(IntPtr hTheme);

		[DllImportAttribute("uxtheme", CharSet=CharSet.Unicode)]
		public static extern int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, ref RECT pRect, ref RECT pClipRect);

		[DllImport("uxtheme", CharSet=CharSet.Unicode)]
		public static extern int DrawThemeBackgroundEx(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, ref RECT pRect, ref DTBGOPTS pOptions);

		[DllImportAttribute("uxtheme", CharSet=CharSet.Unicode)]
		public static extern int DrawThemeParentBackground(IntPtr hwnd, IntPtr hdc, ref RECT prc);

		[DllImportAttribute("uxtheme", CharSet=CharSet.Unicode)]
		public static extern int GetThemeColor(IntPtr hTheme, int partId, int stateId, int propId, out int color);

		[DllImportAttribute("uxtheme", CharSet=CharSet.Unicode)]
		public static extern int GetThemeMargins(IntPtr hTheme, IntPtr hdc, int partId, int stateId, int propId, ref RECT pRect, out MARGINS pMargins);

		[DllImportAttribute("uxtheme", CharSet=CharSet.Unicode)]
		public static extern int GetThemeMetric(IntPtr hTheme, IntPtr hdc, int partId, int stateId, int propId, out int piVal);

		[DllImportAttribute("uxtheme", CharSet=CharSet.Unicode)]
		public static extern int GetThemeEnumValue(IntPtr hTheme, int partId, int stateId, int propId, out int piVal);

		[DllImport("uxtheme", CharSet=CharSet.Unicode)]
		public static extern int DrawThemeText(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, [MarshalAs(UnmanagedType.LPWStr)]String pszText, int iCharCount, int dwTextFlag, int dwTextFlags2, ref RECT pRect);

		/// <summary>
		/// cchMaxBuffChars is a character count. ThemePaint passes one less than the StringBuilder
		/// capacity.
		/// </summary>
		[DllImport("uxtheme", CharSet=CharSet.Unicode)]
		public static extern int GetThemeFilename(IntPtr hTheme, int iPartId, int iStateId, int iPropId, StringBuilder pszThemeFilename, int cchMaxBuffChars);

		[DllImport("uxtheme", CharSet=CharSet.Unicode, ExactSpelling=true)]
		public static extern int GetCurrentThemeName(StringBuilder stringThemeName, int lengthThemeName, StringBuilder stringColorName, int lengthColorName, StringBuilder stringSizeName, int lengthSizeName);

		[DllImport("uxtheme", ExactSpelling=true)]
		public static extern bool IsAppThemed( );

		private UxTheme()
		{
		}

		#region Structures
				
		/// <summary>
		/// Stores edges rather than a size. For example, Rectangle (5, 5, 10, 10) becomes Left 5,
		/// Top 5, Right 15, Bottom 15.
		/// </summary>
		public struct RECT 
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			public RECT(Rectangle r)
			{
				this.Left = r.Left;
				this.Top = r.Top;
				this.Right = r.Right;
				this.Bottom = r.Bottom;
			}
		}

		/// <summary>
		/// Callers must set dwSize to the marshaled size of this struct before passing it.
		/// </summary>
		public struct DTBGOPTS
		{
			public int dwSize;
			public int dwFlags;
			public RECT rcClip;
		}

		/// <summary>
		/// Right comes before Top here, matching the native order. AdjustRectangle reads the fields
		/// by name.
		/// </summary>
		public struct MARGINS 
		{ 
			public int cxLeftWidth; 
			public int cxRightWidth; 
			public int cyTopHeight; 
			public int cyBottomHeight; 
		}
	
		#endregion
	}
}	
