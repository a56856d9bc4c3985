/*
 * Abstract base that ties the custom registration view to LECustomRegistrationVM through
 * TypedUserControl, with both base flags false.
 */
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Dental.CAD.ViewModels.LibEd;
using MuxcSCV = Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views.LibEd;

public abstract class LECustomRegistrationViewT : TypedUserControl<LECustomRegistrationVM>
{
    protected LECustomRegistrationViewT() : base(false, false) { }
}
