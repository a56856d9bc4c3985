/*
 * Menu entry for one material configuration string in a BalticExportViewModel. Its Name is a
 * localized label that includes the string. ActivateCmd sends every enabled export slot either to
 * the current target or to skip. The choice depends on whether that slot's prosthetic material
 * matches the string after BalticExportViewModel.Decorate.
 */
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using System;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels
{
    public class MaterialConfigurationInVM : Contexted<string, BalticExportViewModel>
    {
        public readonly UIPropertyC<string> Name;

        public MaterialConfigurationInVM(string data, BalticExportViewModel context)
          : base(data, context)
        {
            this.ActivateCmd = new AsyncRelayCommand(this.RCCA("ActivateCmd", false, false, false, false), null, new Func<Task>(this.ActivateImplAsync));
            // The label is computed from a resource string formatted with this entry's material
            // string.
            this.Name = new UIPropertyC<string>(this.UID("Name"), UIAutoCompute.Get<string>(() => Dental.Utils.Resources.GetString("Export_Button_ActivateMaterialConfiguration", this.Data)));
            this.Translate(this.Name);
        }

        public IRelayCommand ActivateCmd { get; }

        /// <summary>
        /// Slots are handled one at a time, each SetAsync awaited in order, and each slot is paired
        /// with its material. U1/L1 take gingiva, U2/L2 tooth and U3/L3 monoblock, for the upper
        /// and lower jaw.
        /// </summary>
        private async Task ActivateImplAsync()
        {
            // The target is read once, so all enabled slots that match are sent to the same Guid.
            Guid g = this.Context.GetTarget();
            // A disabled slot keeps its current selection; only enabled slots are set.
            if (this.Context.EnabledU1.Value)
            {
                string data = DataManager.Instance.GetDataProperty(EDataManagerDataType.MaterialProstheticGingiva_UpperJaw).Value;
                // The comparison ignores case. If Decorate returns "ABC" and Data is "abc", U1
                // gets g; if not, U1 is set to ToSkip.
                await this.Context.SelectedExportTargetU1.SetAsync(string.Equals(BalticExportViewModel.Decorate(data), this.Data, StringComparison.OrdinalIgnoreCase) ? g : BalticExportViewModel.ToSkip, false, true, true);
            }
            if (this.Context.EnabledL1.Value)
            {
                string data = DataManager.Instance.GetDataProperty(EDataManagerDataType.MaterialProstheticGingiva_LowerJaw).Value;
                await this.Context.SelectedExportTargetL1.SetAsync(string.Equals(BalticExportViewModel.Decorate(data), this.Data, StringComparison.OrdinalIgnoreCase) ? g : BalticExportViewModel.ToSkip, false, true, true);
            }
            if (this.Context.EnabledU2.Value)
            {
                string data = DataManager.Instance.GetDataProperty(EDataManagerDataType.MaterialProstheticTooth_UpperJaw).Value;
                await this.Context.SelectedExportTargetU2.SetAsync(string.Equals(BalticExportViewModel.Decorate(data), this.Data, StringComparison.OrdinalIgnoreCase) ? g : BalticExportViewModel.ToSkip, false, true, true);
            }
            if (this.Context.EnabledL2.Value)
            {
                string data = DataManager.Instance.GetDataProperty(EDataManagerDataType.MaterialProstheticTooth_LowerJaw).Value;
                await this.Context.SelectedExportTargetL2.SetAsync(string.Equals(BalticExportViewModel.Decorate(data), this.Data, StringComparison.OrdinalIgnoreCase) ? g : BalticExportViewModel.ToSkip, false, true, true);
            }
            if (this.Context.EnabledU3.Value)
            {
                string data = DataManager.Instance.GetDataProperty(EDataManagerDataType.MaterialProstheticMonoblock_UpperJaw).Value;
                await this.Context.SelectedExportTargetU3.SetAsync(string.Equals(BalticExportViewModel.Decorate(data), this.Data, StringComparison.OrdinalIgnoreCase) ? g : BalticExportViewModel.ToSkip, false, true, true);
            }
            // The last slot uses an early return, with the same result as the if blocks above: a
            // disabled L3 stays as it was.
            if (!this.Context.EnabledL3.Value)
                return;
            string data1 = DataManager.Instance.GetDataProperty(EDataManagerDataType.MaterialProstheticMonoblock_LowerJaw).Value;
            await this.Context.SelectedExportTargetL3.SetAsync(string.Equals(BalticExportViewModel.Decorate(data1), this.Data, StringComparison.OrdinalIgnoreCase) ? g : BalticExportViewModel.ToSkip, false, true, true);
        }
    }
}
