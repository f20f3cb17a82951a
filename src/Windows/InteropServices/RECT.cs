/*
 * Mirrors the Win32 rectangle as four ints laid out in declared order so that it can be marshaled.
 * It converts to and from System.Drawing.Rectangle.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Skybound.Windows.InteropServices
{
    /// <summary>
    /// Defines a rectangle by the coordinates of its upper-left and lower-right corners.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Right and Bottom take Rectangle's exclusive edges. For example, X 10, Y 20, 30 wide and
        /// 40 high becomes Left 10, Top 20, Right 40, Bottom 60, and ToRectangle gives back the
        /// same rectangle.
        /// </summary>
        public RECT(Rectangle rectangle)
            : this(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom)
        {
        }

        public Rectangle ToRectangle()
        {
            return Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }
    }
}
