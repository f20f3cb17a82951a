namespace Skybound.VisualStyles.Subclasses
{
    /// <summary>
    /// Specifies how a rectangle is mapped.
    /// </summary>
    internal enum CoordSpace
    {
        /// <summary>
        /// Coordinates are relative to the control's upper-left corner.
        /// </summary>
        Client = 0,

        /// <summary>
        /// Coordinates are relative to the control's upper-left corner,
        /// and also include the nonclient area (window borders).
        /// This rectangle can have a negative origin point.
        /// </summary>
        Window = 1,

        /// <summary>
        /// Coordinates are relative to the desktop window's upper-left corner.
        /// </summary>
        Screen = 2,

        /// <summary>
        /// Coordinates are relative to the control's parent window upper-left corner.
        /// </summary>
        ParentClient = 3
    }
}
