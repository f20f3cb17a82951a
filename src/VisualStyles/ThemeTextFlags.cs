using Skybound.Windows.Graphics;

namespace Skybound.VisualStyles
{
    /// <summary>
    /// Specifies how text is aligned and formatted when drawn with visual styles.
    /// </summary>
    internal enum ThemeTextFlags : int
    {
        /// <summary>
        /// Aligns the text to the bottom.
        /// </summary>
        AlignBottom = 0x0008,

        /// <summary>
        /// Aligns text to the center.
        /// </summary>
        AlignCenter = 0x0001,

        /// <summary>
        /// Aligns text to the left.
        /// </summary>
        AlignLeft = 0x0000,

        /// <summary>
        /// Aligns text to the right.
        /// </summary>
        AlignRight = 0x0002,

        /// <summary>
        /// Aligns text to the top.
        /// </summary>
        AlignTop = 0x0000,

        /// <summary>
        /// Aligns the text to the middle.
        /// </summary>
        AlignMiddle = 0x0004,

        /// <summary>
        /// Hides the underlines of prefix characters.
        /// </summary>
        PrefixHide = 0x00100000,

        /// <summary>
        /// Draws the string without prefix processing. That is, the ampersand will be displayed and
        /// not removed.
        /// </summary>
        PrefixNone = 0x00000800,

        /// <summary>
        /// Displays the text from right to left. Used for RTL languages.
        /// </summary>
        RightToLeft = 0x00020000,

        /// <summary>
        /// Wraps the text to the next line.
        /// </summary>
        WordWrap = 0x00000010
    }
}
