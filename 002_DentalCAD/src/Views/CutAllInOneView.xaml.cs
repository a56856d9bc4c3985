/*
 * Closes the generic typed user control over CutAllInOneViewModel in an abstract base, so a view
 * can derive from one fixed type.
 */
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Dental.CAD.Views;

public abstract class CutAllInOneViewT : TypedUserControl<CutAllInOneViewModel>
{
    /// <summary>
    /// Protected, so only derived views construct it; both base constructor flags are false.
    /// </summary>
    protected CutAllInOneViewT() : base(false, false) { }
}
