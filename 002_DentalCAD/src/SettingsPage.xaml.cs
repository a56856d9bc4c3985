/*
 * Settings page bound to a freshly constructed settings view model, with XAML setup run through
 * the base page's initialization hook.
 */
using Microsoft.UI.Xaml;

namespace Dental.CAD.Pages {

	public abstract class SettingsPageT : Utils.Controls.TypedPage<ViewModels.SettingsViewModel>
	{
		protected override bool ConstructNewVM => true;
		protected SettingsPageT()
		{
		}
	}

	public sealed partial class SettingsPage : SettingsPageT {

		protected override void InitComponents() => InitializeComponent();

	}

}
