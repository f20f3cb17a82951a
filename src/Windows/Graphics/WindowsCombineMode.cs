namespace Skybound.Windows.Graphics
{
    /// <summary>
    /// The values are those of CombineRgn's modes (RGN_AND 1, RGN_OR 2, RGN_XOR 3, RGN_DIFF 4);
    /// they start at 1, so the default value 0 matches no member.
    /// </summary>
    internal enum WindowsCombineMode
    {
        Intersect = 1,
        Union = 2,
        Xor = 3,
        Exclude = 4
    }
}
