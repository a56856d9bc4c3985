/*
 * Swaps which tool fills the optional pane and shows or hides the wizard to match, all inside a
 * busy-message region whose text depends on whether a tool was given.
 */
using System.Threading.Tasks;

using Dental.Utils;
using Dental.Utils.Core;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
	public partial class MainViewModel : PaneViewModelBase
	{
		public async Task ToggleOptionalToolAsync(ToolViewModelBase toolVM)
		{
			using var _ = new RegionByResource(toolVM != null ? "Message_VMActivation" : "Message_VMDeactivation", false);

			// A tool already visible externally is not placed here; passing it, or null, clears
			// the optional slot instead.
			await OptionalVM.SetAsync(toolVM != null && !toolVM.ExtIsVisible.Value ? toolVM : null, false, true, true);

			// dirty workaround to get custom tray visual help
			if (Resources.AppModeProperty.Value == EAppMode.ComponentCalibration && toolVM != null && toolVM.Id == ETools.Custom_Tray_Visualization)
				WizardVisible.Set(true, false, true, true);
			else
				WizardVisible.Set(!(toolVM?.ExtIsVisible.Value ?? false), false, true, true);
		}
	}
}
