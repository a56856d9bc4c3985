/*
 * Routes the base type's InitComponents hook to InitializeComponent, so this editing view's XAML
 * markup is loaded into its element tree through that override instead of a constructor call here.
 */
using Dental.CAD.Logic.PrSt;
using Dental.CAD.ViewModels.PrSt;
using Dental.CAD.Views.PrSt;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Numerics;
using Windows.Foundation;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media;
using Dental.CAD.ViewModels.Expands;
using Microsoft.UI.Input;
using Windows.System;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml.Input;
using Windows.UI.Core;
using Microsoft.UI.Dispatching;
using CommunityToolkit.WinUI.UI.Controls;

namespace Dental.CAD.Views.Expands;
public sealed partial class SupportStructurePresetEditingExpandView : SupportStructurePresetEditingExpandViewT
{
    /// <summary>
    /// Any setup added to this override should come after InitializeComponent, because the view's
    /// named XAML elements are not assigned until it has run.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
