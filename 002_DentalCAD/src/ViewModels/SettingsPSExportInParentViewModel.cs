/*
 * Pairs a SettingsPSExportViewModel.PSExportViewModel export target with its owning
 * SettingsPSExportViewModel by handing both to the Contexted base, adding nothing of its own.
 */
using Dental.Utils.MVVM;

namespace Dental.CAD.ViewModels
{
    public class SettingsPSExportInParentViewModel : Contexted<SettingsPSExportViewModel.PSExportViewModel, SettingsPSExportViewModel>
    {
        public SettingsPSExportInParentViewModel(SettingsPSExportViewModel.PSExportViewModel exportTarget, SettingsPSExportViewModel viewModel) : base(exportTarget, viewModel)
        {
        }
    }
}
