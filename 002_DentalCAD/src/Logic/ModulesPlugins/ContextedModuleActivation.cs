/*
 * Wraps a module activation entry together with the module selection view model so the UI can bind
 * commands to it. Open selects the module without licensing. License selects the module itself or,
 * if it cannot license itself, the first sub-entry that can, and then moves to the activation
 * settings page. Each plugin is wrapped through a Contexter that uses this object as its context.
 */
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.CAD.ViewModels;
using Dental.Utils.Pages;

namespace Dental.CAD.Logic.ModulesPlugins;

public class ContextedModuleActivation : ContextedPlus<ModuleActivation, ModuleSelectionViewModel>
{
    public ContextedModuleActivation(ModuleActivation a, ModuleSelectionViewModel b)
        : base(a, b)
    {
        OpenCmd = new AsyncRelayCommand(RCCA(nameof(OpenCmd)), null, OpenImplAsync);
        LicenseCmd = new AsyncRelayCommand(RCCA(nameof(LicenseCmd)), null, LicenseImplAsync);
        ContextedSubModules = new Contexter<PluginActivation, ContextedModuleActivation, ContextedPluginActivation>(Data.SubModules, this, (c, d) => new (c, d));
    }

    public IRelayCommand OpenCmd { get; }
    private Task OpenImplAsync() => Context.SelectModuleAsync(Data, false);

    public IRelayCommand LicenseCmd { get; }
    private async Task LicenseImplAsync()
    {
        IActivation? target = Data;
        if (!Data.CanLicenseItself)
        {
            // The fallback target is the first wrapped plugin whose CanLicense is set. If no
            // plugin qualifies, target stays null and nothing is selected or navigated.
            target = (await ContextedSubModules.Result.FirstOrDefaultAsync(sm => sm.Data.CanLicense))?.Data;
        }

        if (target == null) return;
        await Context.SelectModuleAsync(target, true);
        // The shell is moved to the settings page first, and only then is the settings page
        // switched to its activation subpage.
        AppInitializer.Instance.SN.NavigateTo<SettingsPage>();
        SettingsPage.NavigateTo<ActivationPage>();
    }

    public readonly Contexter<PluginActivation, ContextedModuleActivation, ContextedPluginActivation> ContextedSubModules;
}

public class ContextedPluginActivation : ContextedPlus<PluginActivation, ContextedModuleActivation>
{
    public ContextedPluginActivation(PluginActivation a, ContextedModuleActivation b)
        : base(a, b)
    {
    }
}
