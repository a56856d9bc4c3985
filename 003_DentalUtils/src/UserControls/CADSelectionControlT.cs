/*
 * Abstract user control base typed to ExternalSoftwareViewModelBase, passing false for both base
 * constructor arguments.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.UserControls;

public abstract class CADSelectionControlT : TypedUserControl<ExternalSoftwareViewModelBase>
{
    protected CADSelectionControlT() : base(
        false, 
        false) { }
}
