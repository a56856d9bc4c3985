/*
 * Ties this view's XAML markup to its PSPrepareItemsViewT base class.
 */
namespace Dental.CAD.Views.PrSt;

#pragma warning disable IDE0060

public sealed partial class PSPrepareItemsView : PSPrepareItemsViewT
{
    /// <summary>
    /// Component setup runs InitializeComponent to load the XAML-declared controls.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
