/*
 * Tab view model whose icon path follows the root's active icon path, with a bool property that
 * defaults to true.
 */
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.ViewModels;

public class WizardTabVM : TabViewModelBase
{
    public WizardTabVM(MainViewModel root) : base(root,
        UIAutoCompute.Get<string>(root.ActiveVMIconPath),
        new UIPropertyCA<bool>(defaultValue: true))
    {
    }
}
