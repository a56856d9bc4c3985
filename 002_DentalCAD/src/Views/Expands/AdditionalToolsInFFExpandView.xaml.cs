/*
 * Closes the generic TypedUserControl over the AdditionalToolsInFFExpand view model, giving XAML
 * views a non-generic base class to derive from.
 */
using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views.Expands
{
    public abstract class AdditionalToolsInFFExpandViewT : TypedUserControl<AdditionalToolsInFFExpand>
    {
        protected AdditionalToolsInFFExpandViewT()
            : base(false, false)
        {

        }
    }
}
