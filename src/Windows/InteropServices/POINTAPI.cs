using System.Runtime.InteropServices;

namespace Skybound.Windows.InteropServices
{
    /// <summary>
    /// Defines the x- and y-coordinates of a point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct POINTAPI
    {
        public int X;
        public int Y;

        public POINTAPI(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
