using System.Runtime.InteropServices;

namespace Skybound.Windows.InteropServices
{
    /// <summary>
    /// Specifies the width and height of a rectangle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SIZE
    {
        /// <summary>
        /// Specifies the rectangle's width.
        /// </summary>
        public int cx;

        /// <summary>
        /// Specifies the rectangle's height.
        /// </summary>
        public int cy;
    }
}
