namespace Dental.CAD.ViewModels.PrSt;

/// <summary>
/// Commands of the numeric mesh tools on the print studio's support structures; the name ends
/// the history item's resource key.
/// </summary>
public enum ENumericMeshToolCommands
{
    Merge,
    Split
}
