using System;

namespace Skybound.Windows.Graphics
{
    /// <summary>
    /// Specifies the alignment of text drawn on a device context.
    /// </summary>
    [Flags]
    internal enum WindowsTextAlignment
    {
        /// <summary>
        /// The baseline on which a character sits.
        /// </summary>
        BaseLine = 0x00000018,

        /// <summary>
        /// Aligns the text's bottom edge.
        /// </summary>
        Bottom = 0x00000008,

        /// <summary>
        /// Centers about the point.
        /// </summary>
        Center = 0x00000006,

        /// <summary>
        /// Use the default alignment settings.
        /// </summary>
        Default = 0x00000000,

        /// <summary>
        /// Align the left edge of the text.
        /// </summary>
        Left = 0x00000000,

        /// <summary>
        /// Do not update the current position after each text output call.
        /// </summary>
        NoUpdateCP = 0x00000000,

        /// <summary>
        /// Align the right edge of the text.
        /// </summary>
        Right = 0x00000002,

        /// <summary>
        /// The text will be displayed from right to left.
        /// This constant is valid only when the supplied font is Hebrew or Arabic.
        /// </summary>
        RtlReading = 0x00000100,

        /// <summary>
        /// Aligns with the top edge of the text.
        /// </summary>
        Top = 0x00000000,

        /// <summary>
        /// Update the current position after each text output call.
        /// </summary>
        UpdateCP = 0x00000001,

        /// <summary>
        /// Aligns the reference point with the character's baseline. This value must be used in conjunction with the
        /// <see cref="Left"/>, <see cref="Right"/>, or <see cref="Center"/> flags
        /// </summary>
        VerticalBaseLine = 0x00000018,

        /// <summary>
        /// Centers about the point.
        /// </summary>
        VerticalCenter = 0x00000006
    }
}
