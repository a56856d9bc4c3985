/*
 * Binds OcclusionalPlaneOketView to OcclusionalPlaneOketViewModel through the non-generic abstract
 * OcclusionalPlaneOketViewT, which closes the generic TypedUserControl base for the sealed view.
 */
using System.Net.NetworkInformation;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Controls;
using Nito.AsyncEx;
using Vortice.Mathematics;

namespace Dental.CAD.Views;

public abstract partial class OcclusionalPlaneOketViewT : TypedUserControl<OcclusionalPlaneOketViewModel>
{
}

public sealed partial class OcclusionalPlaneOketView : OcclusionalPlaneOketViewT
{
    /// <summary>
    /// Answers the base class's InitComponents override by loading this view's XAML content.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
