/*
 * Abstract base view typed to DirectSSEditingExpand; its constructor passes false for both base
 * initialization flags.
 */
using Dental.CAD.ViewModels.Expands;

using Microsoft.UI.Xaml;

namespace Dental.CAD.Views.Expands;

public abstract class DirectSSEditingExpandViewT
        : Dental.Utils.Controls.TypedUserControl<DirectSSEditingExpand>
{
    protected DirectSSEditingExpandViewT()
            : base(init: false, initOnSwitch: false)
    {
    }
}
