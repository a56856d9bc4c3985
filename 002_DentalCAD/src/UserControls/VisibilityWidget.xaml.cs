/*
 * Fixes the typed user control base's type argument to the visibility widget view model.
 */
#nullable enable

namespace Dental.CAD.UserControls
{
    public abstract class VisibilityWidgetT : Utils.Controls.TypedUserControl<ViewModels.VisibilityWidgetViewModel>
    {
        protected VisibilityWidgetT() : base(false, false) { }
    }
}
