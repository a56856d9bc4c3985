/*
 * Code-behind for a sealed XAML control whose only logic connects markup loading to its base
 * type's initialization hook.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Dental.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Dental.CAD.ViewModels.LibEd;
using MuxcSCV = Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views.LibEd;

public sealed partial class TeethSelectionTopControl : TeethSelectionTopControlT
{
    /// <summary>
    /// Calls the InitializeComponent that XAML generates for this partial class.
    /// </summary>
    protected override void InitComponents() => this.InitializeComponent();
}
