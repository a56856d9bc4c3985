/*
 * Abstract user control base typed to WizardTabVM, for subclasses.
 */
using Dental.Utils.Controls;
using Dental.CAD.ViewModels;

namespace Dental.CAD.UserControls;

public abstract class WizardTabViewT : TypedUserControl<WizardTabVM>
{
	/// <summary>
	/// Every subclass passes false for both base constructor flags.
	/// </summary>
	protected WizardTabViewT() : base(false, false)
	{
	}
}
