namespace Dental.Utils.Controls
{
    /// <summary>
    /// Marks the UI templates (page, user control, dialog, sidebar control) that carry a typed
    /// view model as TypedDataContext and its Data wrapper.
    /// </summary>
    public interface ITypedUITemplate
    {
    }
}
