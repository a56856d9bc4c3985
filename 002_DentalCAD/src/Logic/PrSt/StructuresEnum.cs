namespace Dental.CAD.Logic.PrSt;

/// <summary>
/// The strength of the support structures an indication defaults to; the names are matched
/// against the library's SupportStructures text.
/// </summary>
public enum StructuresEnum
{
    Light,
    Medium,
    Heavy,
}
