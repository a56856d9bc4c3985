/*
 * Abstract user-control base typed to an ExternalSoftwareViewModelBase view model.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.UserControls;

public abstract class ModelCreatorSelectionControlT : TypedUserControl<ExternalSoftwareViewModelBase>
{
    /// <summary>
    /// Only subclasses can call this; both base arguments are always false.
    /// </summary>
    protected ModelCreatorSelectionControlT() : base(false, false)
    {
    }
}
