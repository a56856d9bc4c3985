/*
 * Builds the list of selectable modules, each with its licence state, and opens the module the
 * user picks. The constructor keeps only configurations marked selectable and subscribes to the
 * licence data service. Every licence snapshot rebuilds the whole module list through
 * ComputeModules, which wraps each module and its related plugins in activation objects labelled
 * demo, trial, ended, unlicensed or pay-per-use. SelectModuleAsync sets the app and plugin modes,
 * runs licence, update and library checks, loads the module XML and then navigates according to
 * mode, licence and history feature. OnReentranceAsync replays a pending mode switch through the
 * same selection path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Logic.ModulesPlugins;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.XMLUtils;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Core.Sync;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Pages;
using Dental.Utils.Portal;
using Dental.VisLib.XMLUtils;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using ELicense = Dental.Utils.License.ELicense;
using License = Dental.Utils.DataServices.License;

namespace Dental.CAD.ViewModels
{
    using AppResources = Dental.Utils.Resources;

    /// <summary>
    /// Note: if this ViewModel is part of the navigation stack (e.g. SettingsPage.xaml is
    /// open), then this ViewModel never gets garbage collected, and these timers
    /// keep going forever. This should be acceptable in the normal UI workflow at the time of
    /// writing this comment.
    /// </summary>
    public class ModuleSelectionViewModel : PaneViewModelBase
    {
        /// <summary>
        /// View over _modules: the factory pairs each ModuleActivation with this view model to
        /// produce a ContextedModuleActivation.
        /// </summary>
        public readonly Contexter<ModuleActivation, ModuleSelectionViewModel, ContextedModuleActivation> Modules;

        private readonly ObservableCollection<ModuleActivation> _modules = new();
        private readonly List<XMLModuleConfiguration> _configs = new();
        /// <summary>
        /// UTC date at midnight, fixed when the view model is built; every grace-period comparison
        /// in ComputeModules is made against this day, not the current time.
        /// </summary>
        private readonly DateTime _started;

        public readonly UIPropertyS<bool> IsBusyPopupOpen;
        public readonly UIPropertyC<string> BusyPopupText;
        
        public readonly UIPropertyS<bool> IsLoginVisible;
        public readonly UIPropertyS<bool> ConnectivityIssue;

        public ModuleSelectionViewModel()
        {
            InitNoWait = true;
            _started = DateTime.UtcNow.Date;

            // Only configurations whose Selectable is True are offered; ComputeModules walks this
            // list in its order, so it sets the order of the rows.
            _configs.AddRange(App.Current.ModuleConfiguration.ModuleConfigurations
                .Where(o => o.Selectable == XMLModuleConfiguration.ESelectable.True));
            
            // Follows BusyMessage.Message, so the text of a BusyMessage.Region, such as the one in
            // SelectModuleAsync, appears here.
            BusyPopupText = new(UID(nameof(BusyPopupText)),
                UIAutoCompute.Get(BusyMessage.Message));
            // Open exactly while the busy text is non-blank.
            IsBusyPopupOpen = new(UID(nameof(IsBusyPopupOpen)),
                UIAutoCompute.Get(BusyPopupText, a => !string.IsNullOrWhiteSpace(a)));
            
            var ds = LicenseDataService.Instance;
            // The filter admits every licence, so the callback gets the full snapshot and rebuilds
            // every module from it.
            var monitor = new FilteredObservableCollection<License>(new(l =>
            {
                return true;
            }), this, ds, (_, snapshot) =>
            {
                ComputeModules(snapshot);
            });

            // Login visibility is a fixed brand setting, "IsCADLoginActive", read once here.
            IsLoginVisible = new(UID(nameof(IsLoginVisible)),
                new UIPropertyCA<bool>(null, BrandConfig.GetBrandConfigBooleanValue("IsCADLoginActive"), null, null));
            
            ConnectivityIssue = new(UID(nameof(ConnectivityIssue)));

            // Polls every 30 seconds (0.5 minutes) and flags a connectivity issue whenever the
            // data service is not in online mode.
            var timer = new TaskTimer(() =>
            {
                ConnectivityIssue.Set(!ds.OnlineMode.Value);
            }, TimeSpan.FromMinutes(0.5))
            {
                Enabled = true,
            };
            
            AddDSDependency(ds);

            Modules = new(_modules, this, (a, b) => new(a, b));
        }

        /// <summary>
        /// Builds a fresh list off to the side and swaps it into _modules in one call at the end,
        /// so bindings never see a half-built list.
        /// </summary>
        private void ComputeModules(List<License> snapshot)
        {
            (bool Demo, bool Blocked, bool TrialEnded, string? ModuleName, string DisplayName, Uri? Uri, string? Until)
                ComputeLicenseState(string shortcut, EAppMode moduleAM, string moduleDisplayInformation)
            {
                bool demo = false;
                bool blocked = false;
                bool trialEnded = false;
                
                // Licences are matched to the module by exact, case-sensitive equality of
                // ModuleKey with the shortcut; null snapshot entries are skipped.
                var licenses = snapshot
                    .Where(f => string.Equals(f?.ModuleKey.Value, shortcut))
                    .ToList();

                var payPerUse = licenses.Any(f =>
                    f.LicenseType.Value == ELicenseType.PayPerUse);
                
                var firstLicense = licenses.FirstOrDefault();

                // Prefers the name carried by the first matching licence and falls back to the
                // localized resource for the configuration's display key.
                var moduleName = !string.IsNullOrWhiteSpace(firstLicense?.ModuleName.Value)
                    ? firstLicense!.ModuleName.Value!
                    : AppResources.GetString(moduleDisplayInformation);

                // Modules that need no licence and have none return with no flags and no suffix,
                // so they open freely and show no validity date.
                if (!licenses.Any() && LicenseDataService.IsNoLicenseNeeded(shortcut))
                {
                    return (demo, blocked, trialEnded, moduleName, moduleName ?? "", null, null);
                }

                // Superadmin is read from the first matching licence only.
                var superadmin =
                    firstLicense?.ActualLicense.Value == ELicense.Superadmin;

                // Demo means no licence has a grace end on or after today. With zero licences this
                // is also true, so an unlicensed module starts as demo unless a pay-per-use
                // licence exists.
                if (!licenses.Any(f =>
                        f.GracePeriodEndUTC.Value >= _started) && !payPerUse)
                {
                    demo = true;
                }
            
                var isOwnedLicense = licenses.Any(f =>
                    f.LicenseType.Value == ELicenseType.Trial);
                
                // A trial licence is shown as a trial; it counts as ended as soon as any of its
                // licences has a grace end before today, even if another one is still valid.
                bool trial = isOwnedLicense;
                
                trialEnded = trial && licenses.Any(f =>
                    f.GracePeriodEndUTC.Value < _started);

                if (superadmin)
                {
                    // Superadmin clears demo, trial and trial-ended, so it can never be blocked
                    // below and only a pay-per-use suffix can still appear.
                    trial = demo = trialEnded = false;
                }

                if (demo || trialEnded)
                {
                    var someAllowDemos =
                        licenses.Any(f => f.AllowDemo.Value);
                    
                    // Example: no licences and a licence needed gives demo true and no licence
                    // allowing demos, so blocked is true and the label ends in the "License_No"
                    // text. A true result from CannotBeActivatedWithoutLicense blocks regardless
                    // of AllowDemo.
                    blocked = demo && !someAllowDemos ||
                              CannotBeActivatedWithoutLicense(shortcut);

                    if (blocked)
                    {
                        demo = false;
                        trial = false;
                    }
                }

                // An ended trial never keeps the demo or trial label, even when it was not
                // blocked.
                if (trialEnded)
                {
                    trial = demo = false;
                }

                // Starts as null; concatenating onto null yields just the appended text, so a
                // module with no flags keeps its bare name.
                string? suffix = null;

                if (demo)
                {
                    suffix += " (" + AppResources.GetString("License_Demo") + ")";
                }
            
                if (trial)
                {
                    suffix += " (" + AppResources.GetString("License_Trial") + ")";
                }
            
                // Ended takes priority over the unlicensed text, which takes priority over
                // pay-per-use. Example: a trial whose only licence had its grace end yesterday,
                // without AllowDemo, is demo, trial and ended, then blocked, and shows only the
                // "License_TrialEnded" text.
                if (trialEnded)
                {
                    suffix += " (" + AppResources.GetString("License_TrialEnded") + ")";
                }
                else if (blocked)
                {
                    suffix += " (" + AppResources.GetString("License_No") + ")";
                }
                else if (payPerUse)
                {
                    suffix += " (" + AppResources.GetString("License_PayPerUse") + ")";
                }

                Uri? uri = null;

                // A link is looked up only for demo or blocked modules; every licence is scanned,
                // so the last parseable URI wins, and a malformed one is logged and skipped.
                if (demo || blocked)
                {
                    foreach (License lic in licenses)
                    {
                        var info = lic.MoreInformationURI.Value;
                        if (!string.IsNullOrWhiteSpace(info))
                        {
                            try
                            {
                                uri = new(info);
                            }
                            catch (Exception e)
                            {
                                RunningLog.Instance.LogException(e);
                            }
                        }
                    }
                }

                string? until = null;

                DateTime? licenseValidUntil = null;

                // Blocked or ended modules show no validity date; otherwise the date folds the
                // grace end and the licensed-until date of every matching licence through MaxN.
                if (!blocked && !trialEnded)
                {
                    foreach (License lic in licenses)
                    {
                        var temporaryUntil = lic.GracePeriodEndUTC.Value;
                        licenseValidUntil = licenseValidUntil.MaxN(temporaryUntil);

                        var regularUntil = lic.LicensedUntilUTC.Value;
                        licenseValidUntil = licenseValidUntil.MaxN(regularUntil);
                    }
                }

                if (licenseValidUntil != null)
                {
                    until = AppResources.GetString("License_ValidThrough",
                        licenseValidUntil.Value.ToShortDateString());
                }

                return (demo, blocked, trialEnded, moduleName, moduleName + suffix, uri, until);
            }

            List<ModuleActivation> newModules = new();
            foreach (var module in _configs)
            {
                var shortcut = module.Shortcut;
                // The module's app mode is used to find plugins whose relation points at it as
                // master.
                var moduleAM = App.TranslateAppMode(shortcut);
                var moduleDisplayInformation = module.DisplayInformation;

                var state = ComputeLicenseState(shortcut, moduleAM, moduleDisplayInformation);

                // The third argument is set for demo or blocked modules and the last for blocked
                // or ended ones. SelectModuleAsync refuses to open an item whose CannotBeOpened is
                // set unless bypassed.
                var am = new ModuleActivation(moduleDisplayInformation, state.DisplayName,
                    state.Demo || state.Blocked,
                    state.ModuleName, shortcut, state.Blocked || state.TrialEnded);

                am.URI.Set(state.Uri);
                
                am.DateLimitation.Set(state.Until);

                newModules.Add(am);

                // Plugins
                foreach (var relation in ModulePluginRelation.Relation)
                {
                    // if module is Master in the Relation
                    if (relation.Value == moduleAM)
                    {
                        // For a plugin, the relation key's name serves as the licence shortcut and
                        // "Plugin_" plus that name as the display resource key.
                        string subPluginName = relation.Key.ToString();
                        var pluginInfo = $"Plugin_{subPluginName}";

                        var pluginState = ComputeLicenseState(subPluginName, moduleAM, pluginInfo);

                        // Each plugin gets the same licence rules as a module and is linked to its
                        // parent activation before being added to the parent's SubModules.
                        var plugin = new PluginActivation(subPluginName, pluginState.DisplayName,
                            pluginState.Demo || pluginState.Blocked,
                            pluginState.ModuleName, pluginState.Blocked || pluginState.TrialEnded, am);

                        plugin.URI.Set(pluginState.Uri);

                        plugin.DateLimitation.Set(pluginState.Until);

                        am.SubModules.UIAdd(plugin);
                    }
                }
            }

            // replaceExisting swaps the previous rows for the new list, so a licence change never
            // leaves stale or duplicate modules.
            _modules.UIAddRange(newModules, replaceExisting: true);
        }

        /// <summary>
        /// Hack to provide trixCA* trial licensing 
        /// </summary>
        [Obsolete("Hack to provide trixCA* trial licensing")]
        public static bool CannotBeActivatedWithoutLicense(string module)
        {
            // Matching ignores case. "trx" can never run without a licence. "prs" can run without
            // one only when the brand enables its demo mode, and every other module can.
            return module.ToLowerInvariant() switch
            {
                "trx" => true,
                "prs" => !BrandConfig.GetBrandConfigBooleanValue("EnablePRSDemoMode"),
                _ => false,
            };
        }

        public async Task SelectModuleAsync(IActivation? selected, bool bypass)
        {
            // A null selection does nothing.
            if (selected == null) return;

            // Unless bypassed, a blocked or ended module is not opened; the user is taken to the
            // activation page under Settings.
            if (selected.CannotBeOpened && !bypass)
            {
                AppInitializer.Instance.SN.NavigateTo<SettingsPage>();
                SettingsPage.NavigateTo<ActivationPage>();
                return;
            }

            // The selected name is shown in the busy popup while the whole activation runs.
            using (new BusyMessage.Region(selected.DisplayName))
            {
                AppResources.AppModeProperty.Set(App.TranslateAppMode(selected.ModuleShortName));

                // When the item's module display name equals its short name, ignoring case, the
                // plugin mode is NULL; otherwise the plugin mode is the item's short name
                // translated.
                AppResources.PluginModeProperty.Set(string.Equals(selected.ModuleDisplayName, selected.ShortName, StringComparison.OrdinalIgnoreCase)
                    ? EAppMode.NULL
                    : App.TranslateAppMode(selected.ShortName)
                );
                
                await App.Current.FilterOutAsync();

                await App.Current.CheckLicenseAndUpdates();
                
                // Looks the configuration up by display information first and by shortcut second;
                // the result, which may be null, goes to the library check.
                var config = App.Current.ModuleConfiguration.ModuleConfigurations.FirstOrDefault(o => o.DisplayInformation == selected.ModuleDisplayName)
                    ?? App.Current.ModuleConfiguration.ModuleConfigurations.FirstOrDefault(o => o.Shortcut == selected.ShortName);
                
                await ModuleManager.VerifyRequiredLibraries(config);

                DataManager.Instance.SetModuleSpecificDefaults();

                // The mode is read back from the property after the filter, licence and library
                // steps instead of being recomputed from the selection.
                EAppMode mode = AppResources.AppModeProperty.Value;
                var module = XMLModuleReader.LoadFromXml<List<XMLModule>>(mode);

                App.Current.XMLModule = module;
                
                App.Current.SetApplicationTitle();
                
                // With bypass, the module is configured and titled but no page is opened.
                if (!bypass)
                {
                    var license = AppResources.AppLicense;

                    if (mode == EAppMode.ENC)
                    {
                        if (license == ELicense.Demo)
                        {
                            // A demo Encode session is moved to app-local storage before its root
                            // folder is used for the activation check and project loading.
                            await DataStorage.Location.SetAsync(DataStorage.ELocation.AppLocal);
                            
                            var folder = await DataStorage.GetRootFolderAsync();

                            // A true result from the activation check ends selection here, without
                            // further navigation.
                            if (await App.Current.CheckEncodeActivation(folder.Path))
                            {
                                return;
                            }

                            // Try to jump to latest project
                            await App.Current.LoadProjectFiles(folder.Path);
                        }
                        else if (await App.Current.CheckEncodeActivation())
                        {
                            return;
                        }
                    }

                    // Regular views:
                    if (license == ELicense.Demo && FeatureManager.HistoryFeature.Value)
                    {
                        await App.ToProjectSelectionAsync(); // overriden for encode to encode selection!
                        return;
                    }

                    await TypicalInitAsync();

                    //History Construction Layout is Default for Intraoral  
                    if (module.SilentHistory==true)
                    {
                        await ActivateSilentHistoryAsync();
                    }

                    else if (FeatureManager.HistoryFeature.Value)
                    {
                        await App.ToProjectSelectionAsync();
                    }
                    else
                    {
                        await App.SetUpMainPage();
                    }
                   
                }
            }
        }
        /// <summary>
        /// Creates a default-named project in the long-term temporary folder, overrides the history
        /// folder with that project's folder and starts a new scene there.
        /// </summary>
        public static async Task ActivateSilentHistoryAsync()
        {
            var folder = await DataStorage.TemporaryFolder.GetLTSAsync();
            var project = await HistorySelectionModel.CreateProjectAsync(Utils.Extensions.GenerateDefaultName(), folder);
            var historyFolder = project?.LazyFolder.Value;
            DataStorage.OverriddenHistoryFolder.Set(historyFolder!);
            await HistorySelectionViewModelBase.CreateNewSceneAndStartAsync(historyFolder!);
        }

        public static async Task TypicalInitAsync()
        {
            // Only Encode mode needs extra setup: the export target is prepared before any page
            // opens.
            if (AppResources.AppModeProperty.Value == EAppMode.ENC)
            {
                await SettingsStoreCAD.SetupEncodeExportTargetAsync();
            }
        }

        protected override async Task OnReentranceAsync()
        {
            await base.OnReentranceAsync();
            
            // A null mode switch means nothing is pending and the page just re-enters.
            var next = App.Current.GetModeSwitch();
            if (next == null) return;

            // The module list is read through FromUIAsync rather than used directly from here.
            var modules = await _modules.FromUIAsync();

            foreach(var module in modules)
            {
                // Short names are compared with the enum name exactly; every matching module is
                // selected without bypass, so licence gating still applies.
                if(module.ShortName == next.Value.ToString())
                {
                    await SelectModuleAsync(module, false);
                }
            }
        }
    }
}
