/*
 * Code-behind for the STL export view, whose only member routes the InitComponents hook to
 * InitializeComponent so the control is built from its XAML markup.
 */
using Dental.Utils.Controls;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.UserControls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinRT;

namespace Dental.CAD.Views;

public sealed partial class ExportSTLView : ExportSTLViewT
{
    /// <summary>
    /// InitializeComponent comes from the partial class half that the view's XAML markup defines.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
