using System;
using System.Runtime.InteropServices;

namespace Skybound.Windows.InteropServices
{
	/// <summary>
	/// P/Invoke declarations for comctl32.
	/// </summary>
	sealed class ComCtl32
	{
		[DllImport("comctl32")]
		public static extern bool ImageList_Draw(IntPtr himl, int i, IntPtr hdcDst, int x, int y, int fStyle);
	}
}
