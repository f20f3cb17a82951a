namespace Skybound.Windows.Graphics
{
    /// <summary>
    /// Values start at 1, so the default value 0 matches no member.
    /// </summary>
    internal enum WindowsCombineMode
    {
        Union = 1,
        Intersect = 2,
        Xor = 3,
        Exclude = 4
    }
}
