/*
 * Closes the generic typed user control over the scans-loading view model, giving views a
 * non-generic abstract base class to derive from.
 */
namespace Dental.CAD.Views.LibEd;
using Dental.Utils.Controls;
using VM = ViewModels.LibEd.ScansLoadingVM;
#pragma warning disable XAML0001    /* Because x:Class complains about partial class */

public abstract class ScansLoadingViewT : TypedUserControl<VM> {
#pragma warning restore XAML0001

protected ScansLoadingViewT() : base(false, false) {

}

}
