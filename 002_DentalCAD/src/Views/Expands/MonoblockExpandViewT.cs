/*
 * Abstract base for views typed to MonoblockExpand; derived views supply the content.
 */
using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Expands;

public abstract class MonoblockExpandViewT : TypedUserControl<MonoblockExpand>
{
    /// <summary>
    /// Both base constructor flags are passed as false for every derived view.
    /// </summary>
    protected MonoblockExpandViewT() : base(false, false)
    {
    }
}
