namespace Skybound.VisualStyles
{
    /// <summary>
    /// Specifies colors that can be retrieved from a visual style.
    /// </summary>
    public enum ThemeColor
    {
        /// <summary>
        /// The border color.
        /// </summary>
        Border = 3801,

        /// <summary>
        /// The fill color.
        /// </summary>
        Fill = 3802,

        /// <summary>
        /// The text color.
        /// </summary>
        Text = 3803,

        /// <summary>
        /// The edge colors.
        /// </summary>
        EdgeLight = 3804,
        /// <summary>
        /// These share the edge colors summary above. The numbers are fixed identifiers, not
        /// indexes: 3809 to 3814 and 3820 are skipped.
        /// </summary>
        EdgeHighlight = 3805,
        EdgeShadow = 3806,
        EdgeDarkShadow = 3807,

        /// <summary>
        /// The edge fill color.
        /// </summary>
        EdgeFill = 3808,

        /// <summary>
        /// The shadow color.
        /// </summary>
        Shadow = 3815,

        /// <summary>
        /// The glow color.
        /// </summary>
        Glow = 3816,

        /// <summary>
        /// The text border color.
        /// </summary>
        TextBorder = 3817,

        /// <summary>
        /// The text shadow color.
        /// </summary>
        TextShadow = 3818,

        /// <summary>
        /// The glyph text color.
        /// </summary>
        GlyphText = 3819,

        /// <summary>
        /// A hint about the fill color.
        /// </summary>
        FillHint = 3821,

        /// <summary>
        /// A hint about the border color.
        /// </summary>
        BorderHint = 3822,

        /// <summary>
        /// A hint about the accent color.
        /// </summary>
        AccentHint = 3823,

        /// <summary>
        /// The blend color.
        /// </summary>
        Blend = 5102
    }
}
