/*
 * Closes TypedUserControl over CorrectionAreasViewModel, so XAML views can derive from a
 * non-generic base class.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views
{
    public abstract class CorrectionAreasViewT : TypedUserControl<CorrectionAreasViewModel>
    {
        protected CorrectionAreasViewT() : base(false, false) { }
    }
}
