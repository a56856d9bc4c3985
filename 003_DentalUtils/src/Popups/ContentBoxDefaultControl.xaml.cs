/*
 * Default content control whose Model is the typed view model held in Data.
 */
namespace Dental.Utils.Popups;

public sealed partial class ContentBoxDefaultControl : ContentBoxDefaultControlT, IContentBoxControl
{
    public ContentBoxViewModelBase Model => Data.Entity;

    protected override void InitComponents()
    {
        InitializeComponent();
    }
}
