using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Shapes;
namespace Dental.Utils.Controls;
/// <summary>
/// Represents a reusable dimension arrow with text label for measurements
/// </summary>
public sealed partial class DimensionArrowUI : DimensionArrowUIT
{
    /// <summary>
    /// Runs from the base class; calls InitializeComponent so the XAML bindings to Data.Entity
    /// exist.
    /// </summary>
    protected override void InitComponents()
    {
        InitializeComponent();
    }
}
