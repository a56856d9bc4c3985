using Dental.CAD.ViewModels.Expands;

using Microsoft.UI.Xaml;

namespace Dental.CAD.Views.Expands;

/// <summary>
/// Non-generic base so XAML can derive a view typed to DirectSSEditingExpand.
/// </summary>
public abstract class DirectSSEditingExpandViewT
        : Dental.Utils.Controls.TypedUserControl<DirectSSEditingExpand>
{
    /// <summary>
    /// Passes instanceParent false and showVmWarnings false to the base.
    /// </summary>
    protected DirectSSEditingExpandViewT()
            : base(instanceParent: false, showVmWarnings: false)
    {
        // Intentionally left empty.
    }
}
