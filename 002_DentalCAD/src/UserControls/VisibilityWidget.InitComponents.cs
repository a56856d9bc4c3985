/*
 * Hooks the widget's component setup into its base type by forwarding the override to the
 * XAML-generated InitializeComponent.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Numerics;
using Windows.Foundation;
using Dental.CAD.ViewModels.VisibilityList;
using Microsoft.UI.Xaml.Data;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.UserControls;

public sealed partial class VisibilityWidget : VisibilityWidgetT
{
    /// <summary>
    /// InitializeComponent loads this widget's XAML markup, building its visual tree and named
    /// elements.
    /// </summary>
    protected override void InitComponents() => this.InitializeComponent();
}
