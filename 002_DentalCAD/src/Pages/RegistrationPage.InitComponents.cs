using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Controls;
using Dental.CAD.ViewModels;

namespace Dental.CAD.Pages
{
	/// <summary>
	/// User registration page.
	/// </summary>
	public sealed partial class RegistrationPage : RegistrationPageT
	{
		/// <inheritdoc/>
		protected override void InitComponents() => InitializeComponent();
	}
}
