namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// Marks BaseItemViewModel of any item type, so a step can ask to navigate back to the item
    /// step in the history by this one type.
    /// </summary>
    public interface IBaseItemViewModel
    {
    }
}
