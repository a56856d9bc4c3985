/*
 * 17: Component setup runs the InitializeComponent method generated from this partial class's
 * XAML.
 */
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
#pragma warning disable IDE0130
namespace Dental.CAD.Views;
#pragma warning restore IDE0130

public abstract class BaseThicknessViewT : TypedUserControl<BaseThicknessViewModel>
{
    protected BaseThicknessViewT() : base( false, false ) {}
}

public sealed partial class BaseThicknessView : BaseThicknessViewT
{
    protected override void InitComponents() => InitializeComponent();
}
