using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Dental.CAD.Pages;

/// <summary>
/// Base class for the page 'RegistrationPage'.
/// </summary>
public abstract class RegistrationPageT : TypedPage<RegistrationPageViewModel>
{
	/// <inheritdoc/>
	protected RegistrationPageT()
		: base(true, false) => NavigateToNewVM = true;
}
