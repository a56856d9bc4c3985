using System.Globalization;

namespace Dental.Utils.ViewModels;

/// <summary>
/// The regional format the user chose in Windows, which the process starts with as its current
/// culture.
/// </summary>
internal static class CultureInfoHelper
{
    public static CultureInfo GetCurrentCulture() => CultureInfo.CurrentCulture;
}
