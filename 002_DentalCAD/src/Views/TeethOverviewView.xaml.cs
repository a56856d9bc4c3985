/*
 * Declares a closed, non-generic TypedUserControl base bound to TeethOverviewViewModel, passing
 * false for both base constructor flags.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;


namespace Dental.CAD.Views
{
    public abstract class TeethOverviewViewT : TypedUserControl<TeethOverviewViewModel> { protected TeethOverviewViewT() : base(false, false) { } }
}
