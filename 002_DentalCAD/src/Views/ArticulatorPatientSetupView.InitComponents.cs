/*
 * Gives the articulator setup views a typed base bound to their view model, and routes the patient
 * setup view's initialization hook.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

/// <summary>
/// Typed base class for <see cref="ArticulatorSetupView"/>.
/// </summary>
public abstract class ArticulatorSetupViewT : TypedUserControl<ArticulatorSetupViewModel>
{
	protected ArticulatorSetupViewT() : base(false, false)
	{
	}
}

public sealed partial class ArticulatorPatientSetupView : ArticulatorPatientSetupViewT
{
	/// <summary>
	/// Overrides the base class's InitComponents hook to run InitializeComponent.
	/// </summary>
	protected override void InitComponents() => InitializeComponent();
}
