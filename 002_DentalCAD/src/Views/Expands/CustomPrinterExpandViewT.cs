using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Expands;

/// <summary>
/// Custom printer expand view.
/// </summary>
public abstract class CustomPrinterExpandViewT : TypedUserControl<CustomPrinterExpand> {
    /// <summary>
    /// Instantiates a custom printer expand view.
    /// </summary>
    protected CustomPrinterExpandViewT() : base(false, false) {
    }
}
