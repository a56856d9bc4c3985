/*
 * Keeps the list of packages found in the local package cache, installs zipped packages into that
 * cache, and signs or checks package folders. RefreshImplAsync calls GetPackagesAsync to build
 * LocalCachePackage entries from cache subfolders and .wtd files. On its first run,
 * GetPackagesAsync also collects pre-installed packages from the installed optional libraries into
 * _preInstalled. InstallPackageAsync unzips an archive into a temporary folder and compares its
 * contents with the known packages. It removes entries the user declines, then moves what remains
 * into the cache. SignAsync writes a ".signature" manifest, and CheckAsync/Verify check it, using
 * the shared certificate, SHA1 hasher and ASCII encoding, which must agree on both sides.
 */
using System.Text;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using static Dental.Utils.LibraryReaders.OptionalPackages;
using Dental.Utils.Managing;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dental.Utils.DataServices;

/// <summary>
/// Instance is created lazily: Nested has an explicit static constructor, so SingletonInstance is
/// built on the first read of Instance.
/// </summary>
[Singleton]
public class LocalCacheDataService
     : ManagedDataService<LocalCachePackage, string>
{
     #region Singleton asspects
     public static LocalCacheDataService Instance
          => Nested.SingletonInstance;

     private class Nested
     {
          internal static readonly LocalCacheDataService SingletonInstance;

          static Nested()
          {
               SingletonInstance = new();
          }
     }
     #endregion

     /// <summary>
     /// Set to true for the duration of PurgeAsync; it feeds CanModify, so CanModify reads false
     /// while a purge is in progress.
     /// </summary>
     public readonly Property<bool> Modifying
          = new((PropertyCA<bool>?)null);
     /// <summary>
     /// A counter raised by TriggerSlimUpdate, giving a changed value without rescanning the disk.
     /// </summary>
     public readonly Property<int> Version
          = new((PropertyCA<int>?)null);

     /// <summary>
     /// Loaded from the embedded "LPLSigning.cer" resource; Sign uses its private key and Verify
     /// uses its public key.
     /// </summary>
     private readonly X509Certificate2 _certificate;
     /// <summary>
     /// Filled only during the first GetPackagesAsync pass that gets past the cache-folder check;
     /// GetPreInstalled hands out this same list.
     /// </summary>
     private readonly List<LocalCachePackage> _preInstalled = [];
     /// <summary>
     /// Cleared on that first pass. If the cache folder is missing, GetPackagesAsync returns
     /// earlier, so the pre-installed scan waits for a later refresh.
     /// </summary>
     private bool _onlyOnce = true;

     /// <summary>
     /// SignHash and VerifyHash receive a precomputed hash, so this name must describe the same
     /// algorithm as _hasher, and Padding must be the same for signing and verifying.
     /// </summary>
     public static readonly HashAlgorithmName HashAlgo = HashAlgorithmName.SHA1;
     public static readonly RSASignaturePadding Padding = RSASignaturePadding.Pkcs1;

     /// <summary>
     /// One hasher instance is shared by Sign, CheckAsync and Verify for every per-file hash and
     /// the manifest hash.
     /// </summary>
     private readonly SHA1 _hasher = SHA1.Create();
     /// <summary>
     /// Turns the manifest text into bytes before its final signature; Sign and Verify both use it,
     /// so non-ASCII path characters become '?' on both sides and still match.
     /// </summary>
     private readonly Encoding _encoding = Encoding.ASCII;

     /// <summary>
     /// Both SignAsync and CheckAsync delete this file before listing the folder, so the manifest
     /// never covers itself.
     /// </summary>
     public const string PackageSignatureFile = ".signature";
     /// <summary>
     /// A folder holding this file, or a type folder's subfolder carrying it, is read as a folder
     /// package with a header.
     /// </summary>
     public const string VersionFile = "version.json";

     public readonly Property<bool> CanModify;
     public readonly Property<bool> PackagesSettingsLocked;

     /// <summary>
     /// The lambda passed to the base joins Type, DisplayName and SVersion with colons, e.g.
     /// "T:Foo:1.2". The constructor then builds the derived flags and registers a dependency on
     /// LanguageDataService with AllDataServices.
     /// </summary>
     public LocalCacheDataService()
          : base(package => $"{package.Type.Value}:{package.DisplayName.Value}:{package.SVersion.Value}")
     {
          _certificate = new(Resources.GetResourceAsBytes("LPLSigning.cer"));
          // emulationMode is true for the four listed app modes. Settings count as locked only
          // when the root-folder lock is on and emulation is off. For example, lock on with mode
          // CUT gives PackagesSettingsLocked false, so CanModify is true unless a purge is
          // running.
          Property<bool> emulationMode = new(AutoCompute.Get(Resources.AppModeProperty, am => am is EAppMode.BDS or EAppMode.CUT or EAppMode.GNA or EAppMode.PRS));
          PackagesSettingsLocked = new(AutoCompute.Get(Resources.RootFolderSettingsLocked, emulationMode, (a, b) => a && !b));
          CanModify = new(AutoCompute.Get(PackagesSettingsLocked, Modifying, (a, b) => !a && !b));
          AllDataServices.Instance.AddDependency(this, LanguageDataService.Instance);
     }

     /// <summary>
     /// Returns the live list; it stays empty until the first scan has run.
     /// </summary>
     public IReadOnlyList<LocalCachePackage> GetPreInstalled()
          => _preInstalled;

     /// <summary>
     /// Order: the cheap version bump first, then the disk-space figures, then a refresh of this
     /// service together with RemoteCacheDataService.
     /// </summary>
     public async Task TriggerUpdateAsync()
     {
          TriggerSlimUpdate();
          await DiskSpace.Instance.UpdateAsync();
          await AllDataServices.Instance.RefreshDSsAsync(true, this, RemoteCacheDataService.Instance);
     }

     public void TriggerSlimUpdate()
          => Version.Set(Version.Value + 1);

     /// <summary>
     /// Fills result with cache packages. On the first call it also rebuilds _preInstalled from the
     /// installed optional libraries, which are never added to result.
     /// </summary>
     private async Task GetPackagesAsync(List<LocalCachePackage> result)
     {
          await DiskSpace.Instance.UpdateAsync();
          LTSFolder? localCache = await DataStorage.GetInstalledPackagesFolderAsync();
          // Without a cache folder, result stays empty.
          if (localCache == null)
               return;
          IReadOnlyList<OurPackage> libs = await OptionalPackages.GetCachedPackagesAsync();
          if (_onlyOnce)
          {
               _onlyOnce = false;
               _preInstalled.Clear();
               foreach (OurPackage lib in libs)
               {
                    // The package type comes from the library name: the code drops the first
                    // character, so a value like ".Implants" gives the type "Implants". Names that
                    // yield nothing are skipped.
                    string mutatedType = Legacy.GetExtension(lib.Name);
                    if (string.IsNullOrEmpty(mutatedType))
                         continue;
                    mutatedType = mutatedType[1..];
                    LTSFolder? subFolder = await OptionalPackages.GetInstalledLocationAsync(lib.Name);
                    Version? version = await OptionalPackages.GetInstalledVersionAsync(lib.Name);
                    // A library with no install location or no installed version contributes no
                    // pre-installed packages.
                    if (subFolder == null || version == null)
                         continue;
                    // The DemoPackages library is excluded from the .wtd scan; every other
                    // library's .wtd files become file packages.
                    if (!string.Equals(lib.Name, "Dental.Libraries.DemoPackages", StringComparison.OrdinalIgnoreCase))
                    {
                         foreach (LTSFile file in await subFolder.GetRecursiveFilesAsync("*.wtd"))
                         {
                              LocalCachePackage package = new(null, file);
                              package.Type.Set(mutatedType);
                              package.DisplayName.Set(file.Name);
                              package.Version.Set(version);
                              package.PreInstalled.Set(true);
                              // A .wtd's header lives in a sidecar "<path>.version.json". A .wtd
                              // is added to _preInstalled only when that sidecar exists; a null
                              // header keeps the library version and the file name.
                              LTSFile? versionFile = await LTSFile.TryGetFileFromPathAsync(file.Path + ".version.json");
                              if (versionFile != null)
                              {
                                   LPLHeader? header = await DataStorage.DeserializeJsonAsync<LPLHeader>(versionFile);
                                   if (header != null)
                                   {
                                        package.Version.Set(header.Version);
                                        package.DisplayName.Set(header.DisplayName ?? package.DisplayName.Value);
                                        package.SupportedModes.Set(header.SupportedModes);
                                        package.LicensedModuleName.Set(header.LicensedModuleName);
                                   }
                                   _preInstalled.Add(package);
                              }
                         }
                    }

                    // The Implants library is excluded from the folder scan. For the others, each
                    // version.json found at any depth marks its parent folder as a package.
                    if (!string.Equals(lib.Name, "Dental.Libraries.Implants", StringComparison.OrdinalIgnoreCase))
                    {
                         foreach (LTSFile file in await subFolder.GetRecursiveFilesAsync(VersionFile))
                         {
                              LTSFile versionFile = file;
                              LTSFolder folder = await versionFile.GetParentAsync();
                              LocalCachePackage package = new(folder, null);
                              package.Type.Set(mutatedType);
                              package.DisplayName.Set(folder.Name);
                              package.Version.Set(version);
                              package.PreInstalled.Set(true);
                              // A readable header replaces the library version and fills name,
                              // modes and licensed module. Otherwise the library version and
                              // folder name stay.
                              LPLHeader? header = await DataStorage.DeserializeJsonAsync<LPLHeader>(versionFile);
                              if (header != null)
                              {
                                   package.Version.Set(header.Version);
                                   package.DisplayName.Set(header.DisplayName ?? package.DisplayName.Value);
                                   package.SupportedModes.Set(header.SupportedModes);
                                   package.LicensedModuleName.Set(header.LicensedModuleName);
                              }
                              _preInstalled.Add(package);
                         }
                    }
               }
          }

          // Library names plus DemoPackages, which is scanned even when no such library is cached.
          // Union drops exact duplicates only, comparing case-sensitively.
          string[] folderNames = [.. libs.Select(lib => lib.Name).Union(["Dental.Libraries.DemoPackages"])];
          foreach (string folderName in folderNames)
          {
               string mutatedType = folderName;
               string mangledType = Legacy.GetExtension(mutatedType);
               if (string.IsNullOrEmpty(mangledType))
                    continue;
               mangledType = mangledType[1..];
               // Each type has a cache subfolder named after it; types without one are skipped.
               LTSFolder? subFolder = await localCache.TryGetFolderAsync(mangledType);
               if (subFolder == null)
                    continue;
               // Outside DemoPackages, .wtd files are reported as file packages, so folders
               // containing them are not reported as folder packages.
               bool processWTDs = !string.Equals(mutatedType, "Dental.Libraries.DemoPackages", StringComparison.OrdinalIgnoreCase);
               foreach (LTSFolder folder in await subFolder.GetFoldersAsync())
               {
                    // Empty folders are not packages.
                    List<LTSFile> innerFiles = await folder.GetRecursiveFilesAsync();
                    if (!innerFiles.Any())
                         continue;

                    // A folder holding any .wtd, .wtu or .wtu.version.json file is skipped here.
                    // Its .wtd files are still reported by the file scan below.
                    if (processWTDs && innerFiles.Any(f => string.Equals(f.Extension, ".wtd", StringComparison.OrdinalIgnoreCase)
                                                 || string.Equals(f.Extension, ".wtu", StringComparison.OrdinalIgnoreCase)
                                                 || string.Equals(f.Extension, ".wtu.version.json", StringComparison.OrdinalIgnoreCase)))
                         continue;

                    LocalCachePackage package = new(folder, null);
                    package.Type.Set(mangledType);
                    package.DisplayName.Set(folder.Name);
                    // Starts at 0.0 when there is no version.json or it cannot be read. The file
                    // may hold either a full header or a bare Version; the second form is tried
                    // only if the header read returns null.
                    Version version = new();
                    LTSFile? versionFile = await folder.TryGetFileAsync(VersionFile);
                    if (versionFile != null)
                    {
                         LPLHeader? header = await DataStorage.DeserializeJsonAsync<LPLHeader>(versionFile);
                         if (header != null)
                         {
                              version = header.Version;
                              package.DisplayName.Set(header.DisplayName ?? package.DisplayName.Value);
                              package.SupportedModes.Set(header.SupportedModes);
                              package.LicensedModuleName.Set(header.LicensedModuleName);
                         }
                         else if (await DataStorage.DeserializeJsonAsync<Version>(versionFile) is Version ver)
                              version = ver;
                    }
                    package.Version.Set(version);
                    result.Add(package);
               }

               if (processWTDs)
               {
                    // Every .wtd under the type folder, at any depth, becomes a file package.
                    // Unlike folder packages, there is no bare-Version fallback, so a missing or
                    // unreadable sidecar leaves 0.0.
                    foreach (LTSFile file in await subFolder.GetRecursiveFilesAsync("*.wtd"))
                    {
                         LocalCachePackage package = new(null, file);
                         package.Type.Set(mangledType);
                         package.DisplayName.Set(file.Name);
                         Version version = new();
                         LTSFile? versionFile = await LTSFile.TryGetFileFromPathAsync(file.Path + ".version.json");
                         if (versionFile != null)
                         {
                              LPLHeader? header = await DataStorage.DeserializeJsonAsync<LPLHeader>(versionFile);
                              if (header != null)
                              {
                                   version = header.Version;
                                   package.DisplayName.Set(header.DisplayName ?? package.DisplayName.Value);
                                   package.SupportedModes.Set(header.SupportedModes);
                                   package.LicensedModuleName.Set(header.LicensedModuleName);
                              }
                         }
                         package.Version.Set(version);
                         result.Add(package);
                    }
               }
          }
     }

     /// <summary>
     /// Returns true when archive content was moved into the cache. forceUpdate answers Yes to
     /// upgrade prompts. muteUnsignedWarning skips the signature prompt. muteInstalledWarning
     /// replaces any matching installed package regardless of version.
     /// </summary>
     public async Task<bool> InstallPackageAsync(LTSFile file, List<string>? log = null, bool forceUpdate = false,
          bool muteUnsignedWarning = false, bool muteInstalledWarning = false)
     {
          LTSFolder? tempCache = await DataStorage.TemporaryFolder.GetLTSAsync();
          if (tempCache == null)
               return false;

          // The currently listed packages, which the archive is compared against.
          List<LocalCachePackage> packages = await DataHook.FromUIAsync();

          LTSFolder? localCache = await DataStorage.GetInstalledPackagesFolderAsync();

          // A uniquely named working folder; the finally block always deletes it and refreshes
          // disk space, including on early false returns.
          LTSFolder? subTempCache = await tempCache.CreateFolderAsync("install-package", CreationCollisionOption.GenerateUniqueName);
          if (subTempCache == null)
               return false;

          try
          {
               if (!await file.UnzipAsync(subTempCache.Path))
                    return false;

               // CheckAsync deletes .signature from the working folder as a side effect, so it is
               // never moved into the cache. An unsigned or failing archive prompts with Secondary
               // as default, and No aborts.
               if (!await CheckAsync(subTempCache) && !muteUnsignedWarning)
                    if (await MessageBox.ShowYesNoWithTitleAsync(Resources.GetString("InstallPackage_Unsigned", file.DisplayName), ContentDialogButton.Secondary, new DialogID(1)) == EDialogResult.No)
                         return false;

               bool found = false;
               bool install = false;

               // An archive with a top-level DemoPackages folder disables all .wtd handling for
               // this install.
               LTSFolder? demoPackages = await subTempCache.TryGetFolderAsync("DemoPackages");
               bool processWTDs = demoPackages == null;

               foreach (LocalCachePackage package in packages)
               {
                    // A package without a version compares as 0.0.
                    Version? installedVersion = package.Version.Value ?? new Version();
                    // Archive folders are matched to a known package by the type folder and then
                    // by folder name, ignoring case; file packages have no Folder and never match
                    // here.
                    LTSFolder? subFolder = await subTempCache.TryGetFolderAsync(package.Type.Value!);
                    if (subFolder != null)
                    {
                         foreach (LTSFolder folder in await subFolder.GetFoldersAsync())
                         {
                              if (!string.Equals(folder.Name, package.Folder?.Name, StringComparison.OrdinalIgnoreCase))
                                   continue;

                              found = true;
                              Version version = new();
                              LTSFile? versionFile = await folder.TryGetFileAsync(VersionFile);
                              if (versionFile != null)
                              {
                                   LPLHeader? header = await DataStorage.DeserializeJsonAsync<LPLHeader>(versionFile);
                                   if (header != null)
                                        version = header.Version;
                                   else if (await DataStorage.DeserializeJsonAsync<Version>(versionFile) is Version ver)
                                        version = ver;
                              }

                              // Outcomes per match: muted replaces the installed copy. Equal or
                              // older versions are logged and deleted from the working folder, so
                              // the move skips them. A newer version asks, unless forced. For
                              // example, installed 1.2 and archive 1.3 with Yes uninstalls 1.2 and
                              // keeps 1.3 for the move.
                              if (muteInstalledWarning)
                              {
                                   install = true;
                                   await package.UninstallCoreAsync();
                              }
                              else if (version == installedVersion)
                              {
                                   log?.Add(Resources.GetString("InstallPackage_AlreadyInstalled_Equal",
                                        package.DisplayType.Value, package.MangledName.Value, package.SVersion.Value));
                                   // Removing the folder from the working copy is how a declined
                                   // or redundant package is kept out of the final move.
                                   await folder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                              }
                              else if (version > installedVersion)
                              {
                                   EDialogResult result;
                                   if (forceUpdate)
                                        result = EDialogResult.Yes;
                                   else
                                        result = await MessageBox.ShowYesNoWithTitleAsync(
                                             Resources.GetString("InstallPackage_AlreadyInstalled_Greater",
                                                  package.DisplayType.Value, package.MangledName.Value, package.SVersion.Value, version.ToString()!),
                                             ContentDialogButton.Primary, new DialogID(2));
                                   if (result == EDialogResult.Yes)
                                   {
                                        install = true;
                                        await package.UninstallCoreAsync();
                                   }
                                   else
                                        await folder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                              }
                              else
                              {
                                   log?.Add(Resources.GetString("InstallPackage_AlreadyInstalled_Smaller",
                                        package.DisplayType.Value, package.MangledName.Value, package.SVersion.Value, version.ToString()!));
                                   await folder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                              }
                         }
                         // If every match in this type folder was declined but other folders
                         // remain, found is reset so the !found branch below still installs the
                         // remaining new packages.
                         if (found && !install && (await subFolder.GetFoldersAsync()).Any())
                              found = false;

                         // WTD
                         if (processWTDs)
                         {
                              // Same version rules for .wtd files, matched by file name; the
                              // version comes only from a header in the sidecar, and deletions
                              // take the sidecar along.
                              foreach (LTSFile file2 in await subFolder.GetRecursiveFilesAsync("*.wtd"))
                              {
                                   LTSFile wtdFile = file2;
                                   if (!string.Equals(wtdFile.Name, package.File?.Name, StringComparison.OrdinalIgnoreCase))
                                        continue;

                                   found = true;
                                   Version version = new();
                                   LTSFile? versionFile = await LTSFile.TryGetFileFromPathAsync(wtdFile.Path + ".version.json");
                                   if (versionFile != null)
                                   {
                                        LPLHeader? header = await DataStorage.DeserializeJsonAsync<LPLHeader>(versionFile);
                                        if (header != null)
                                             version = header.Version;
                                   }

                                   if (muteInstalledWarning)
                                   {
                                        install = true;
                                        await package.UninstallCoreAsync();
                                   }
                                   else if (version == installedVersion)
                                   {
                                        log?.Add(Resources.GetString("InstallPackage_AlreadyInstalled_Equal",
                                             package.DisplayType.Value, package.MangledName.Value, package.SVersion.Value));
                                        await DeleteWithVersionAsync(wtdFile, versionFile);
                                   }
                                   else if (version > installedVersion)
                                   {
                                        EDialogResult result;
                                        if (forceUpdate)
                                             result = EDialogResult.Yes;
                                        else
                                             result = await MessageBox.ShowYesNoWithTitleAsync(Resources.GetString("InstallPackage_AlreadyInstalled_Greater",
                                                  package.DisplayType.Value, package.MangledName.Value, package.SVersion.Value, version.ToString()!),
                                                  ContentDialogButton.Primary, new DialogID(3));
                                        if (result == EDialogResult.Yes)
                                        {
                                             install = true;
                                             await package.UninstallCoreAsync();
                                        }
                                        else
                                             await DeleteWithVersionAsync(wtdFile, versionFile);
                                   }
                                   else
                                   {
                                        log?.Add(Resources.GetString("InstallPackage_AlreadyInstalled_Smaller",
                                             package.DisplayType.Value, package.MangledName.Value, package.SVersion.Value, version.ToString()!));
                                        await DeleteWithVersionAsync(wtdFile, versionFile);
                                   }
                              }
                         }
                    }
               }
               // No match, or only declined matches with leftovers: install everything that
               // remains. When .wtd handling is on, stale Merge.wtu files and their version files
               // are first removed beside each target location.
               if (!found)
               {
                    if (processWTDs)
                    {
                         foreach (LTSFile candidate in await subTempCache.GetRecursiveFilesAsync("*.wtd"))
                         {
                              LTSFile wtdFile = candidate;
                              string tempRoot = subTempCache.DirectoryPath;
                              // Maps a working-folder path to the cache. For example, if
                              // DirectoryPath is "X" and the file is "X\T\a\b.wtd", then partial
                              // becomes "\T\a\b.wtd", its directory "\T\a", and that is combined
                              // with the cache folder path.
                              string partial = wtdFile.Path[tempRoot.Length..];
                              partial = Legacy.GetDirectoryName(partial);
                              string wtdRoot = Legacy.CombinePaths(localCache, partial);
                              LTSFolder? folder = await LTSFolder.TryGetFolderFromPathAsync(wtdRoot);
                              if (folder != null)
                              {
                                   LTSFile? mergeFile = await folder.TryGetFileAsync("Merge.wtu");
                                   if (mergeFile != null)
                                        await mergeFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                                   LTSFile? mergeVersionFile = await folder.TryGetFileAsync("Merge.wtu.version.json");
                                   if (mergeVersionFile != null)
                                        await mergeVersionFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                              }
                         }
                    }
                    install = true;
               }

               // Moves whatever survived the deletions above into the cache, with no filters.
               if (install)
                    await subTempCache.FilteredMoveAsync(localCache, null, null);
               return install;
          }
          finally
          {
               await subTempCache.DeleteAsync(StorageDeleteOption.PermanentDelete);
               await DiskSpace.Instance.UpdateAsync();
          }
     }
     /// <summary>
     /// Deletes the item first, then its sidecar when one was found.
     /// </summary>
     internal static async Task DeleteWithVersionAsync(LTSFile item, LTSFile? versionFile)
     {
          await item.DeleteAsync(StorageDeleteOption.PermanentDelete);
          if (versionFile != null)
               await versionFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
     }

     /// <summary>
     /// Modifying stays true for the whole call, including while the dialog is open, and the
     /// finally block always clears it. The cache folder is deleted, the folder lookup is called
     /// again with its result unused, and then a full update runs.
     /// </summary>
     public async Task PurgeAsync()
     {
          try
          {
               Modifying.Set(true);
               if (await MessageBox.ShowYesNoWithTitleAsync(Resources.GetString("InstallPackage_Purge"), ContentDialogButton.Secondary) == EDialogResult.No)
                    return;
               LTSFolder? localCache = await DataStorage.GetInstalledPackagesFolderAsync();
               if (localCache is null)
                    return;
               await localCache.DeleteAsync(StorageDeleteOption.PermanentDelete);
               await DataStorage.GetInstalledPackagesFolderAsync();
               await TriggerUpdateAsync();
          }
          finally
          {
               Modifying.Set(false);
          }
     }

     /// <summary>
     /// Works on an unzipped copy, then writes the zip back over the original archive path; the
     /// working copy is always deleted.
     /// </summary>
     public async Task<bool> SignAsync(LTSFile? file)
     {
          if (file == null)
               return false;
          LTSFolder? tempCache = await DataStorage.TemporaryFolder.GetLTSAsync();
          if (tempCache is null)
               return false;
          LTSFolder? subTempCache = await tempCache.CreateFolderAsync("sign-package", CreationCollisionOption.GenerateUniqueName);
          if (subTempCache is null)
               return false;
          try
          {
               if (!await file.UnzipAsync(subTempCache.Path))
                    return false;
               if (!await SignAsync(subTempCache))
                    return false;
               return await subTempCache.ZipAsync(file.Path);
          }
          finally
          {
               await subTempCache.DeleteAsync(StorageDeleteOption.PermanentDelete);
          }
     }

     /// <summary>
     /// Any old signature is deleted first. If a file is empty or unreadable, the call returns
     /// false and leaves the folder unsigned.
     /// </summary>
     public async Task<bool> SignAsync(LTSFolder folder)
     {
          LTSFile? preexistingSignature = await folder.TryGetFileAsync(PackageSignatureFile);
          if (preexistingSignature != null)
               await preexistingSignature.DeleteAsync(StorageDeleteOption.PermanentDelete);

          List<Tuple<string, byte[]>> entries = [];

          // Keys are paths relative to the folder and lower-cased; for example "X\Pkg\A.json" with
          // DirectoryPath "X" gives "\pkg\a.json". CheckAsync builds keys the same way.
          int truncate = folder.DirectoryPath.Length;
          List<LTSFile> files = await folder.GetRecursiveFilesAsync();
          foreach (LTSFile file in files)
          {
               byte[]? content = await DataStorage.ReadBinaryFileAsync(file, false, true);
               if (content is null || content.Length is 0)
               {
                    return false;
               }
               entries.Add(new(file.Path[truncate..].ToLower(), content));
          }

          string result = Sign(entries);
          LTSFile? signatureFile = await folder.CreateFileAsync(PackageSignatureFile);
          if (signatureFile == null)
               return false;
          await DataStorage.WriteFileAsync(signatureFile!, result, UnicodeEncoding.Utf8);
          return true;
     }

     /// <summary>
     /// Builds the manifest text: one "key:base64" line per file, each value an RSA signature of
     /// that file's SHA1, then a last unterminated line signing the ASCII bytes of all preceding
     /// lines. Dictionary.Add throws if two paths differ only in letter case.
     /// </summary>
     private string Sign(List<Tuple<string, byte[]>> entries)
     {
          Dictionary<string, string> hashes = [];
          using RSA rsa = _certificate.GetRSAPrivateKey()!;
          foreach (Tuple<string, byte[]> entry in entries)
          {
               string s = Sign(entry.Item2, rsa);
               hashes.Add(entry.Item1, s);
          }

          StringBuilder sb = new();
          foreach (KeyValuePair<string, string> entry in hashes)
          {
               sb.Append(entry.Key);
               sb.Append(':');
               sb.AppendLine(entry.Value);
          }
          string unsigned = sb.ToString();
          byte[] bytes = _encoding.GetBytes(unsigned);
          string signature = Sign(bytes, rsa);
          sb.Append(signature);
          return sb.ToString();
     }

     /// <summary>
     /// Hashes with the shared SHA1 instance, then signs that hash with the given key, using
     /// HashAlgo and Padding.
     /// </summary>
     private string Sign(byte[] content, RSA rsa)
     {
          byte[] hash = _hasher.ComputeHash(content);
          byte[] signedHashValue = rsa.SignHash(hash, HashAlgo, Padding);
          return Convert.ToBase64String(signedHashValue);
     }

     /// <summary>
     /// Verifies a copy unzipped into a working folder; the archive itself is not changed, and the
     /// copy is always deleted.
     /// </summary>
     public async Task<bool> CheckAsync(LTSFile? file)
     {
          if (file == null)
               return false;
          LTSFolder? tempCache = await DataStorage.TemporaryFolder.GetLTSAsync();
          if (tempCache is null)
               return false;
          LTSFolder? subTempCache = await tempCache.CreateFolderAsync("check-package", CreationCollisionOption.GenerateUniqueName);
          if (subTempCache is null)
               return false;
          try
          {
               if (!await file.UnzipAsync(subTempCache.Path))
                    return false;
               return await CheckAsync(subTempCache);
          }
          finally
          {
               await subTempCache.DeleteAsync(StorageDeleteOption.PermanentDelete);
          }
     }

     /// <summary>
     /// Deletes .signature from the folder before hashing, so the manifest is not hashed as a
     /// package file. A missing or empty signature, or an unreadable file, gives false; empty files
     /// are accepted here, unlike in SignAsync.
     /// </summary>
     public async Task<bool> CheckAsync(LTSFolder folder)
     {
          Dictionary<string, byte[]> crypts = [];

          LTSFile? file = await folder.TryGetFileAsync(PackageSignatureFile);
          if (file is null)
               return false;
          string? signature = await DataStorage.ReadTextFileAsync(file, false, true, UnicodeEncoding.Utf8);
          if (string.IsNullOrEmpty(signature))
               return false;

          await file.DeleteAsync(StorageDeleteOption.PermanentDelete);

          int truncate = folder.DirectoryPath.Length;
          List<LTSFile> files = await folder.GetRecursiveFilesAsync();
          foreach (LTSFile file2 in files)
          {
               byte[]? content = await DataStorage.ReadBinaryFileAsync(file2, false, true);
               if (content is null)
               {
                    return false;
               }
               byte[] hash = _hasher.ComputeHash(content);
               string key = file2.Path[truncate..].ToLower();
               crypts.Add(key, hash);
          }

          return Verify(signature, crypts);
     }

     /// <summary>
     /// Splits on CR, LF and ':'; Base64 contains none of these. N files must give 2N+1 tokens,
     /// e.g. 2 files give 5, with the manifest signature last. The count check plus each key lookup
     /// means the entry count equals the file count and each entry names an existing file.
     /// </summary>
     private bool Verify(string signature, Dictionary<string, byte[]> crypts)
     {
          string[] split = signature.Split(['\r', '\n', ':'], StringSplitOptions.RemoveEmptyEntries);
          if ((crypts.Count * 2) + 1 != split.Length)
               return false;

          using RSA rsa = _certificate.GetRSAPublicKey()!;
          StringBuilder sb = new();
          // The text is rebuilt in the order of the signature file using AppendLine, as Sign wrote
          // it. So the result does not depend on dictionary order, but both sides need the same
          // newline.
          for (int i = 0; i < split.Length - 1; i += 2)
          {
               string key = split[i];
               string s = split[i + 1];
               if (crypts.TryGetValue(key, out byte[]? content)
                    is false)
                    return false;
               if (!Verify(s, rsa, content))
                    return false;
               sb.Append(key);
               sb.Append(':');
               sb.AppendLine(s);
          }
          string unsigned = sb.ToString();
          byte[] bytes = _encoding.GetBytes(unsigned);
          byte[] hash = _hasher.ComputeHash(bytes);
          // Verifies the final token against the rebuilt manifest's hash; per-file entries are
          // checked inside the loop above.
          return Verify(split[^1], rsa, hash);
     }

     /// <summary>
     /// Convert.FromBase64String throws FormatException on malformed text instead of returning
     /// false.
     /// </summary>
     private static bool Verify(string signature, RSA rsa, byte[] hash)
          => rsa.VerifyHash(hash, Convert.FromBase64String(signature),
                            HashAlgo, Padding);

     /// <summary>
     /// Strips the signature from an unzipped copy and writes the zip back over the original path;
     /// the working copy is always deleted.
     /// </summary>
     public async Task<bool> UnlistAsync(LTSFile? file)
     {
          if (file == null)
               return false;
          LTSFolder? tempCache = await DataStorage.TemporaryFolder.GetLTSAsync();
          if (tempCache is null)
               return false;
          LTSFolder? subTempCache = await tempCache.CreateFolderAsync("unlist-package", CreationCollisionOption.GenerateUniqueName);
          if (subTempCache is null)
               return false;
          try
          {
               if (!await file.UnzipAsync(subTempCache.Path))
                    return false;
               if (!await UnlistAsync(subTempCache))
                    return false;
               return await subTempCache.ZipAsync(file.Path);
          }
          finally
          {
               await subTempCache.DeleteAsync(StorageDeleteOption.PermanentDelete);
          }
     }

     /// <summary>
     /// Only removes .signature when present, and it always returns true.
     /// </summary>
     public async Task<bool> UnlistAsync(LTSFolder folder)
     {
          LTSFile? preexistingSignature = await folder.TryGetFileAsync(PackageSignatureFile);
          if (preexistingSignature != null)
               await preexistingSignature.DeleteAsync(StorageDeleteOption.PermanentDelete);
          return true;
     }

     /// <summary>
     /// Builds a fresh list on every refresh and stamps it with the current UTC time.
     /// </summary>
     protected override async Task<(IReadOnlyCollection<LocalCachePackage>, DateTime)> RefreshImplAsync()
     {
          List<LocalCachePackage> result = [];
          await GetPackagesAsync(result);
          return (result, DateTime.UtcNow);
     }

     /// <summary>
     /// After the base close, passes the snapshot's packages and a copy of the current licenses to
     /// CryptoEngine.
     /// </summary>
     protected override void Close(DataSnapshot<LocalCachePackage> original)
     {
          base.Close(original);
          IReadOnlyList<LocalCachePackage> packages = original.Data;
          List<License> licenses = [.. LicenseDataService.Instance.DataHook];
          CryptoEngine.Instance.AddLicensedPackagesOverrides(packages, licenses);
     }
}
