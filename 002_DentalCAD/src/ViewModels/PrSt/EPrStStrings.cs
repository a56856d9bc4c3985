namespace Dental.CAD.ViewModels.PrSt;

/// <summary>
/// Names of the print studio's history steps; each name ends the history item's resource key.
/// </summary>
public enum EPrStStrings
{
    Finish,
    RemappingAllSupports,
    DeletingAllSupports,
    DeletedAllSupports,
    SupportingAll,
    SupportedAll
}
