using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Skybound.Windows.Graphics
{
	/// <summary>
	/// Wraps a Win32 HFONT created from a logical font; the object owns the handle.
	/// </summary>
	internal class WindowsFont : WindowsGraphicsObject
	{
		/// <summary>Creates a font handle from a .NET font.</summary>
		public WindowsFont(Font font) : this(ToLogFont(font))
		{
		}

		/// <summary>Creates a font handle from a logical font.</summary>
		public WindowsFont(LOGFONT logFont) : base(CreateFontIndirect(logFont), true)
		{
		}

		private static LOGFONT ToLogFont(Font font)
		{
			LOGFONT logFont = new LOGFONT();
			font.ToLogFont(logFont);
			return logFont;
		}

		[DllImport("gdi32", CharSet = CharSet.Auto)]
		private extern static IntPtr CreateFontIndirect([In] LOGFONT lplf);

		/// <summary>
		/// The logical font that Font.ToLogFont fills; a class, so it is filled in place.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public class LOGFONT
		{
			public int lfHeight;
			public int lfWidth;
			public int lfEscapement;
			public int lfOrientation;
			public int lfWeight;
			public byte lfItalic;
			public byte lfUnderline;
			public byte lfStrikeOut;
			public byte lfCharSet;
			public byte lfOutPrecision;
			public byte lfClipPrecision;
			public byte lfQuality;
			public byte lfPitchAndFamily;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string lfFaceName;
		}
	}
}
