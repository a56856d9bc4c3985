using System.Globalization;

namespace Dental.Utils.Core
{
    /// <summary>
    /// The culture the user set for the system, for formats shown to the user (decimal separator,
    /// dates).
    /// </summary>
    public static class CultureInfoHelper
    {
        public static CultureInfo GetCurrentCulture() => CultureInfo.CurrentCulture;
    }
}
