namespace Skybound.VisualStyles.Rendering
{
    /// <summary>
    /// Button states used during rendering.
    /// </summary>
    internal enum ThemeButtonState
    {
        /// <summary>
        /// Don't have the mouse over the button.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Have the mouse over the button.
        /// </summary>
        Hot = 1,

        /// <summary>
        /// Have the mouse button down on the button.
        /// </summary>
        Pressed = 2,

        /// <summary>
        /// The button is disabled.
        /// </summary>
        Disabled = 3,

        /// <summary>
        /// Use when rendering a push button that is the default button for the dialog.
        /// </summary>
        Defaulted = 4
    }
}
