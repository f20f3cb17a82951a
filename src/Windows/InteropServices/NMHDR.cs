using System;
using System.Runtime.InteropServices;

namespace Skybound.Windows.InteropServices
{
    /// <summary>
    /// Contains information about a notification message. (The NMHDR structure is also referred to as a notification header structure.)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NMHDR
    {
        /// <summary>
        /// Window handle to the control sending a message.
        /// </summary>
        public IntPtr hwndFrom;

        /// <summary>
        /// Identifier of the control sending a message.
        /// </summary>
        public int idfrom;

        /// <summary>
        /// Specifies the notification code. This member can be a control-defined notification code or one of the common notification codes.
        /// </summary>
        public int code;
    }
}
