/*
 * Flag values for theme drawing calls; only content omission is defined.
 */
namespace Skybound.VisualStyles
{
    internal enum ThemeDrawFlags : int
    {
        OmitContent = 0x0008
    }
}
