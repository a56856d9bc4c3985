namespace Dental.CAD.Logic.PrSt
{
    /// <summary>
    /// A text shown to the user, held by its resource key so it is looked up in the current
    /// language when shown.
    /// </summary>
    public sealed record LocalizedString(string ResourceKey);
}
