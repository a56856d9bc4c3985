/*
 * Wraps an expand view model in a tab. The icon key comes from ExpandIcon, or ExpandType when that
 * is null. The base flag is true when no license is required, or when the module license is not
 * Undefined.
 */
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.ViewModels
{
    public class ExpandTabVM : TabViewModelBase
    {
        public readonly UIPropertyC<IExpandVM> Expand;

        public ExpandTabVM(MainViewModel root, IExpandVM expand)
            :base(root, "@Ico_" + (expand.ExpandIcon ?? expand.ExpandType), 
                  expand.License.HasValue? UIAutoCompute.Get(LicenseDataService.Instance.GetModuleLicenseMapNoWait(expand.License.Value.ToString()), 
                    (l) => l.ActualLicense.Value != Utils.License.ELicense.Undefined) : new UIPropertyCA<bool>(defaultValue: true))
        {
            Expand = new UIPropertyC<IExpandVM>(UID(), new UIPropertyCA<IExpandVM>(defaultValue: expand), false);
            // Links back to the expand so it knows its tab.
            expand.LinkTabVM(this);
            this.TabTooltipKey.Set("Tab_" + expand.ExpandType + "_Tooltip");
        }
    }
}
