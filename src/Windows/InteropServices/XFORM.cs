using System;
using System.Runtime.InteropServices;

namespace Skybound.Windows.InteropServices
{
    /// <summary>
    /// Contains the values of a coordinate space transformation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct XFORM
    {
        /// <summary>
        /// Specifies the horizontal scaling factor.
        /// </summary>
        public Single eM11;

        /// <summary>
        /// Specifies the horizontal proportionality factor.
        /// </summary>
        public Single eM12;

        /// <summary>
        /// Specifies the vertical proportionality factor.
        /// </summary>
        public Single eM21;

        /// <summary>
        /// Specifies the vertical scaling factor.
        /// </summary>
        public Single eM22;

        /// <summary>
        /// Specifies the horizontal translation factor.
        /// </summary>
        public Single eDx;

        /// <summary>
        /// Specifies the vertical translation factor.
        /// </summary>
        public Single eDy;
    }
}
