/*
 * Exposes one shared magenta color, a static field any code may reassign.
 */
using Windows.UI;

namespace Dental.Utils.Themes
{
    public static class FixedColors
    {
        public static Color FailSafeColor = Microsoft.UI.Colors.Magenta;
    }
}
