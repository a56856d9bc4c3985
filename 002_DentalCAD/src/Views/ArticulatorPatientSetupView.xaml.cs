/*
 * Declares a non-generic abstract base that specializes TypedUserControl for
 * ArticulatorPatientSetupViewModel, passing false for both constructor arguments.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;

namespace Dental.CAD.Views;

public abstract class ArticulatorPatientSetupViewT : TypedUserControl<ArticulatorPatientSetupViewModel>
{
    protected ArticulatorPatientSetupViewT() : base(false, false) { }
}
