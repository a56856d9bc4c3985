/*
 * Code-behind for a XAML view that only builds its markup-declared elements.
 */
using Dental.CAD.ViewModels.Baltic;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Dental.CAD.ViewModels.CuTr;
using Dental.Utils.MVVM;

namespace Dental.CAD.Views.Baltic;

public sealed partial class MedianPlaneRegistrationView
{
    /// <summary>
    /// Overrides the inherited initialization hook to build the elements declared in the XAML
    /// markup.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
