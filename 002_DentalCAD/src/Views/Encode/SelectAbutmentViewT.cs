/*
 * Closes the generic typed user control over SelectAbutmentViewModel, giving derived views a
 * non-generic abstract base.
 */
using Dental.CAD.ViewModels.Encode;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Encode;
public abstract class SelectAbutmentViewT : TypedUserControl<SelectAbutmentViewModel>
{
    protected SelectAbutmentViewT() : base(false, false)
    {
    }
}
