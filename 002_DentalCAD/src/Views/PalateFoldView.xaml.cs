/*
 * Ties PalateFoldView to PalateFoldViewModel through an abstract intermediate base, unlike the
 * points view, which derives directly from UserControl; the sealed view answers the InitComponents
 * override by loading its XAML through InitializeComponent.
 */
using System.Net.NetworkInformation;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Vortice.Mathematics;

namespace Dental.CAD.Views;

public abstract partial class PalateFoldViewT : TypedUserControl<PalateFoldViewModel>
{
    /// <summary>
    /// Passes two explicit false flags to the base constructor.
    /// </summary>
    protected PalateFoldViewT() : base(false, false)
    {
    }
}

public sealed partial class PalateFoldView : PalateFoldViewT
{
    protected override void InitComponents() => InitializeComponent();
}
