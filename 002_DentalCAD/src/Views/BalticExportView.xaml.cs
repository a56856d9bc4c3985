using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using SkiaSharp;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Window = Microsoft.UI.Xaml.Window;


// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace Dental.CAD.Views;

/// <summary>
/// BODY of BalticExportView
/// </summary>
public abstract class BalticExportViewT : Utils.Controls.TypedUserControl<BalticExportViewModel>
{
    /// <summary>
    /// Both constructor flags are passed as false to TypedUserControl; their meaning is set by that
    /// base class. Derived export views inherit a Data typed as BalticExportViewModel, so their
    /// x:Bind paths resolve against that view model.
    /// </summary>
    protected BalticExportViewT() : base(false, false)
    {
    }
}
