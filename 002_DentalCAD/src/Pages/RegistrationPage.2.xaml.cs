using Dental.Utils.Controls;
using Dental.Utils.Info;
using Dental.Utils.LogMessage;
using Dental.Utils.Navigation;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.Settings;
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
