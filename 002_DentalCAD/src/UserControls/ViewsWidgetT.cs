/*
 * Abstract, non-generic base class that fixes the typed user control's view model to
 * ViewsWidgetViewModel.
 */
using Dental.Utils.Controls;
using Dental.CAD.ViewModels;

namespace Dental.CAD.UserControls;

public abstract class ViewsWidgetT : TypedUserControl<ViewsWidgetViewModel>
{
    protected ViewsWidgetT() : base(false, false) { }
}
