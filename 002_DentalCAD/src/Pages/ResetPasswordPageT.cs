using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Pages;

/// <summary>
/// Base class for the page 'ResetPasswordPage'.
/// </summary>
public abstract class ResetPasswordPageT : TypedPage<ResetPasswordPageViewModel>
{
	/// <inheritdoc/>
	protected ResetPasswordPageT()
		: base(default, default)
	{
		// Unlike RegistrationPageT, this page sets NavigateToParameterVM as well as
		// NavigateToNewVM.
		NavigateToParameterVM = true;
		NavigateToNewVM = true;
	}
}
