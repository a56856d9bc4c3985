/*
 * Binds the jaws-movement view to ArticulatorJawsMovementViewModel through a non-generic abstract
 * base, ArticulatorJawsMovementViewT. The sealed partial view extends that base, and the rest of
 * the partial class is generated from its XAML markup.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices.WindowsRuntime;
using Dental.Utils.MVVM;
using Dental.VisLib.Articulator;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace Dental.CAD.Views;

public abstract class ArticulatorJawsMovementViewT : TypedUserControl<ArticulatorJawsMovementViewModel>
{

    protected ArticulatorJawsMovementViewT() : base(false, false) { }
}

public sealed partial class ArticulatorJawsMovementView : ArticulatorJawsMovementViewT
{
    /// <summary>
    /// Routes the base class's InitComponents hook to the XAML-generated InitializeComponent, which
    /// loads the view's markup.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
