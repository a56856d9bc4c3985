/*
 * Loads a work-type configuration library from the configurations the library already has loaded
 * plus the .wtd files in a local package cache folder. It then exposes the result either as one
 * merged root Configuration (Item) or as a flat list (Items), depending on the subclass.
 * LoadOnceAsync drives everything: it filters by a CAM short name and checks that required
 * packages are present, auto-installing and rescanning when they are not. In merge mode it merges
 * the package JSON pairwise, or reuses a cached merge file whose version sidecar matches the
 * installed package version. A cache-version change notification clears the loaded flag, so the
 * next LoadOnceAsync call rebuilds instead of returning early.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Library.WorkTypes;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;
using Dental.Utils.WorkTypes.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.Utils.Managing
{
    /// <summary>
    /// Subclasses supply the library, the package, library and subtype names, the short-name filter
    /// and the merge choice; this class owns loading, merging and the runtime version counter.
    /// </summary>
    public abstract class BaseWTDLPL : ILocalPackageLibrary<Configuration>
    {
        /// <summary>
        /// Filled only when MergeItems returns false; merge mode leaves this list untouched.
        /// </summary>
        private readonly ObservableCollection<Configuration> _items = new ObservableCollection<Configuration>();
        /// <summary>
        /// Filled only in merge mode. It is created once and refilled in place on every load, so
        /// references to Item stay valid across reloads.
        /// </summary>
        private readonly Configuration _root;
        /// <summary>
        /// Starts at -1, so the first load makes it 0. It is bumped at the start of each real load
        /// and published through RuntimeVersion only once the load finishes.
        /// </summary>
        private int _runtimeVersion = -1;
        private bool _isLoaded;

        /// <summary>
        /// Public mirror of _runtimeVersion, starting at -1 and set after AfterUpdate runs, so
        /// listeners only see versions whose data is complete.
        /// </summary>
        public readonly Property<int> RuntimeVersion = new Property<int>(new PropertyCA<int>(null, -1));

        /// <summary>
        /// Name of the cached merge result inside the packages folder; its version is read from a
        /// sidecar file named by appending ".version.json" to this name.
        /// </summary>
        public const string MergeFile = "Merge.wtu";

        protected BaseWTDLPL()
        {
            _root = new Configuration();

            // Any change to the local cache version marks the data stale, so the next
            // LoadOnceAsync call reloads instead of returning early.
            new ChangeResponse<int>(LocalCacheDataService.Instance.Version, _ =>
            {
                _isLoaded = false;
            }, false);
        }

        protected abstract Library.WorkTypes.WorkTypeLibrary GetLibrary();
        /// <summary>
        /// An empty or null filter accepts every configuration; otherwise a configuration must have
        /// at least one CAM type with this short name, compared case-insensitively.
        /// </summary>
        protected abstract string GetShortNameFilter();
        /// <summary>
        /// True selects the merged single-root mode (Item); false selects the list mode (Items).
        /// </summary>
        protected abstract bool MergeItems();
        protected abstract string GetPackageName();
        protected abstract string GetLibraryName();
        protected abstract string GetSubTypeName();

        public ObservableCollection<Configuration> Items => _items;
        public Configuration Item => _root;

        public async Task LoadOnceAsync()
        {
            // Returns with no load, no AfterUpdate call and no RuntimeVersion update while the
            // data is still marked current.
            if (_isLoaded) return;
            // Incremented even if the load later throws; _isLoaded then stays false, so the next
            // call retries with a higher number.
            _runtimeVersion++;

            // Tool to help separate things into thier properly packages
            var mutatedType = Legacy.GetExtension(GetPackageName());
            if (!string.IsNullOrEmpty(mutatedType))
                mutatedType = mutatedType.Substring(1);

            var type = GetLibraryName();
            var subType = GetSubTypeName();
            // GetMode returns null in this class, so warnings are shown unless a subclass
            // restricts them to a mode different from the current app mode.
            var canWarn = GetMode() is null || GetMode() == Resources.AppModeProperty.Value;

            using (new BusyMessage.RegionByResource($"LibraryLoading_{mutatedType}"))
            {
                // Runs before any files are read, inside the busy region.
                await CleanUpAsync();
                // ToList copies the library's configurations, so the removals and additions below
                // never change the library's own collection.
                var ws = GetLibrary().LoadedConfigurations.ToList();    // Load installed files
                string shortName = GetShortNameFilter();                // CAM type key
                var subFolder = await GetPackagesFolderAsync();         // Get local cache location

                // Process our local cache folder if neccesary
                bool shouldMerge = MergeItems();
                bool hasMergedResult = false;

                // get version to compare against merge file, if the merge version is the same, we should use the merged file
                Version baseVersion = await OptionalPackages.GetInstalledVersionAsync(GetPackageName());

                if (subFolder != null && shouldMerge)
                {
                    // The merge cache counts only when Merge.wtu exists, its version sidecar
                    // exists, and the sidecar's version equals baseVersion; any missing piece
                    // leaves hasMergedResult false.
                    var file = await subFolder.TryGetFileAsync(MergeFile);
                    hasMergedResult = file is not null;

                    // check merge version against chache package version
                    if (hasMergedResult)
                    {
                        var versionFile = await subFolder.TryGetFileAsync(MergeFile + ".version.json");
                        hasMergedResult = versionFile is not null;

                        if (hasMergedResult)
                        {
                            var packageVersion = await DataStorage.DeserializeJsonAsync<Version>(versionFile);
                            hasMergedResult = packageVersion is not null && packageVersion == baseVersion;
                        }
                    }
                }

                // Local .wtd files are scanned in list mode always, and in merge mode only when
                // the cache is unusable; a valid cache means ws keeps just the library's own
                // configurations.
                if (subFolder != null && (!shouldMerge || !hasMergedResult))
                {
                    foreach (var subFile in await subFolder.GetFilesAsync("*.wtd"))
                    {
                        // Parsing runs on the thread pool; a file whose load yields no Data is
                        // skipped.
                        var configuration = await Task.Run(async () => (await Configuration.LoadFromFileAsync(subFile)).Data);

                        if (configuration == null)
                            continue;

                        // Skips configurations none of whose CAM types carry the filter short
                        // name; with an empty filter nothing is skipped here.
                        if (!String.IsNullOrEmpty(shortName))
                            if (configuration.CamTypes.All(ct => !String.Equals(ct.ShortName, shortName, StringComparison.OrdinalIgnoreCase)))
                                continue; //STL Files are hardcoded to work in both modes

                        // In merge mode a local file replaces every ws entry with the same file
                        // name, compared case-insensitively. For example, a library A.wtd is
                        // dropped and the local A.wtd is added. In list mode both are kept.
                        if (shouldMerge)
                        {
                            // Remove the merges from ws
                            for (int i = 0; i < ws.Count; i++)
                                if (String.Equals(ws[i]?.File?.Name, configuration?.File?.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    ws.RemoveAt(i);
                                    // Steps back so the element that slid into the removed slot is
                                    // checked too.
                                    i--;
                                }
                        }

                        //If we didn't continue, add it. We can assume its compatible
                        ws.Add(configuration);
                    }
                }

                // Same short-name filter as above, applied to the whole list including the
                // library's own configurations.
                var filteredWs = string.IsNullOrEmpty(shortName) ? ws.ToArray() : ws.Where(w => w.CamTypes.Any(ct => string.Equals(ct.ShortName, shortName, StringComparison.OrdinalIgnoreCase))).ToArray();

                // Check if required packages are missing
                if (true)
                {
                    StringComparison sc = StringComparison.OrdinalIgnoreCase;
                    var packages = GetLibrary().RequiredPackages;
                    List<string> missingPackages = new();
                    // A required package counts as present only if some local package entry has
                    // this library's name as its Type and the package name as its DisplayName,
                    // both compared case-insensitively.
                    var packageLpls = await LocalCacheDataService.Instance.DataHook.FromUIAsync();

                    foreach (var package in packages)
                        if (packageLpls.FirstOrDefault(p => String.Equals(type, p.Type.Value, sc) && String.Equals(package, p.DisplayName.Value, sc)) is null)
                            missingPackages.Add(package);

                    // Extra rule for the Platforms library in the TRX app mode: a fixed package is
                    // added as missing when no local package name contains it and it is not
                    // already listed.
                    if (type == "Platforms" && Resources.AppModeProperty.Value == EAppMode.TRX && !packageLpls.Any(p => p.DisplayName.Value.Contains("trix™cast", sc)) && !missingPackages.Any(p => p.Contains("trix™cast", sc)))
                        missingPackages.Add("Trix™CAST²");

                    if (missingPackages.Any())
                    {
                        // Check if this is the proper library, to download it
                        if (await RemoteCacheDataService.Instance.AutoInstallPackagesAsync(missingPackages, type))
                        {
                            // reload configs using subfolder path
                            var subFiles = subFolder is null ? null : await subFolder.GetFilesAsync("*.wtd");

                            // subFiles is null when there is no packages folder, so no rescan
                            // happens.
                            if (subFiles != null)
                            foreach (var subFile in subFiles)
                            {
                                var configuration = await Task.Run(async () => (await Configuration.LoadFromFileAsync(subFile)).Data);

                                if (configuration == null)
                                    continue;

                                if (!String.IsNullOrEmpty(shortName))
                                    if (configuration.CamTypes.All(ct => !String.Equals(ct.ShortName, shortName, StringComparison.OrdinalIgnoreCase)))
                                        continue; //STL Files are hardcoded to work in both modes

                                // In list mode a file already in ws by path is skipped, so a
                                // rescan does not duplicate configurations.
                                if (!shouldMerge && ws.Any(w => String.Equals(w?.File?.Path, configuration.File?.Path, StringComparison.OrdinalIgnoreCase)))
                                    continue;

                                if (shouldMerge)
                                {
                                    // Remove the merges from ws
                                    for (int i = 0; i < ws.Count; i++)
                                        if (String.Equals(ws[i]?.File?.Name, configuration?.File?.Name, StringComparison.OrdinalIgnoreCase))
                                        {
                                            ws.RemoveAt(i);
                                            i--;
                                        }
                                }

                                //If we didn't continue, add it. We can assume its compatible
                                ws.Add(configuration);
                            }

                            // Refresh
                            packageLpls = await LocalCacheDataService.Instance.DataHook.FromUIAsync();
                            // Rebuilds the missing list from a fresh package snapshot, so the
                            // warning below reflects the state after installing.
                            missingPackages.Clear();
                            foreach (var package in packages)
                                if (packageLpls.FirstOrDefault(p => String.Equals(type, p.Type.Value, sc) && String.Equals(package, p.DisplayName.Value, sc)) is null)
                                    missingPackages.Add(package);

                            filteredWs = string.IsNullOrEmpty(shortName) ? ws.ToArray() : ws.Where(w => w.CamTypes.Any(ct => string.Equals(ct.ShortName, shortName, StringComparison.OrdinalIgnoreCase))).ToArray();
                            // The merged output must be rebuilt now that new files may exist, so
                            // the cache is ignored.
                            hasMergedResult = false;
                        }

                        // Warns when packages are still missing, either because installing failed
                        // or because it was not attempted successfully, provided warnings are
                        // allowed for this mode.
                        if (missingPackages.Any() && canWarn)
                            await MessageBox.ShowOkWithTitleAsync(Resources.GetString("Dialog_RequiredInstallationFailed", subType));
                    }
                }

                // check for an autoinstall, only if we didnt already find something to automerge
                if (true)
                {
                    // Attempt the autoinstall logic
                    if (subFolder != null && shouldMerge && !filteredWs.Any())
                    {
                        var packages = GetLibrary().PackagesToAutoInstall;

                        if (packages.Any())
                        {
                            // Check if this is the proper library, to download it
                            if (await RemoteCacheDataService.Instance.AutoInstallPackagesAsync(packages, type))
                            {
                                // reload configs using subfolder path
                                var subFiles = await subFolder.GetFilesAsync("*.wtd");

                                // No null check is needed here, because subFolder was checked
                                // non-null in the condition above.
                                foreach (var subFile in subFiles)
                                {
                                    var configuration = await Task.Run(async () => (await Configuration.LoadFromFileAsync(subFile)).Data);

                                    if (configuration == null)
                                        continue;

                                    if (!String.IsNullOrEmpty(shortName))
                                        if (configuration.CamTypes.All(ct => !String.Equals(ct.ShortName, shortName, StringComparison.OrdinalIgnoreCase)))
                                            continue; //STL Files are hardcoded to work in both modes

                                    if (shouldMerge)
                                    {
                                        // Remove the merges from ws
                                        for (int i = 0; i < ws.Count; i++)
                                            if (String.Equals(ws[i]?.File?.Name, configuration?.File?.Name, StringComparison.OrdinalIgnoreCase))
                                            {
                                                ws.RemoveAt(i);
                                                i--;
                                            }
                                    }

                                    //If we didn't continue, add it. We can assume its compatible
                                    ws.Add(configuration);
                                }

                                filteredWs = string.IsNullOrEmpty(shortName) ? ws.ToArray() : ws.Where(w => w.CamTypes.Any(ct => string.Equals(ct.ShortName, shortName, StringComparison.OrdinalIgnoreCase))).ToArray();

                                if (canWarn)
                                    await MessageBox.ShowOkWithTitleAsync(Resources.GetString("Dialog_AutoInstallationComplete", subType));

                                // The new files invalidate any cached merge, so it is rebuilt
                                // below.
                                hasMergedResult = false;
                            }
                        }
                    }

                    // Begin merge logic
                    if (shouldMerge)
                    {
                        // Lots of gloss like environment cast typing, etc.
                        JObject? rootO = null;

                        // We already have a merge file I cant load directly (Nito, please allow this!)
                        if (hasMergedResult)
                        {
                            // Reuses the cached merge text, parsed on the thread pool; no
                            // per-package merging happens on this path.
                            rootO = await Task.Run(async () =>
                            {
                                // Get this loaded
                                return JObject.Parse(await DataStorage.ReadTextFileAsync(subFolder, MergeFile));
                            });
                        }
                        else
                        {
                            // Load packages
                            var filteredTs = new List<Tuple<Configuration, Version, LPLHeader>>();
                            // Pairs each filtered configuration that has a file with a version and
                            // the optional header from its "<path>.version.json" sidecar.
                            foreach (var w in filteredWs)
                                if (w.File is not null)
                                {
                                    // Defaults to 0.0; it is replaced by the sidecar header's
                                    // version when a header is read.
                                    var packageVersion = new Version();
                                    
                                    // get local package version
                                    var localversion = await LTSFile.TryGetFileFromPathAsync(w.File.Path + ".version.json");
                                    LPLHeader? localVerInfo = null;

                                    if (localversion is not null)
                                    {
                                        localVerInfo = await DataStorage.DeserializeJsonAsync<LPLHeader>(localversion);

                                        if (localVerInfo is not null)
                                        {
                                            packageVersion = localVerInfo.Version;
                                        }
                                    }

                                    // if we still dont have a version lets use baseVersion instead
                                    if (packageVersion is null)
                                    {
                                        // Reached when the header exists but carries no version;
                                        // the installed package version is used instead.
                                        packageVersion = baseVersion;
                                    }

                                    filteredTs.Add(new Tuple<Configuration, Version, LPLHeader>(w, packageVersion, localVerInfo));
                                }

                            // Sort the list by SchemePackages if needed
                            var order = GetLibrary().SchemePackages ?? new List<string>();

                            // Sorts by the library's SchemePackages order, using each package's
                            // header DisplayName. OrderBy is stable, so entries with equal keys
                            // keep their previous order.
                            if (order.Any())
                            {
                                filteredTs = filteredTs
                                    .OrderBy(t =>
                                    {
                                        LPLHeader? h = t.Item3;

                                        // Entries without a header or display name sort last, as
                                        // do names not in the order list.
                                        if (h is null)
                                            return int.MaxValue;

                                        string displayName = h.DisplayName;

                                        if (string.IsNullOrEmpty(displayName))
                                            return int.MaxValue;

                                        // Find the index of this package in the order list
                                        int pos = order.IndexOf(s => string.Equals(s, displayName, StringComparison.OrdinalIgnoreCase));

                                        // Not found, or if the order list is empty... put it at the end
                                        return (pos == -1) ? int.MaxValue : pos;
                                    })
                                    .ToList();
                            }

                            // Load the jobjects
                            var toLoad = new Tuple<JObject, Version>[filteredTs.Count];
                            // Reads and parses all files concurrently. Each task writes only its
                            // own index i, so toLoad keeps the sorted order.
                            await Task.WhenAll(filteredTs.Select(async (t, i) =>
                            {
                                var file = t.Item1.File;
                                var packageVersion = t.Item2;

                                if (file is null)
                                {
                                    toLoad[i] = null;
                                    return;
                                }

                                var str = await DataStorage.ReadTextFileAsync(file);

                                // Empty file text leaves a null slot, which is dropped below.
                                if (string.IsNullOrEmpty(str))
                                {
                                    toLoad[i] = null;
                                    return;
                                }

                                var o = await Task.Run(() =>
                                {
                                    return JObject.Parse(str);
                                });

                                toLoad[i] = new Tuple<JObject, Version>(o, packageVersion);
                            }));
                            // Cull from nulls
                            var toMerge = new List<Tuple<JObject, Version>>(toLoad.Length);
                            foreach (var element in toLoad)
                                if (element != null)
                                    toMerge.Add(element);

                            // Lets set the first one as the base version
                            if (toMerge.Count > 1)
                            {
                                var mergeFirst = toMerge[0];

                                if (mergeFirst is not null)
                                {
                                    toMerge[0] = new Tuple<JObject, Version>(mergeFirst.Item1, baseVersion);
                                }
                            }

                            // Parallel pairwise merging to save time
                            while (toMerge.Count > 1)
                            {
                                // We use our own count for rounding odd counts
                                int newCount = toMerge.Count;

                                // Round odds... the last one will pass through
                                if (newCount % 2 != 0)
                                    newCount++;

                                // Divide by two
                                newCount /= 2;

                                // Parallel merge pass
                                var newRow = new Tuple<JObject, Version>[newCount];
                                // Each task reads only slots 2i and 2i+1 of toMerge and writes
                                // only newRow[i].
                                await Task.WhenAll(Enumerable.Range(0, newCount).Select(i => Task.Run(() =>
                                {
                                    var e1 = toMerge[i * 2];

                                    // The last one of an odd count has no partner
                                    var e2 = ((i * 2) + 1) >= toMerge.Count ? null : toMerge[(i * 2) + 1];

                                    // The survivor takes the newer version of the pair after a
                                    // merge, so later rounds compare against that version.
                                    newRow[i] = e1;

                                    // Otherwise, merge the pair and store the winner
                                    if (e2 != null)
                                    {
                                        // Merges the second JSON object into the first, passing
                                        // whether the second has a strictly newer version. The
                                        // first object is changed in place and survives the pair.
                                        ProfileUtils.MergeWTDObjects(e1.Item1, e2.Item1, (e2.Item2 > e1.Item2));
                                        // Keeps the first element's JSON object with the larger of
                                        // the two versions.
                                        newRow[i] = new Tuple<JObject, Version>(e1.Item1, (e2.Item2 > e1.Item2) ? e2.Item2 : e1.Item2);
                                    }

                                    return;
                                })));

                                // clear the list
                                toMerge.Clear();
                                // The next round works on the survivors in order, so
                                // earlier-sorted packages stay first in every pair.
                                toMerge.AddRange(newRow);
                            }

                            // Get the final result
                            if (toMerge.Count == 1)
                                rootO = toMerge[0].Item1;
                        }

                        // If we still have nothing, do the trick
                        rootO ??= new JObject();

                        // Lets flush the items
                        _root?.BooleanWorkTypeFields?.Clear();
                        _root?.BooleanWorkTypeMaterialFields?.Clear();
                        _root?.CamTypes?.Clear();
                        _root?.GroupAttributes?.Clear();
                        _root?.MaterialProperties?.Clear();
                        _root?.Materials?.Clear();
                        _root?.MatrialAbutmentTypes?.Clear();
                        _root?.NumericEnumerativeWorkTypeFields?.Clear();
                        _root?.NumericEnumerativeWorkTypeMaterialFields?.Clear();
                        _root?.NumericWorkTypeFields?.Clear();
                        _root?.NumericWorkTypeMaterialFields?.Clear();
                        _root?.TextWorkTypeFields?.Clear();
                        _root?.TextWorkTypeMaterialFields?.Clear();
                        _root?.ProfileWorkTypeFields?.Clear();
                        _root?.ProfileWorkTypeMaterialFields?.Clear();
                        _root?.TreatmentParameters?.Clear();
                        _root?.WorkTypes?.Clear();
                        _root?.WorkTypeMaterials?.Clear();
                        _root?.WorkTypeGroups?.Clear();
                        _root?.Fields?.BooleanFields?.Clear();
                        _root?.Fields?.NumericEnumerativeFields?.Clear();
                        _root?.Fields?.NumericFields?.Clear();
                        _root?.Fields?.TextFields?.Clear();
                        _root?.Fields?.ProfileFields?.Clear();
                        _root?.Sortings.SortedWorkTypeGroups?.Clear();

                        // Fills the existing _root instance from the merged JSON rather than
                        // replacing it, so Item keeps returning the same object.
                        rootO.Populate(_root);

                        // Associate the work types with the configuration
                        foreach (var temp in _root.WorkTypes)
                            temp.Configuration = _root;

                        // Write our merged result in LPLlib to support legacy app usage
                        await _root.WriteMergeFile(subFolder, hasMergedResult, MergeFile, baseVersion, rootO);
                    }
                    else
                    {
                        // Guess we're Items instead!
                        await _items.SyncCollectionNicelyAsync(filteredWs);
                    }
                }
                // Set only after a complete load inside the busy region; an exception above leaves
                // it false, so the next call tries again.
                _isLoaded = true;
            }

            // Allow callbacks now
            AfterUpdate();
            RuntimeVersion.Set(_runtimeVersion);
        }

        /// <summary>
        /// Builds installed-packages/&lt;extension without its first character&gt;/&lt;subtype&gt;,
        /// creating missing folders. It returns null when there is no installed-packages folder or
        /// the extension is empty; with an empty subtype, the extension folder itself is returned.
        /// </summary>
        public async Task<LTSFolder> GetPackagesFolderAsync()
        {
            var mutatedType = Legacy.GetExtension(GetPackageName());
            if (!string.IsNullOrEmpty(mutatedType))
                mutatedType = mutatedType.Substring(1);

            var subType = GetSubTypeName();
            var installedPackages = await DataStorage.GetInstalledPackagesFolderAsync();
            LTSFolder? subFolder = null;

            if (installedPackages != null && !String.IsNullOrEmpty(mutatedType))
            {
                subFolder = await installedPackages.CreateFolderAsync(mutatedType, CreationCollisionOption.OpenIfExists);
                if (!String.IsNullOrEmpty(subType) && subFolder != null)
                    subFolder = await subFolder.CreateFolderAsync(subType, CreationCollisionOption.OpenIfExists);
            }

            return subFolder;
        }

        /// <summary>
        /// Lookup order: package/material/printer, then package/printer, then package/material,
        /// else null. For example, with no material folder but a printer folder directly under the
        /// package, the printer folder is returned.
        /// </summary>
        public async Task<LTSFolder?> GetSupplementaryFolderAsync(string materialShortName, string printerShortName)
        {
            // LocalCache provides a folder for each package
            // All package data-driven logic are stored in LPLlib.wtd
            var folderPackages = await GetPackagesFolderAsync();

            // No packages folder means no supplementary folder can exist.
            if (folderPackages is null)
                return null;

            // For materials integration (i.e. Abutment), looks for a sub-folder in the
            // package folder that has the same short name as the installed light application.
            var materialFolder = await folderPackages.TryGetFolderAsync(materialShortName);

            // Further down a printer-specific folder
            var supplementaryFolder = materialFolder is null ? null : await materialFolder.TryGetFolderAsync(printerShortName);

            // Or go directly for Printers
            supplementaryFolder ??= await folderPackages.TryGetFolderAsync(printerShortName);

            // The material folder is the fallback when neither printer folder exists; it is null
            // if that is missing too.
            return supplementaryFolder ?? materialFolder;
        }

        /// <summary>
        /// Returns the raw counter, which is already incremented while a load is still running,
        /// unlike the published RuntimeVersion.
        /// </summary>
        public int GetRuntimeVersion()
        {
            return _runtimeVersion;
        }

        /// <summary>
        /// Null means missing-package and auto-install messages are shown in every app mode.
        /// </summary>
        protected virtual EAppMode? GetMode() => null;
        /// <summary>
        /// Hook that runs at the start of each real load, before the library and cache files are
        /// read.
        /// </summary>
        protected virtual Task CleanUpAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Being post process the MTD loading, this will allow personal customization
        /// </summary>
        protected virtual void AfterUpdate()
        {
            return;
        }

        /// <summary>
        /// Only marks the data stale; nothing reloads until LoadOnceAsync is called again.
        /// </summary>
        protected void ForceReload()
        {
            _isLoaded = false;
        }
    }
}
