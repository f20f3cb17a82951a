namespace Skybound.VisualStyles
{
    /// <summary>
    /// Specifies whether a control can be rendered using the enhanced visual style semantics.
    /// </summary>
    public enum VisualStyleEnhanced
    {
        /// <summary>Use the default setting for that control</summary>
        Default = 0,

        /// <summary>The control should not be rendered using enhanced visual style semantics (for example, text is not buffered).</summary>
        No = 1,

        /// <summary>The control can be rendered using enhanced visual style semantics (for example, text can be buffered).</summary>
        Yes = 2
    }
}
