using Dental.CAD.ViewModels;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace Dental.CAD.Views;

/// <summary>
/// BODY of ArticulatorSetupView
/// </summary>
public sealed partial class ArticulatorSetupView: ArticulatorSetupViewT
{
    /// <summary>
    /// The XAML file's generated InitializeComponent is handed to the typed base through this
    /// override, so the base decides when the Data bindings are built.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
