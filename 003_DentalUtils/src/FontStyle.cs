/*
 * Font styles with fixed values; default(FontStyle) is Normal.
 */
namespace Dental.Utils
{
    public enum FontStyle
    {
        Normal = 0,
        Oblique = 1,
        Italic = 2,
    }
}
