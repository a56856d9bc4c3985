/*
 * Abstract base that fixes the view model type for work-type controls, passing false for both base
 * flags.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.UserControls;

public abstract class WorkTypeControlT : TypedUserControl<WorktypeDefinitionParametersVM>
{
    protected WorkTypeControlT() : base(false, false) { }
}
