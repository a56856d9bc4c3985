using Dental.CAD.ViewModels;

namespace Dental.CAD.Views;

public sealed partial class CMDTView
{
    /// <summary>
    /// Loads the paired XAML markup through the generated InitializeComponent method.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();

    /// <summary>
    /// The view model collects the tooth chart's buttons from the canvas.
    /// </summary>
    protected override void OnDataContextChanged(CMDTViewModel vm) => vm?.FillButtonElements.Execute(TeethCanvas);
}
