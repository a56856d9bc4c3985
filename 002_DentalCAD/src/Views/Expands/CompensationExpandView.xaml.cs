/*
 * Wires a XAML-defined view to the CompensationExpand view model by deriving from TypedUserControl
 * through a non-generic abstract base that the markup can name.
 */
using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace Dental.CAD.Views.Expands;

public abstract class CompensationExpandViewT : Utils.Controls.TypedUserControl<CompensationExpand> { protected CompensationExpandViewT() : base(false,false) { }}

public sealed partial class CompensationExpandView : CompensationExpandViewT
{
    /// <summary>
    /// Routes the base class's InitComponents hook to the XAML-generated InitializeComponent, which
    /// loads the markup.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
