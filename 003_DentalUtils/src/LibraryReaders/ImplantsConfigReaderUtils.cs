/*
 * Builds the list of implant library configurations that callers pick from and keeps it cached,
 * both in the static field and in the JSON file "ImplantLibraryCache.json" in local storage.
 * GetCachedImplantConfigsAsync is the entry point: it may first download a branded library from
 * the server into that file, then reuses the in-memory list or a prebuilt cache shipped in the
 * optional package. Otherwise it reads the file, checks it against the library version and folder
 * set, and rebuilds it when stale. Rebuilding goes through GetImplantConfigOptions, which locates
 * the library root with GetImplantConfigsFolderAsync and turns each subfolder's config.xml into an
 * ImplantConfig via ParseConfigData. CleanImplantConfigCacheAsync resets both the file and the
 * field, and GetCachedImplantConfigsAsync relies on it before recursing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.BrandManagement;
using System.Xml.Linq;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.SuiteAPI;
using Dental.Utils.Models;
using Dental.Utils.DataServices;
using Newtonsoft.Json;

namespace Dental.Utils.LibraryReaders
{
    /// <summary>
    /// Static helpers only; every method reads or writes the shared static cache, storage folders
    /// and brand settings, so results depend on the order of calls.
    /// </summary>
    public class ImplantsConfigReaderUtils
    {
        /// <summary>
        /// Maps a substring found in an Azure display name to a material category. GetAzureMaterial
        /// matches keys case-insensitively as substrings and returns the first hit in enumeration
        /// order. Keys that contain other keys, such as "Pre-milled" and "Pre-milled Abutment", map
        /// to the same value, so only the returned key (used for splitting the type text) differs.
        /// </summary>
        private static Dictionary<string, string> AzureMaterialMapping = new Dictionary<string, string>()
        {
            {"geo","geo"},
            {"PSA", "geo"},
            { "Pre-milled","Pre-Abutment"},
            {"Pre-milled Abutment","Pre-Abutment"},
            {"Pre-Abutment","Pre-Abutment"},
            {"BLANK-TI","Pre-Abutment"},
            {"ti-base","TI-BASE"},
            {"TI-Bases","TI-BASE"},
            {"TI-Base","TI-BASE"},
            { "TIBASE-A","TI-BASE"},
            { "TIBASE-C","TI-BASE"},
            {"TIBASE-T","TI-BASE"},
            {"TBASE-T","TI-BASE"}
        };

        /// <summary>
        /// Compared case-insensitively against the supplier name, after the trademark sign is
        /// removed, to choose the Azure parsing path in ParseConfigData; that path also skips the
        /// folder-name version and filter logic.
        /// </summary>
        private static string AzureLibraryDescriptor = "AZURE A ZIMVIE BRAND";

        /// <summary>
        /// Null means "not loaded yet". GetCachedImplantConfigsAsync fills it and hands out this
        /// same list instance; CleanImplantConfigCacheAsync resets it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        private static List<ImplantConfig> _cachedImplantConfigs = null;

        /// <summary>
        /// Deletes the cache file and forgets the in-memory list. Storage errors are logged and
        /// swallowed, so the in-memory reset below still happens when the delete fails.
        /// </summary>
        public static async Task CleanImplantConfigCacheAsync()
        {
            try
            {
                // TryGetFileAsync yields null when no cache file exists, in which case nothing is
                // deleted.
                var cacheFile = await(await DataStorage.LocalFolder.GetLTSAsync()).TryGetFileAsync("ImplantLibraryCache.json");
                if (cacheFile != null)
                {
                    await DataStorage.TryDeleteAsync(cacheFile, StorageDeleteOption.PermanentDelete);
                }
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }

            // Clear() runs before the field is nulled, so callers still holding the list returned
            // earlier by GetCachedImplantConfigsAsync see it emptied too.
            _cachedImplantConfigs?.Clear();
            _cachedImplantConfigs = null;
        }

        /// <summary>
        /// A config counts as usable only if it is non-null and has at least one type config. A
        /// null typeConfigs list fails through the null-conditional comparison, and so does an
        /// empty one.
        /// </summary>
        private static bool IsImplantConfigValid(ImplantConfig iC)
        {
            if (iC == null)
                return false;

            return iC?.typeConfigs?.Count > 0;
        }

        /// <summary>
        /// Decides whether the deserialized cache still matches the folders on disk. A folder whose
        /// name (case-insensitive) is in the cache is counted. Any other folder is parsed, and if
        /// it holds a valid implant config the cache is stale at once. Finally the count of matched
        /// folders must equal the cache size. For example, a cache of 3 libraries where one folder
        /// was deleted gives 2 != 3, so false. A null cache throws inside Any, which is caught and
        /// also gives false.
        /// </summary>
        private static async Task<bool> IsCacheUpToDateAsync(List<ImplantConfig> loadedCache, bool alwaysCheckFolderContent = false)
        {
            try
            {
                // Collects the folders that correspond to cached entries; only its count is used,
                // for the final comparison.
                var libraryFolders = new List<LTSFolder>();

                var configFileName = "config.xml";
                foreach (var folder in await GetImplantConfigsAsync("*"))
                {
                    // With alwaysCheckFolderContent the config file is fetched first, so folders
                    // without config.xml are ignored even when their name matches a cached
                    // library.
                    var configFile = alwaysCheckFolderContent ? await folder.TryGetFileAsync(configFileName) : null;
                    if (alwaysCheckFolderContent && configFile == null) continue;

                    if (loadedCache.Any(o => o.LibraryName.Equals(folder.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        libraryFolders.Add(folder);
                    }
                    else
                    {
                        //need to check if folder is implant and not any other content
                        try
                        {
                            // By default config.xml is fetched only for unknown folders, which
                            // spares a file lookup per cached library.
                            if (!alwaysCheckFolderContent)
                            {
                                configFile = await folder.TryGetFileAsync(configFileName);
                                if (configFile == null) continue;
                            }

                            // Parses with the same "*" filter and no type or material filter that
                            // the rebuild in GetCachedImplantConfigsAsync uses, so "valid here"
                            // means "would appear after a rebuild". Parse errors are swallowed, so
                            // a broken folder does not mark the cache stale.
                            var newConfig = await ParseConfigData(configFile, "*", "", null);

                            if (IsImplantConfigValid(newConfig))
                                return false;
                        }
                        catch {}
                    }
                }

                // Only reached when no unknown valid library was found; equality means no cached
                // library folder has disappeared.
                return libraryFolders.Count == loadedCache.Count;
            }
            catch(Exception e)
            {
                // Any failure while scanning is logged and treated as a stale cache, which
                // triggers a rebuild.
                RunningLog.Instance.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Attaches ordering information for manufacturers with a priority within the implant configs (Not sorting the configs, only attaching!)
        /// </summary>
        /// <param name="configs">the implants configs whose indices will be temporarily patched (no order is applied)</param>
        /// <returns>the patched implant configs</returns>
        private static List<ImplantConfig> AttachManufacturerSortingInfo(List<ImplantConfig> configs)
        {
            // Remembers the priority already found per supplier name so that later configs from
            // the same supplier skip the search. Its key lookup is case-sensitive, while the
            // search itself is not.
            Dictionary<string, int> manufacturerOrderIndex = new();

            // When the brand defines no priority list, the configs are returned unchanged.
            List<XMLPriorityManufacturer>? manufacturer = BrandConfig.Instance.ImplantLibraryManufactureOptions;
            if (manufacturer != null)
            {
                // Only priority entries whose BrandID matches the current brand (case-insensitive)
                // are considered.
                BrandConfig.GetString("BrandID", out var brandID);

                foreach (var config in configs)
                {
                    // Null configs and configs without a supplier name keep their
                    // SupplierOrderingNr untouched.
                    if (String.IsNullOrEmpty(config?.SupplierName)) continue; // invalid input

                    if (manufacturerOrderIndex.ContainsKey(config.SupplierName))
                    {
                        config.SupplierOrderingNr = manufacturerOrderIndex[config.SupplierName];
                        continue;
                    }

                    var prioManufacturer = manufacturer.FirstOrDefault(obj => string.Equals(obj.Name, config.SupplierName, StringComparison.OrdinalIgnoreCase) && string.Equals(obj.BrandID, brandID, StringComparison.OrdinalIgnoreCase));
                    // A priority of 0 is treated as "no priority". It is neither assigned nor
                    // memoized, so such a supplier is searched again for each of its configs.
                    if (prioManufacturer != null && prioManufacturer.Priority != 0)
                    {
                        config.SupplierOrderingNr = prioManufacturer.Priority;
                        manufacturerOrderIndex[config.SupplierName] = prioManufacturer.Priority;
                    }
                }
            }

            // Returns the same list instance, modified in place; no reordering happens here.
            return configs;
        }

        /// <summary>
        /// Returns "0" unless the internal package library is active and its version.json
        /// deserializes. An external library therefore always reports "0", which makes the version
        /// check in GetCachedImplantConfigsAsync always pass and leaves staleness to
        /// IsCacheUpToDateAsync.
        /// </summary>
        private static async Task<string> GetLibraryVersionAsync()
        {
            string result = "0";

            (bool UseInternalLibrary, LTSFolder? implantConfigFolder) = await GetImplantConfigsFolderAsync();
            if (UseInternalLibrary && implantConfigFolder != null)
            {
                var file = await implantConfigFolder.TryGetFileAsync("version.json");
                if (file != null)
                {
                    VersionInfo? versionInfo = await DataStorage.DeserializeJsonAsync<VersionInfo>(file);
                    if (versionInfo != null)
                    {
                        result = versionInfo.Version;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the wrapped cache form (version plus configs) first. When that yields null, the
        /// file is read again as a bare config list, and the version stays "0" so any library
        /// version above 0 marks it stale. A wrapper whose ImplantConfigs is missing returns a null
        /// list with the stored version.
        /// </summary>
        private static async Task<(List<ImplantConfig>?, string)> DeserializeImplantConfigCacheAsync(LTSFile file)
        {
            string version = "0";
            List<ImplantConfig>? result = new();
            ImplantLibraryInfo? temporaryInfo = await DataStorage.DeserializeJsonAsync<ImplantLibraryInfo>(file);
            if (temporaryInfo != null)
            {
                result = temporaryInfo.ImplantConfigs;
                version = temporaryInfo.Version;
            }
            else
            {
                result = await DataStorage.DeserializeJsonAsync<List<ImplantConfig>>(file);
            }

            return (result, version);
        }

        /// <summary>
        /// Main entry that returns the implant configs to show. The order is: optional server
        /// download, in-memory list, internal OEM cache, cache file with validity checks, and a
        /// full folder scan with a rewrite of the cache file. The result always passes through
        /// AttachManufacturerSortingInfo before it is stored in the static field.
        /// </summary>
        public static async Task<List<ImplantConfig>> GetCachedImplantConfigsAsync(Guid? groupID = null)
        {
            // The busy message stays active for the whole load, including a recursive reload, and
            // ends when the using block is disposed.
            using (new BusyMessage.RegionByResource("BusyMessage_LoadingImplantLibrary"))
            {
                var folder = await DataStorage.LocalFolder.GetLTSAsync();
                var cacheFile = await folder.TryGetFileAsync("ImplantLibraryCache.json");

                // The brand flag "LoadImplantLibraryFromServer" enables the server download step.
                var useInsightusLibrary = BrandConfig.GetBrandConfigBooleanValue("LoadImplantLibraryFromServer");
                var foundNewerImplantLibrary = false;

                if (useInsightusLibrary)
                {
                    // Returns true only when a library with a new ID was downloaded and written
                    // into the cache file; in that case the in-memory list must not be reused.
                    foundNewerImplantLibrary = await FetchNewestImplantLibrary(cacheFile);
                    // The download creates the cache file if none existed, so the handle is
                    // fetched again here.
                    cacheFile ??= await folder.TryGetFileAsync("ImplantLibraryCache.json");
                }

                // Reuses the already loaded list unless a newer server library was just written to
                // disk.
                if (_cachedImplantConfigs != null && !foundNewerImplantLibrary)
                {
                    return _cachedImplantConfigs; // cache already loaded
                }

                // The internal OEM cache is used only when nothing new came from the server. It
                // skips the cache file, version checks and folder scan entirely, and a missing
                // cache becomes an empty list, which is then kept in memory for later calls.
                if (!foundNewerImplantLibrary)
                {
                    BrandConfig.GetString("InternalImplantLibraryCache", out string? internalOEMLibraryName);

                    if (!string.IsNullOrWhiteSpace(internalOEMLibraryName))
                    {
                        _cachedImplantConfigs = AttachManufacturerSortingInfo(await GetInternalImplantLibraryCacheAsync(internalOEMLibraryName) ?? new List<ImplantConfig>());
                        return _cachedImplantConfigs;
                    }
                }

                // Stays null unless the cache file deserializes; null forces the folder scan
                // below.
                List<ImplantConfig>? loadedImplantConfigs = null;
                // Fallback version when the cache holds none; int.TryParse of it gives 0.
                string cacheVersion = "0";

                if (cacheFile != null)
                {
                    //load cache
                    try
                    {
                        (loadedImplantConfigs, cacheVersion) = await DeserializeImplantConfigCacheAsync(cacheFile);

                        //check if folders of cache are still up to date
                        //check if library version is greater than version of cache
                        var version = await GetLibraryVersionAsync();

                        // Unparsable versions become 0. For example, a cache at "3" with library
                        // "5" gives 5 <= 3, which is false, so the cache is stale; cache "5" with
                        // library "5" passes to the folder check. A freshly downloaded server
                        // library goes through these same checks.
                        int.TryParse(cacheVersion, out var cacheVersionNumber);
                        int.TryParse(version, out var libraryVersionNumber);
                        bool cacheUpToDate = libraryVersionNumber <= cacheVersionNumber;
                        if (cacheUpToDate)
                        {
                            // The folder comparison runs only when the version check passed, since
                            // a failed version check already decides the rebuild.
                            cacheUpToDate = await IsCacheUpToDateAsync(loadedImplantConfigs);
                        }
                        if (!cacheUpToDate)
                        {
                            //cleanup
                            await CleanImplantConfigCacheAsync();
                            // If the file survived the cleanup, recursing would hit the same stale
                            // file again and again. The method gives up and returns the field,
                            // which CleanImplantConfigCacheAsync has just set to null.
                            if (await folder.TryGetFileAsync("ImplantLibraryCache.json") != null)
                            {
                                RunningLog.Instance.WriteLine("GetCachedImplantConfigsAsync: Reset of the cache failed!");
                                return _cachedImplantConfigs;
                            }
                            // With the file gone, the recursive call takes the folder scan path
                            // and writes a fresh cache.
                            return await GetCachedImplantConfigsAsync();
                        }
                    }
                    catch (Exception e)
                    {
                        // A cache that fails to load is deleted. If the exception came after
                        // deserialization succeeded, loadedImplantConfigs stays set and is used
                        // below without rebuilding.
                        await CleanImplantConfigCacheAsync();
                        RunningLog.Instance.LogException(e);
                    }
                }

                // No usable cache: scan all library folders without filters and store the result
                // together with the current library version, so the next start can compare
                // versions.
                if (loadedImplantConfigs == null)
                {
                    loadedImplantConfigs = await GetImplantConfigOptions("*", "", null);

                    ImplantLibraryInfo infoToSave = new();
                    infoToSave.Version = await GetLibraryVersionAsync();
                    infoToSave.ImplantConfigs = loadedImplantConfigs;

                    //save cache
                    try
                    {
                        // The file is created only now because it may not have existed when the
                        // method started.
                        if (cacheFile == null)
                        {
                            cacheFile = await folder.CreateFileAsync("ImplantLibraryCache.json");
                        }

                        // A failed save is only logged. The freshly scanned list is still used in
                        // memory, and the next start scans again.
                        await DataStorage.SerializeJsonDataAsync(cacheFile, infoToSave);
                    }
                    catch (Exception e)
                    {
                        RunningLog.Instance.LogException(e);
                    }
                }

                //load only one version
                _cachedImplantConfigs = AttachManufacturerSortingInfo(loadedImplantConfigs?.OrderBy(o => o.LibraryNameWithoutVersion).ThenByDescending(a => a.VersionNumber).GroupBy(g => g.LibraryNameWithoutVersion).Select(y => y.First()).ToList());
            }

            // The list stored just above holds one entry per LibraryNameWithoutVersion, the one
            // whose VersionNumber sorts highest as a string, with manufacturer priorities
            // attached. Every return path in this method returns this same field.
            return _cachedImplantConfigs;
        }

        /// <summary>
        /// Asks the server for the branded library ID for the current group and brand. It downloads
        /// the content only when that ID differs from the stored CurrentImplantLibraryID. Non-empty
        /// content is written as UTF-8 into the cache file and the new ID is stored. Returns true
        /// only after both steps; network errors are logged and yield false.
        /// </summary>
        private static async Task<bool> FetchNewestImplantLibrary(LTSFile cacheFile)
        {
            APIResult<Guid?>? guidResult = null;
            const string guidCall = "SuiteAPI/Branding/GetBrandedImplantLibraryIdFromID/?groupID={0}&brandID={1}";
            BrandConfig.GetString("BrandID", out var brandID);

            Guid? currentGroupId = SettingsStoreBase.ImplantLibraryOrigin;
            // An empty group ID is sent as null rather than as an all-zero value.
            if (currentGroupId == Guid.Empty) currentGroupId = null;

            try
            {
                guidResult = await APIService.Instance.GetAction<APIResult<Guid?>>(guidCall, currentGroupId, brandID);
            }
            catch (Exception e)
            {
                RunningLog.Instance.WriteLine($"{guidCall} - Error: {e}");
            }

            // A missing response, after an exception, is replaced by a result marked NoServer
            // before the success check.
            var ret = guidResult ?? new()
            {
                ServerResult = EResult.NoServer
            };

            if (!ret.IsSuccess || ret.Data == null)
                return false;

            // The library with this ID is already stored locally, so no download happens and the
            // existing cache stays in effect.
            if (ret.Data == SettingsStoreBase.CurrentImplantLibraryID)
                return false;

            APIResult<string>? result = null;
            const string call = "SuiteAPI/Branding/GetBrandedImplantLibraryContentFromID/?implantLibraryID={0}";
            try
            {
                var newLib = await APIService.Instance.GetAction<APIResult<string>>(call, ret.Data.Value);
                // A null Data throws here inside the try, which is logged and leaves result null.
                // Empty content is ignored the same way.
                if (newLib != null && newLib.Data.Length > 0)
                {
                    // The success result is built locally from the returned content; the
                    // response's own ServerResult is not consulted.
                    result = new()
                    {
                        ServerResult = EResult.Success,
                        Data = newLib.Data
                    };
                }
            }
            catch (Exception e)
            {
                RunningLog.Instance.WriteLine($"{call} - Error: {e}");
            }

            var responseResult = result ?? new()
            {
                ServerResult = EResult.NoServer
            };

            if (!responseResult.IsSuccess)
                return false;

            // The downloaded string is written unchanged and later read back by
            // DeserializeImplantConfigCacheAsync, so it must use one of the JSON forms that method
            // accepts.
            cacheFile ??= await (await DataStorage.LocalFolder.GetLTSAsync()).CreateFileAsync("ImplantLibraryCache.json");
            await DataStorage.WriteFileAsync(cacheFile, responseResult.Data, UnicodeEncoding.Utf8);
            // The ID is stored only after the write completes. If the write throws, the exception
            // leaves this method with the old ID in place, so the next call downloads again.
            SettingsStoreBase.CurrentImplantLibraryID = ret.Data.Value;

            return true;
        }

        /// <summary>
        /// Loads a prebuilt cache file of the given name from the "library" folder of the optional
        /// implant package. It returns null when the package, folder or file is missing or any step
        /// throws; the stored version is ignored.
        /// </summary>
        private static async Task<List<ImplantConfig>?> GetInternalImplantLibraryCacheAsync(string cacheName)
        {
            List<ImplantConfig>? result = null;
            
            try
            {
                var package = await OptionalPackages.GetInstalledLocationAsync("Dental.Libraries.Implants");
                if (package != null)
                {
                    package = await package.GetFolderAsync("library");
                    if (package != null)
                    {
                        var cacheFile = await package.TryGetFileAsync(cacheName);
                        if (cacheFile != null)
                        {
                            (result, _) = await DeserializeImplantConfigCacheAsync(cacheFile);
                            return result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RunningLog.Instance.WriteLine($"{nameof(GetInternalImplantLibraryCacheAsync)} -> Error: {e}");
            }

            return result;
        }

        /// <summary>
        /// Picks the library root. The external-library entry with the fixed ID below decides, and
        /// internal is the default when that entry or its setting is absent. Internal resolves the
        /// package path "library/implant" and returns (true, null) as soon as a step is missing or
        /// throws. External opens the configured path and returns (false, null) on failure.
        /// </summary>
        private static async Task<(bool UseInternalLibrary, LTSFolder? ImplantFolder)> GetImplantConfigsFolderAsync()
        {
            string library = "library";
            string libName = "implant";
            LTSFolder? packageFolder = null;

            // Only the entry with this fixed ID decides between the package library and an
            // external path.
            var externalLibraryModel = ExternalProgramsDataService.Instance.AvailableExternalLibraries.FirstOrDefault(o => o.Id == Guid.Parse("208EAB33-8C37-415C-89A3-3B454AC663B4"));
            // A missing entry or unset value means the internal package library is used.
            var useInternalLibrary = externalLibraryModel?.UseInternalLibrary?.Value ?? true;
            var externalLibraryPath = externalLibraryModel?.LibraryPath?.Value;

            if (useInternalLibrary)
            {
                //use internal library
                try
                {
                    packageFolder = await OptionalPackages.GetInstalledLocationAsync("Dental.Libraries.Implants");
                    if (packageFolder == null) return (true, null);

                    packageFolder = await packageFolder.GetFolderAsync(library);
                    if (packageFolder== null) return (true, null);

                    packageFolder = await packageFolder.GetFolderAsync(libName);
                    if (packageFolder == null) return (true, null);
                    return (true, packageFolder);
                }
                catch
                {
                    return (true, null);
                }
            }
            else
            {
                //use library from given path
                try
                {
                    packageFolder = await LTSFolder.GetFolderFromPathAsync(externalLibraryPath);
                    return (false, packageFolder);
                }
                catch
                {
                    return (false, null);
                }
            }
        }

        /// <summary>
        /// Returns the immediate subfolders of the library root that match implantFilter ("*"
        /// returns all). It returns an empty list when no root folder could be resolved; whether
        /// the root is internal or external makes no difference here.
        /// </summary>
        private static async Task<List<LTSFolder>> GetImplantConfigsAsync(string implantFilter)
        {
            var configFolders = new List<LTSFolder>();

            (bool useInternalLibrary, LTSFolder? implantConfigFolder) = await GetImplantConfigsFolderAsync();
            if (implantConfigFolder == null) return configFolders;

            return await implantConfigFolder.GetFoldersAsync(implantFilter);
        }

        /// <summary>
        /// Parses the config.xml of every matching library folder. Folders without config.xml are
        /// skipped, and each parse failure is logged with its path and skipped, so one broken
        /// library does not stop the rest. Configs that fail IsImplantConfigValid, including those
        /// the filters reject, are dropped. LinkVersionOfImplantConfigs then orders the result and
        /// flags libraries that exist in several versions.
        /// </summary>
        public static async Task<List<ImplantConfig>> GetImplantConfigOptions(string implantFilter, string typeFilter, List<string>? materialFilter, Guid? groupID = null)
        {
            List<ImplantConfig> result = new List<ImplantConfig>();

            var configFileName = "config.xml";
            foreach (var folder in await GetImplantConfigsAsync(implantFilter))
            {
                var configFile = await folder.TryGetFileAsync(configFileName);
                if (configFile != null)
                {
                    try
                    {
                        var newConfig = await ParseConfigData(configFile, implantFilter, typeFilter, materialFilter);
                        //check if config is valid
                        if (IsImplantConfigValid(newConfig))
                            result.Add(newConfig);
                    }
                    catch (Exception e)
                    {
                        RunningLog.Instance.LogException(e, "Couldn't parse implant config '" + configFile.Path + "'");
                    }
                }
            }

            result = LinkVersionOfImplantConfigs(result);
            return result;
        }

        /// <summary>
        /// Orders the configs and marks every config that shares its versionless name with another
        /// config as having more versions. A set VersionNumber must occur inside LibraryName,
        /// because Remove with the -1 that IndexOf returns on a miss throws. LINQ sorting is
        /// stable, so the final order is by parsed yyyyMMdd date, newest first, with undated
        /// entries (0 ticks) last and ties kept in name order.
        /// </summary>
        private static List<ImplantConfig> LinkVersionOfImplantConfigs(List<ImplantConfig> result)
        {
            // 1. sort the list by the implant names without the versions
            // 2. sort again by the version date processed as a ticks number
            var sortedList = result.OrderBy(o => o.VersionNumber is null ? o.LibraryName : o.LibraryName.Remove(o.LibraryName.IndexOf(o.VersionNumber))).OrderByDescending(o => DateTime.TryParseExact(o.VersionNumber, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime versionDate) ? versionDate.Ticks : 0).ToList();

            // The group key is the library name with its first occurrence of the version removed.
            // For example, "Lib_GEO_20230101" and "Lib_GEO_20240101" both give "Lib_GEO_", so both
            // entries are flagged.
            foreach (var v in sortedList.GroupBy(g => g.VersionNumber is null ? g.LibraryName : g.LibraryName.Remove(g.LibraryName.IndexOf(g.VersionNumber))))
            {
                if (v.Count() > 1)
                {
                    foreach (var c in v)
                    {
                        c.AreMoreVersion = true;
                    }
                }
            }

            return sortedList;
        }

        /// <summary>
        /// Returns the first mapping key found as a case-insensitive substring of the display name,
        /// together with its category. It returns a pair of empty strings when none matches. The
        /// caller checks the name for blankness first, since a null name would throw in Contains.
        /// </summary>
        private static Tuple<string, string> GetAzureMaterial(string displayname)
        {
            // search inside dictionary if a key is contained in the display name
            foreach (var kvp in AzureMaterialMapping)
            {
                if (displayname.Contains(kvp.Key, StringComparison.OrdinalIgnoreCase))
                {
                    return new Tuple<string, string>(kvp.Key, kvp.Value);
                }
            }
            return new Tuple<string, string>("","");            
        }

        /// <summary>
        /// Parses an implant config xml file
        /// </summary>
        /// <param name="shortName">The library name prefix filter ('*' is ignored)</param>
        /// <param name="typeFilter">The filter for connection geometry type</param>
        /// <param name="materialFilter">The filter(s) for connection material</param>
        private static async Task<ImplantConfig?> ParseConfigData(LTSFile configFile, string shortName, string typeFilter, List<string>? materialFilter)
        {
            ImplantConfig? cf = null;

            // The whole file is read as text so anything in front of the XML can be cut off before
            // parsing.
            string xml = await DataStorage.ReadTextFileAsync(configFile);

            XDocument xmlDoc = new XDocument();

            try
            {
                // Drops everything before the first "<". A file with no "<" makes Substring(-1)
                // throw. That error, like any XML parse error, is only logged and leaves the empty
                // document created above.
                xml = xml.Substring(xml.IndexOf("<"));
                xmlDoc = XDocument.Parse(xml);
            }
            catch (Exception excep)
            {
                RunningLog.Instance.LogException(excep, "Parse Implant config issue!");
            }

            // Descendants never yields null, so an unparsed or empty document reaches the
            // FirstOrDefault check below and returns null there.
            var iLEntry = xmlDoc?.Descendants("ImplantLibraryEntry");

            if (iLEntry == null) return cf;

            // Only the first entry supplies display text and type configs, but Supplier and
            // SupplierVersion are searched across all entries.
            if (iLEntry.Count() > 1)
            {
                RunningLog.Instance.WriteLine("ParseConfigData: More than 1 ImplantLibraryEntry detected, please check if the format is correct!");
            }

            cf = new ImplantConfig();
            var parent = await DataStorage.TryGetParentAsync(configFile);
            // The folder name is the library identity; the cache, version detection and filters
            // all work on it.
            cf.LibraryName = parent?.Name;

            XElement? ILE = iLEntry.FirstOrDefault();
            if (ILE == null) return null;

            // The explicit string conversion yields null when the element is missing.
            cf.DisplayInformation = (string)ILE.Element("DisplayInformation");

            IEnumerable<XElement> suppview = iLEntry.Descendants("Supplier");
            string? supplier = string.Empty;

            if (suppview.Any())
            {
                // Takes the first non-empty Supplier value; if all are empty the result is null
                // and supplierName stays null.
                supplier = suppview.FirstOrDefault(a => !string.IsNullOrEmpty(a.Value))?.Value;
            }

            //remove the TM symbol
            string? supplierName = string.IsNullOrWhiteSpace(supplier) ? null : supplier.Replace("™", "");


            try
            {
                // Azure libraries encode manufacturer and system in DisplayInformation. For
                // example, "Acme - SystemX geo 3.5" splits at the first space into "Acme" and "-
                // SystemX geo 3.5". The material key "geo" cuts the type to "SystemX",
                // DisplayInformation becomes "geo 3.5", and ShortName becomes "geo " plus the
                // library name.
                if (string.Equals(AzureLibraryDescriptor, supplierName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(cf.DisplayInformation))
                {
                    var content = cf.DisplayInformation.Split(new char[] { ' ' }, 2);
                    // Trailing spaces and dashes are trimmed so "Acme -" becomes "Acme".
                    var manufacturerName = content?[0].TrimEnd(new char[] { ' ', '-' }).TrimStart();

                    var azureMaterialMapping = GetAzureMaterial(cf.DisplayInformation);

                    // Without a second part, for example a one-word display text, the system is
                    // empty.
                    var type = content?.Length > 1 ? content[1].TrimEnd().TrimStart(new char[] { ' ', '-' }) : "";
                    if (!string.IsNullOrEmpty(azureMaterialMapping.Item1))
                    {
                        type = type.Split(new string[] { azureMaterialMapping.Item1 }, StringSplitOptions.None).First().TrimStart(new char[] { ' ', '-', '|' }).TrimEnd(new char[] { ' ', '|' });
                    }

                    cf.SupplierName = manufacturerName;
                    cf.SupplierSystem = type;
                    cf.DisplayInformation = cf.DisplayInformation.Replace(cf.SupplierName + " - " + cf.SupplierSystem + " ", "");

                    // Azure names carry no version parsing, so LibraryNameWithoutVersion is simply
                    // the full folder name.
                    cf.ShortName = string.IsNullOrEmpty(azureMaterialMapping.Item2) ? cf.LibraryName : azureMaterialMapping.Item2 + " " + cf.LibraryName;
                    cf.LibraryNameWithoutVersion = cf.LibraryName;
                }
                else
                {
                    // Non-Azure libraries describe themselves in a sentence such as "Compatible
                    // with the SystemX by Acme." It is taken from the first non-empty
                    // SupplierVersion. A purely numeric SupplierVersion, or the absence of any
                    // SupplierVersion element, falls back to Supplier. If SupplierVersion elements
                    // exist but are all empty, nothing is parsed.
                    var suppversion = iLEntry.Descendants("SupplierVersion");

                    string? suppgroup = null;

                    if (suppversion.Any())
                    {
                        var br = suppversion.FirstOrDefault(a => !string.IsNullOrEmpty(a.Value))?.Value;
                        if (br is not null)
                        {
                            if (int.TryParse(br, out _))
                            {
                                br = supplier;
                            }

                            suppgroup = br;
                        }
                    }
                    else
                    {
                        suppgroup = supplier;
                    }

                    if (suppgroup is not null)
                    {
                        // Only the first line is used; it is cut at the first carriage return, or
                        // else at the first line feed. A break at position 0 leaves the whole text
                        // in use.
                        var enter = suppgroup.IndexOf("\r");
                        if (enter == -1)
                        {
                            enter = suppgroup.IndexOf("\n");
                        }

                        var firstline = enter > 0 ? suppgroup.Substring(0, enter) : suppgroup;

                        List<string> suppfield = new()
                        {
                            " by ",
                            " from "
                        };

                        // The separators are tried in order, " by " before " from ", each at its
                        // last occurrence; i must be above 0 so there is system text before it.
                        int i = -1;
                        int added = 0;
                        foreach (string s in suppfield)
                        {
                            i = firstline.LastIndexOf(s, StringComparison.OrdinalIgnoreCase);
                            if (i > 0)
                            {
                                added = s.Length;
                                break;
                            }
                        }

                        if (i > 0)
                        {
                            
                            // For "Compatible with the SystemX by Acme.", SupplierName becomes
                            // "Acme" once the trailing period is removed.
                            cf.SupplierName = firstline.Substring(i + added, firstline.Length - i - added).Trim();
                            if (cf.SupplierName.EndsWith("."))
                                cf.SupplierName = cf.SupplierName.Substring(0, cf.SupplierName.Length - 1);


                            var system = firstline.Substring(0, i);
                            // The longest phrase is removed first; otherwise "Compatible with "
                            // would strip first and leave "the" in the system name. Here the
                            // system text ends up "SystemX".
                            system = system.Replace("Compatible with the", "", StringComparison.OrdinalIgnoreCase);
                            system = system.Replace("Compatible with ", "", StringComparison.OrdinalIgnoreCase);
                            system = system.Replace("Compatible ", "", StringComparison.OrdinalIgnoreCase);
                            cf.SupplierSystem = system.Trim();
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Errors in supplier parsing are logged and parsing continues with whatever fields
                // were already set.
                RunningLog.Instance.LogException(e);
            }

            // Non-Azure libraries get ShortName, VersionNumber and LibraryNameWithoutVersion from
            // the folder name, and only they go through the material filter.
            if (!string.Equals(AzureLibraryDescriptor, supplierName, StringComparison.OrdinalIgnoreCase))
            {
                // A shortName of "*" leaves an empty root, which selects the unfiltered name
                // parsing.
                string shortNameOnlyRoot = shortName.Replace("*", "");

                if (string.IsNullOrEmpty(shortNameOnlyRoot))
                {
                    // Example: "Acme-SystemX-TI-BASE_20230101_conid" drops "_conid", takes
                    // "20230101" after the last "_" as the version, and leaves
                    // "Acme-SystemX-TI-BASE", which gets ShortName "TI-BASE". The suffix must
                    // parse as an int, so non-numeric suffixes or more than ten digits yield no
                    // version and no ShortName.
                    string lib = cf.LibraryName.Replace("_conid", "", StringComparison.OrdinalIgnoreCase);
                    if (lib.EndsWith("-offset", StringComparison.OrdinalIgnoreCase))
                    {
                        lib = lib.Replace("-offset", "", StringComparison.OrdinalIgnoreCase);
                    }
                    var last = lib.LastIndexOf("_");
                    if (last > -1)
                    {
                        string possibleVersion = lib.Remove(0, last + 1);
                        if (int.TryParse(possibleVersion, out var version))
                        {
                            cf.VersionNumber = possibleVersion;
                            lib = lib.Remove(last);

                            string searchFor = "-intrascan-H";
                            int lastIntrascan = lib.LastIndexOf(searchFor, StringComparison.OrdinalIgnoreCase);
                            // Cuts the "-intrascan-H" marker only when exactly one character
                            // follows it. For example, "X-GEO-intrascan-H2" becomes "X-GEO", whose
                            // suffix then gives ShortName "GEO".
                            if (lastIntrascan > 0 && lastIntrascan == lib.Length - searchFor.Length - 1)
                            {
                                lib = lib.Substring(0, lastIntrascan);
                            }

                            string[] matching = new string[]
                            {
                                "GEO","TI-BASE","PRE-ABUTMENT","FLEXLINK"
                            };

                            // The first suffix in array order wins; names ending in none of them
                            // keep no ShortName from this step.
                            for (int i = 0; i < matching.Length; i++)
                            {
                                var search = matching[i];
                                if (lib.EndsWith(search, StringComparison.OrdinalIgnoreCase))
                                {
                                    cf.ShortName = search;                                    
                                    break;
                                }
                            }                            
                        }
                    }
                }
                //only mark when implant is inside
                else if (cf.LibraryName.ToLowerInvariant().IndexOf(shortNameOnlyRoot.ToLowerInvariant()) == 0 && !string.IsNullOrEmpty(shortName) && shortName.Length < cf.LibraryName.Length)
                {
                    // Reached only when the folder name starts with the root (case-insensitive)
                    // and is longer than shortName. With root "Acme_" and
                    // "Acme_geo_20230101_conid", the rest "geo_20230101" splits into version
                    // "20230101" and ShortName "GEO". Here the version need not be numeric.
                    int index = cf.LibraryName.IndexOf(shortNameOnlyRoot);

                    cf.ShortName = cf.LibraryName.Remove(0, index + shortNameOnlyRoot.Length);
                    cf.VersionNumber = null;
                    cf.ShortName = cf.ShortName.Replace("_conid", "", StringComparison.OrdinalIgnoreCase);

                    int last = cf.ShortName.LastIndexOf("_");

                    if (last > -1)
                    {
                        cf.VersionNumber = cf.ShortName.Remove(0, last + 1);
                        cf.ShortName = cf.ShortName.Remove(last).ToUpper();
                    }

                }
                else
                {
                    // Libraries outside the given root keep no short name or version. They are not
                    // dropped here; only the material filter below can reject them.
                    cf.ShortName = null;
                    cf.VersionNumber = null;
                }

                // For example "Acme-SystemX-TI-BASE_20230101_conid" becomes
                // "Acme-SystemX-TI-BASE", the key GetCachedImplantConfigsAsync uses to keep one
                // version per library.
                cf.LibraryNameWithoutVersion = cf.LibraryName.Replace("_conid", "", StringComparison.OrdinalIgnoreCase);

                if (!string.IsNullOrEmpty(cf.VersionNumber))
                {
                    cf.LibraryNameWithoutVersion = cf.LibraryNameWithoutVersion.Replace("_" + cf.VersionNumber, "");
                }


                //make filter for library names (material)

                if (materialFilter != null)
                {
                    // A non-null but empty material list rejects every non-Azure library.
                    if (!materialFilter.Any())
                    {
                        return new ImplantConfig();
                    }
                    if (!string.IsNullOrEmpty(cf.ShortName))
                    {
                        // Derives the material from the folder name: the rest after the root,
                        // without "_conid" and the trailing version, then its last "_" segment.
                        // With root "Acme_" and "Acme_SystemX_geo_20230101", that gives "geo". It
                        // must equal a filter entry exactly, including case.
                        int index = cf.LibraryName.IndexOf(shortNameOnlyRoot);

                        string materialFromShortName = cf.LibraryName.Remove(0, index + shortNameOnlyRoot.Length);

                        materialFromShortName = materialFromShortName.Replace("_conid", "", StringComparison.OrdinalIgnoreCase);
                        int last = materialFromShortName.LastIndexOf("_");

                        if (last > -1)
                        {
                            materialFromShortName = materialFromShortName.Remove(last);
                            materialFromShortName = materialFromShortName.Split("_").LastOrDefault();
                        }

                        if (string.IsNullOrEmpty(materialFilter.Where(x => x == materialFromShortName).FirstOrDefault()))
                        {
                            return new ImplantConfig();
                        }
                    }
                    else
                    {
                        // Without a ShortName the root itself is checked instead, lower-cased.
                        // Dashes in a material become spaces, so "TI-BASE" matches a root
                        // containing "ti base".
                        cf.ShortName = cf.LibraryName.Trim();

                        bool found = false;
                        foreach (string mat in materialFilter)
                        {
                            if (shortNameOnlyRoot.ToLowerInvariant().IndexOf(mat.ToLowerInvariant().Replace("-", " ")) > -1)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            return new ImplantConfig();
                    }
                }
            }


            // Type configs come only from the first entry; a library where none survives ends with
            // an empty list and is later rejected by IsImplantConfigValid.
            var typeConfigs = new List<ImplantTypeConfig>();

            var configKeyDescriptor = "ImplantTypeConfig";

            foreach (var type in ILE.Descendants(configKeyDescriptor))
            {
                string? className = (string?)type.Element("Keyword");
                if (string.IsNullOrWhiteSpace(className))
                    continue;

                // The last run of digits and underscores, trimmed of underscores, is the keyword's
                // connection type. For example, "ABC_45" gives "45". Keywords with no digit or
                // underscore are skipped even when typeFilter is empty.
                Regex onlytypeRe = new("[\\d_]+");
                MatchCollection onlytypeMatches = onlytypeRe.Matches(className);

                if (onlytypeMatches.Count > 0)
                {
                    if (string.IsNullOrWhiteSpace(typeFilter) || 
                        onlytypeMatches.Last().Value.Trim('_') == typeFilter || 
                        className == typeFilter)
                    {
                        // An empty filter accepts every keyword that has such a run; otherwise
                        // either the extracted type or the whole keyword must equal typeFilter.
                        var newConfig = new ImplantTypeConfig();
                        
                        newConfig.DisplayInformation = (string?)type.Element("DisplayInformation");
                        newConfig.Material = (string?)type.Element("MaterialShortName");
                        newConfig.SupportFilename = (string?)type.Element("SupportFilename");
                        newConfig.Keyword = className;

                        var subtypeConfigs = new List<ImplantSubtypeConfig>();

                        foreach (var subtype in type.Descendants("ImplantSubtypeConfig"))
                        {
                            var newScrewConfig = new ImplantSubtypeConfig();
                            newScrewConfig.DisplayInformation = (string?)subtype.Element("DisplayInformation");
                            newScrewConfig.Keyword = (string)subtype.Element("Keyword");
                            newScrewConfig.SupportFilename = (string?)subtype.Element("SupportFilename");

                            // The geometry name is computed from the parent type config, which
                            // already has its own fields set but not yet its subtype list.
                            newScrewConfig.ComputedGeometryName = newScrewConfig.CalculateGeometryName(newConfig);

                            subtypeConfigs.Add(newScrewConfig);
                        }

                        newConfig.subtypeConfigs = subtypeConfigs;
                        //fallback to compute the name for the implant geometry origin 
                        if (!newConfig.subtypeConfigs.Any() && !string.IsNullOrWhiteSpace(newConfig.SupportFilename))
                        {
                            // Used only for types without subtypes. The name is the support file's
                            // name without extension, followed by a dot.
                            newConfig.ComputedGeometryName = Legacy.GetFileNameWithoutExtension(newConfig.SupportFilename) + ".";
                        }

                        typeConfigs.Add(newConfig);
                    }
                }
            }

            // The config is returned even with an empty type list; callers decide validity.
            cf.typeConfigs = typeConfigs;
            return cf;
        }

    }
}
