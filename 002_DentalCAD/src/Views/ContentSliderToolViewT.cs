/*
 * Closes TypedUserControl over ContentSliderToolViewModel, giving the XAML view a non-generic base
 * class to derive from.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views
{
    public abstract class ContentSliderToolViewT : TypedUserControl<ContentSliderToolViewModel>
    {
        protected ContentSliderToolViewT() : base(false, false) { }
    }
}
