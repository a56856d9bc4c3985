/*
 * Ties the XAML view for correction areas to its generated markup by forwarding the base class's
 * component-initialisation hook.
 */
using Microsoft.UI.Xaml;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Microsoft.UI.Windowing;
using Windows.Storage.Pickers;
using Windows.Storage;

namespace Dental.CAD.Views;

public sealed partial class CorrectionAreasView : CorrectionAreasViewT
{
    /// <summary>
    /// Forwards the base type's InitComponents hook to InitializeComponent, which loads this view's
    /// XAML markup.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
