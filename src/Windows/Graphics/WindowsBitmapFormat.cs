namespace Skybound.Windows.Graphics
{
    /// <summary>
    /// Specifies the type of bitmap to create.
    /// </summary>
    internal enum WindowsBitmapFormat
    {
        /// <summary>
        /// A color bitmap whose format is compatible with the display you are rendering to.
        /// </summary>
        DisplayCompatible = 0,

        /// <summary>
        /// A monochrome bitmap with 1 bit per pixel.
        /// </summary>
        Format1bpp = 1
    }
}
