/*
 * Extension methods return a jaw's vendor ID from a Teethmaster, using the configurable ID when
 * that jaw's base configuration in the core is MilledConfigurableLoad.
 */
using Dental.CAD.Logic.Baltic;
using Dental.VisLib.LibraryReaders.Items;

namespace Dental.CAD;

public static class Exts
{
    /// <summary>
    /// A null Teethmaster or missing jaw information gives null.
    /// </summary>
    public static string? GetUpperJawVendorID(this Teethmaster? @this) => BalticCore.Instance.UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad ? @this?.InformationUpperJaw?.ConfigurableVendorID : @this?.InformationUpperJaw?.VendorID;

    public static string? GetLowerJawVendorID(this Teethmaster? @this) => BalticCore.Instance.LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad ? @this?.InformationLowerJaw?.ConfigurableVendorID : @this?.InformationLowerJaw?.VendorID;
}
