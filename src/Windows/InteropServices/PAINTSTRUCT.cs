using System;
using System.Runtime.InteropServices;

namespace Skybound.Windows.InteropServices
{
    /// <summary>
    /// Contains information for an application.
    /// This information can be used to paint the client area of a window owned by that application.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PAINTSTRUCT
    {
        /// <summary>
        /// A handle to the display device context to be used for painting.
        /// </summary>
        public IntPtr hdc;

        /// <summary>
        /// Indicates whether the background must be erased(nonzero) or not (zero).
        /// </summary>
        public int fErase;

        /// <summary>
        /// A RECT structure that specifies the upper left and lower right corners of the rectangle in which the painting is requested.
        /// </summary>
        public RECT rcPaint;

        /// <summary>
        /// Reserved; used internally by the system.
        /// </summary>
        public int fRestore;

        /// <summary>
        /// Reserved; used internally by the system.
        /// </summary>
        public int fIncUpdate;

        /// <summary>
        /// Reserved; used internally by the system.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] rgbReserved;
    }
}
