/*
 * Backs a package cache screen that lists installed local packages and installable remote package
 * headers, each narrowed by its own search text, ranked by support for the current app mode and
 * grouped by display type. The install, upload, install-all and update-all commands report through
 * the shared OperationProgress and OperationCaption properties, collect messages in a private list
 * and merge it into Log at the end. The install-style commands hold localService.Modifying true
 * for their whole run through an outer try/finally. They trigger a local re-fetch only when at
 * least one install succeeded. Static filter-out state is shared by every instance and changed
 * through SetFilterOut.
 */
using System.Collections.ObjectModel;
using Dental.Manager.ViewModels;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.SearchHost;
using Dental.Utils.Portal;
using AsyncRelayCommand = Dental.Utils.MVVM.RelayCommands.AsyncRelayCommand;
using RelayCommand = Dental.Utils.MVVM.RelayCommands.RelayCommand;

namespace Dental.Utils.ViewModels;

public class LocalCacheViewModel : AsyncInitViewModelWithHelp, IRefreshAsync {
    /// <summary>
    /// Filled only after an operation finishes, through SyncCollectionNicelyAsync. A watcher on it
    /// drives ShowLog, and ClearLogCmd empties it.
    /// </summary>
    public readonly ObservableCollection<string> Log = new();
    
    /// <summary>
    /// Remote packages whose SupportedModes contains any of these modes are hidden. For example,
    /// with [A] here, a package with modes [A, B] is hidden, while one with modes [B] or null
    /// stays.
    /// </summary>
    private static readonly List<EAppMode> FilterOut = new();
    /// <summary>
    /// This counter carries no data of its own. It is listed among the remote search host's owner
    /// properties, so bumping it re-runs the remote filter, which the plain FilterOut list could
    /// not do by itself.
    /// </summary>
    private static readonly Property<int> FilterVersion = new();
    
    /// <summary>
    /// Being static, this affects every instance. The list is replaced before the version bump, so
    /// the re-filter that the bump causes already sees the new modes.
    /// </summary>
    public static void SetFilterOut(IEnumerable<EAppMode> modes) {
        FilterOut.Clear();
        FilterOut.AddRange(modes);
        FilterVersion.Set(FilterVersion.Value + 1);
    }

    public LocalCacheViewModel() {
        var localService = LocalCacheDataService.Instance;
        var remoteService = RemoteCacheDataService.Instance;

        PackagesSettingsLocked = new UIPropertyS<bool>(
            UID(nameof(PackagesSettingsLocked)),
            UIAutoCompute.Get(localService.PackagesSettingsLocked)
        );
        
        // Installing from picked files is enabled only while the local service reports CanModify.
        InstallCmd = new AsyncRelayCommand(RCCA(nameof(InstallCmd)), new AsyncRelayCommand.CA(true, localService.CanModify), InstallImplAsync);

        LocalSearch = new UIPropertyC<string>(UID(nameof(LocalSearch)));
        RemoteSearch = new UIPropertyC<string>(UID(nameof(RemoteSearch)));

        {
            var appModeProp = Resources.AppModeProperty;
            
            // Keeps a package only when MatchSearch accepts the search and
            // PreInstalled.SearchValue for the same search is false. Because LocalSearch and the
            // app mode are owner properties, a change to either re-runs the filter and the
            // ordering.
            FilteredLocalPackages = new SearchHost<LocalCachePackage>(new SearchHost<LocalCachePackage>.CtorArgs(
                filter: (p, h) => p.MatchSearch(h) && !p.PreInstalled.SearchValue(h),
                ownerProperties: [LocalSearch, appModeProp],
                null,
                null,
                orderAfter: list => {
                    // The app mode is read again on each ordering pass, so the ranking follows the
                    // mode that is current now, not the one at construction.
                    var appMode = Resources.AppModeProperty.Value;
                    
                    var orderedPackages = list
                        .OrderBy(r => {
                            var modes = r.SupportedModes.Value;
                            if (modes != null && modes.Contains(appMode)) {
                                return 0; // fully supported
                            }
                            if (modes != null && !modes.Contains(appMode)) {
                                return 2; // not supported, last
                            }
                            return 1;
                        })
                        .ThenBy(r => r.DisplayType.Value)
                        .ThenBy(r => r.DisplayName.Value)
                        .ToList();
                    
                    // The ordering is applied in place. ToList above builds the sorted copy before
                    // Clear runs, so the deferred query never reads the emptied list.
                    list.Clear();
                    list.AddRange(orderedPackages);
                },
                null,
                LocalSearch
            ), this, localService.DataHook);
            
            // Groups the filtered UI result by DisplayType. The selector array names DisplayType,
            // the property the group key is read from.
            GroupedLocalPackages = new GroupedObservableCollection<LocalCachePackage, string>(
                vm: this,
                FilteredLocalPackages.Result.UI,
                group: p => p.DisplayType.Value,
                new Func<LocalCachePackage, IProperty>[] {
                    p => p.DisplayType,
                }
            );
            
            // Purge needs both conditions. It reads the grouped, filtered list, so a search that
            // hides every package also disables purge.
            var localPackagesChangedProp = new Property<bool>(AutoCompute.Get(GroupedLocalPackages.CW.ContainsItems, localService.CanModify, (a, b) => a && b));
            
            PurgeCmd = new AsyncRelayCommand(RCCA(nameof(PurgeCmd)), new AsyncRelayCommand.CA(true, localPackagesChangedProp), localService.PurgeAsync);

            // Stays within 0–100 during an operation and is set to null in every command's finally
            // block once the operation is over.
            OperationProgress = new UIPropertyN<double>(UID(nameof(OperationProgress)));
            OperationCaption = new UIPropertyC<string>(UID(nameof(OperationCaption)));

            var logCW = new CollectionWatcher<string>(Log);
            
            ShowLog = new UIPropertyS<bool>(UID(nameof(ShowLog)), UIAutoCompute.Get(logCW.ContainsItems));
            ClearLogCmd = new RelayCommand(RCCA(nameof(ClearLogCmd)), null, () => Log.UIClear());
            
            // Watches the unfiltered local data, so an empty search result does not turn on
            // NoInstalledPackages.
            var localPackagesCW = new CollectionWatcher<LocalCachePackage>(localService.DataHook);
            
            NoInstalledPackages = new UIPropertyS<bool>(UID(nameof(NoInstalledPackages)), UIAutoCompute.Get(localPackagesCW.Empty));
        }
        {
            var appModeProp = Resources.AppModeProperty;
            
            // Wraps each remote LPLHeader from the remote data hook in an LPLHeaderVM. That
            // wrapped collection is what the remote search host filters.
            var coll = new CreatedObservableCollection<LPLHeader, LPLHeaderVM>(remoteService.DataHook, h => new LPLHeaderVM(this, h));
            
            // FilterVersion is an owner property here, so SetFilterOut re-runs this filter along
            // with search-text and app-mode changes.
            FilteredRemotePackages = new SearchHost<LPLHeaderVM>(new SearchHost<LPLHeaderVM>.CtorArgs(
                filter: (p, h) => {
                    // An empty FilterOut keeps every package. Otherwise a package survives only
                    // if, for each excluded mode, its modes are null or do not contain that mode.
                    var checkFilterOut = FilterOut.Count == 0 || FilterOut.All(am => {
                        var modes = p.SupportedModes.Value;
                        return modes == null || !modes.Contains(am);
                    });
                    
                    return p.MatchSearch(h) && checkFilterOut;
                },
                ownerProperties: [RemoteSearch, appModeProp, FilterVersion],
                null,
                null,
                orderAfter: list => {
                    var appMode = Resources.AppModeProperty.Value;
                    
                    var orderedPackages = list
                        .OrderBy(r => {
                            var modes = r.SupportedModes.Value;
                            // Legacy is checked first, so a legacy package ranks last (3) even
                            // when it supports the current mode.
                            if (r.Legacy.Value) return 3;
                            if (modes != null && modes.Contains(appMode)) {
                                return 0; // fully supported
                            }
                            if (modes != null && !modes.Contains(appMode)) {
                                return 2; // not supported, last
                            }
                            return 1;
                        })
                        .ThenBy(r => r.DisplayType.Value)
                        .ThenBy(r => r.DisplayName.Value)
                        .ToList();
                    
                    list.Clear();
                    list.AddRange(orderedPackages);
                },
                null,
                RemoteSearch
            ), this, coll);
            
            // Unlike the local grouping, this one also lists SupportedModes as a watched per-item
            // property.
            GroupedRemotePackages = new GroupedObservableCollection<LPLHeaderVM, string>(
                vm: this,
                FilteredRemotePackages.Result.UI,
                group: p => p.DisplayType.Value,
                new Func<LPLHeaderVM, IProperty>[] {
                    p => p.DisplayType,
                    p => p.SupportedModes,
                }
            );
            
            // The emptiness test reads the raw remote data rather than the filtered list. The same
            // value feeds both NoInstallablePackages and InstallAllCmd's enable state.
            var remotePackagesCW = new CollectionWatcher<LPLHeader>(remoteService.DataHook);
            var remotePackagesEmpty = remotePackagesCW.Empty;
            
            NoInstallablePackages = new UIPropertyS<bool>(UID(nameof(NoInstallablePackages)), UIAutoCompute.Get(remotePackagesEmpty));
                
            AddDSDependency(localService);
            AddDSDependency(remoteService);
                
            // Upload is gated only on the user being logged in. It neither checks CanModify nor
            // sets Modifying.
            UploadCmd = new AsyncRelayCommand(RCCA(nameof(UploadCmd)),
                new AsyncRelayCommand.CA(true, UserAccount.Instance.IsLoggedIn), UploadImplAsync);

            // Enabled when the remote data is non-empty and the local cache can be modified.
            var enableRemote = new Property<bool>(AutoCompute.Get(remotePackagesEmpty, localService.CanModify, (a, b) => !a && b));
            
            InstallAllCmd = new AsyncRelayCommand(RCCA(nameof(InstallAllCmd)), new AsyncRelayCommand.CA(true, enableRemote), InstallAllImplAsync);

            // Enabled when AvailableUpdates is a non-empty string and the local cache can be
            // modified.
            var enableUpdateAll = new Property<bool>(AutoCompute.Get(remoteService.AvailableUpdates, localService.CanModify, (s, b) => !string.IsNullOrEmpty(s) && b));
            
            UpdateAllCmd = new AsyncRelayCommand(RCCA(nameof(UpdateAllCmd)), new AsyncRelayCommand.CA(true, enableUpdateAll), UpdateAllImplAsync);
        }
    }

    public IRelayCommand InstallCmd { get; }

    async Task InstallImplAsync() {
        var localService = LocalCacheDataService.Instance;

        try {
            // Set before the picker opens. The outer finally clears it whether the picker, an
            // install or the re-fetch throws.
            localService.Modifying.Set(true);

            var log = new List<string>();

            var installedAny = false;
            
            var files = await DataStorage.PickFilesAsync(new DialogID(1), settingsID: "LocalCachePick", commitButtonText: Resources.GetString("InstallPackage_Pick"),
                exts: [".ziplib"],
                view: PickerViewMode.List, loc: PickerLocationId.DocumentsLibrary);

            try {
                OperationProgress.Set(0);

                var processed = 0;
                foreach (var file in files) {
                    // Progress is computed before the increment, so 4 files report 0, 25, 50 and
                    // 75, then 100 after the loop. The 100d keeps the division in floating point.
                    OperationProgress.Set(100d * processed++ / files.Count);
                    OperationCaption.Set(Resources.GetString("InstallingPackage", file.DisplayName));

                    // The compound OR always evaluates the await, so every file is still installed
                    // after an earlier success, and one success marks the whole batch.
                    installedAny |= await localService.InstallPackageAsync(file, log);
                }
            
                OperationProgress.Set(100);
                OperationCaption.Set(string.Empty);

                // Messages are gathered in a local list and merged into Log once, after all files
                // are done.
                await Log.SyncCollectionNicelyAsync(log);

                if (installedAny) {
                    // local cache was updated, re-fetch it
                    await localService.TriggerUpdateAsync();
                }
            } finally {
                // Null clears the progress display whether the loop finished or threw.
                OperationProgress.Set(null);
                OperationCaption.Set(string.Empty);
            }
        } finally {
            localService.Modifying.Set(false);
        }
    }
    
    public IRelayCommand PurgeCmd { get; }
    public IRelayCommand ClearLogCmd { get; }
    public IRelayCommand UploadCmd { get; }
    
    async Task UploadImplAsync() {
        var log = new List<string>();
            
        var uploadedAny = false;
        
        // Reuses the install picker's settingsID, so both pickers share their stored picker
        // settings.
        var files = await DataStorage.PickFilesAsync(new DialogID(1), settingsID: "LocalCachePick", commitButtonText: Resources.GetString("UploadPackage_Pick"),
            exts: [".ziplib"],
            view: PickerViewMode.List, loc: PickerLocationId.DocumentsLibrary);

        try {
            OperationProgress.Set(0);
            
            var processed = 0;
            foreach (var file in files) {
                OperationProgress.Set(100d * processed++ / files.Count);
                OperationCaption.Set(Resources.GetString("UploadingPackage", file.DisplayName));
                
                uploadedAny |= await RemoteCacheDataService.Instance.UploadAsync(file, log);
            }
            
            OperationProgress.Set(100);
            OperationCaption.Set(string.Empty);
            
            await Log.SyncCollectionNicelyAsync(log);
            
            // Only the remote service is refreshed after a successful upload; the local cache is
            // left as is.
            if (uploadedAny) {
                await AllDataServices.Instance.RefreshDSsAsync(false, RemoteCacheDataService.Instance);
            }
        } finally {
            OperationProgress.Set(null);
            OperationCaption.Set(string.Empty);
        }
    }

    public IRelayCommand InstallAllCmd { get; }
    
    async Task InstallAllImplAsync() {
        var localService = LocalCacheDataService.Instance;
        
        try {
            localService.Modifying.Set(true);
            
            // Returning here still runs the outer finally, so Modifying is reset.
            var tmpRoot = await DataStorage.TemporaryFolder.GetLTSAsync();

            if (tmpRoot is null) return;
            
            // GenerateUniqueName gives each run its own download folder, even if an earlier one
            // with that name remains.
            var folder = await tmpRoot.CreateFolderAsync("download-package", CreationCollisionOption.GenerateUniqueName);

            if (folder is null) return;

            var log = new List<string>();

            try {
                OperationProgress.Set(0);

                // Legacy packages are excluded, matching the rank-3 demotion in the remote
                // ordering.
                var packages = (await RemoteCacheDataService.Instance.DataHook.FromUIAsync()).Where(p => !p.Legacy.Value).ToList();
                var installedAny = await InstallPackagesAsync(
                    packages,
                    folder,
                    log
                );

                OperationProgress.Set(100);
                OperationCaption.Set(string.Empty);

                await Log.SyncCollectionNicelyAsync(log);
                
                if (installedAny) {
                    await localService.TriggerUpdateAsync();
                }
            } finally {
                OperationProgress.Set(null);
                OperationCaption.Set(string.Empty);
                // The temporary download folder is deleted even when an install throws.
                await folder.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
        } finally {
            localService.Modifying.Set(false);
        }
    }
    
    public IRelayCommand UpdateAllCmd { get; }
    
    async Task UpdateAllImplAsync() {
        var localService = LocalCacheDataService.Instance;
        
        try {
            localService.Modifying.Set(true);

            var tmpRoot = await DataStorage.TemporaryFolder.GetLTSAsync();

            if (tmpRoot is null) return;
            
            var folder = await tmpRoot.CreateFolderAsync("download-package", CreationCollisionOption.GenerateUniqueName);

            if (folder is null) return;

            var log = new List<string>();

            try {
                OperationProgress.Set(0);

                var localPackages = await localService.DataHook.FromUIAsync();
                // A remote package is kept when any local DisplayName starts with its DisplayName,
                // ignoring case, with a null local name read as empty. For example, local "Crowns
                // Pro 2" matches both remote "Crowns Pro" and remote "Crowns".
                var packages = (await RemoteCacheDataService.Instance.DataHook.FromUIAsync())
                    .Where(remotePackage => localPackages.Any(localPackage =>
                        (localPackage.DisplayName.Value ?? string.Empty).StartsWith(
                            remotePackage.DisplayName.Value, StringComparison.OrdinalIgnoreCase)))
                    .ToList();

                // forceUpdate is passed as true, while InstallAllImplAsync relies on the false
                // default.
                var installedAny = await InstallPackagesAsync(
                    packages,
                    folder,
                    log,
                    forceUpdate: true
                );
                
                OperationProgress.Set(100);
                OperationCaption.Set(string.Empty);

                await Log.SyncCollectionNicelyAsync(log);
                
                if (installedAny) {
                    await localService.TriggerUpdateAsync();
                }
            } finally {
                OperationProgress.Set(null);
                OperationCaption.Set(string.Empty);
                await folder.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
        } finally {
            localService.Modifying.Set(false);
        }
    }

    async Task<bool> InstallPackagesAsync(List<LPLHeader> packages, LTSFolder folder, List<string> log, bool forceUpdate = false) {
        var installedAny = false;
        
        var processed = 0;
        foreach (var package in packages) {
            // Overall progress at the start of this package. The index increments only after the
            // install completes.
            OperationProgress.Set(100d * processed / packages.Count);
            OperationCaption.Set(Resources.GetString("InstallingPackage", package.MangledName));

            // The callback below reads this copy of the current index, which stays the same while
            // this package installs.
            var packageProgress = processed;
            // Blends in the package's own 0–100 progress. With 4 packages, index 1 and the package
            // at 50, the bar shows 100 × (1 + 0.5) / 4 = 37.5. A null package value makes the
            // whole expression null, which clears the bar.
            using var prop = new Property<float?>(new PropertyCA<float?>((bool _, bool __, Property<float?> self) => {
                OperationProgress.Set(100d * (packageProgress + self.Value / 100) / packages.Count);
            }));

            // Each package installs into the shared download folder and appends to the shared log.
            installedAny |= await RemoteCacheDataService.Instance.InstallPackageAsync(package, folder, log,
                forceUpdate: forceUpdate, progress: prop);

            processed++;
        }

        return installedAny;
    }

    #region LocalPackages

    public readonly UIPropertyS<bool> PackagesSettingsLocked;

    public readonly UIPropertyN<double> OperationProgress;
    public readonly UIPropertyC<string> OperationCaption;

    public readonly UIPropertyS<bool> ShowLog;

    public readonly UIPropertyC<string> LocalSearch;

    public readonly SearchHost<LocalCachePackage> FilteredLocalPackages;
    
    public readonly GroupedObservableCollection<LocalCachePackage, string> GroupedLocalPackages;

    public readonly UIPropertyS<bool> NoInstalledPackages;

    #endregion

    #region RemotePackages

    public readonly SearchHost<LPLHeaderVM> FilteredRemotePackages;
    
    public readonly GroupedObservableCollection<LPLHeaderVM, string> GroupedRemotePackages;
    
    public readonly UIPropertyC<string> RemoteSearch;

    public readonly UIPropertyS<bool> NoInstallablePackages;

    #endregion

    /// <summary>
    /// The refresh is delegated to RefreshDependenciesAsync.
    /// </summary>
    public Task RefreshAsync() => RefreshDependenciesAsync();

    public bool IsRetained() => false;
}
