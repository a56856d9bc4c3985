/*
 * Tracks package libraries on the portal against the packages installed in LocalCacheDataService,
 * keyed by lower-cased display name plus version. A refresh turns local and pre-installed packages
 * into headers and asks the portal for the library list of the current app mode. It also records
 * which installed packages have a newer remote version. Installs check the license and free disk
 * space, download to a fixed file name and hand the file to LocalCacheDataService. Batch installs
 * defer the data service refresh until every package has been tried.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Portal;
using Dental.Utils.ViewModels;
using System.Linq;

using Nito.AsyncEx;


namespace Dental.Utils.DataServices;

[Singleton, PrivateData]
public class RemoteCacheDataService : ManagedDataService<LPLHeader, string>
{
    /// <summary>
    /// The download writes this name into the target folder and the install step reads it back from
    /// there, so both sides rely on it.
    /// </summary>
    const string FileName = "package.ziplib";

    /// <summary>
    /// Cleared at the start of every refresh, then set to a comma-separated list of display names
    /// that have a newer remote version.
    /// </summary>
    public readonly Property<string> AvailableUpdates = new();

    /// <summary>
    /// Whole words that Mangle keeps, compared case-insensitively after splitting on whitespace.
    /// </summary>
    private string[] KeepWords = [ "blue", "purple", "pink", "ash", "gray", "grey", "sand", "ivory", "clear", "green", "ice",
                                   "beige", "light", "soft", "hard", "cast", "mask", "model", "prosthetic", "base", "splint", "tray", "tryin" ];

    /// <summary>
    /// Pairs of search text and replacement, applied in order by Mangle. The trimmed replacement
    /// also counts as a keep word, so "ortho" survives as "orthodontic".
    /// </summary>
    private string[][] ReplaceWords = [ [ "acqua", "aqua" ], [ "temp", "default" ], [ "(k)", " special" ], [ "(m)", " special" ],  [ "(m)", " different" ],
                                        [ "ortho", "orthodontic" ], [ "proto", "prototype" ], [ "s-guide", "guide" ] ];

    public RemoteCacheDataService()
            : base(p => p.DisplayName.Value.ToLowerInvariant() + ":" + p.Version.Value?.ToString(), null)
    {
        // The refresh reads LocalCacheDataService's package list, so that service is registered as
        // a dependency of this one.
        AllDataServices.Instance.AddDependency(this, LocalCacheDataService.Instance);
        // The portal list is requested per app mode, so cached data is cleaned whenever the mode
        // changes.
        Resources.ChangeAppModePropertyEvent.Add(CleanAsync);
    }

    protected override bool CheckConditions()
        => base.CheckConditions() && Resources.AppModeProperty.Value != EAppMode.CAD;

    protected override async Task<(IReadOnlyCollection<LPLHeader>, DateTime)> RefreshImplAsync()
    {
        // Cleared first, so a failed portal call or finding no updates leaves no stale text.
        AvailableUpdates.Set(string.Empty);

        LocalCacheDataService local = LocalCacheDataService.Instance;

        List<LocalCachePackage> l = await local.DataHook.FromUIAsync();
        // Pre-installed packages are included so they are also checked for updates.
        l.AddRange(local.GetPreInstalled());

        List<LPLHeader> casted = [];
        foreach (LocalCachePackage p in l)
        {
            var header = new LPLHeader();
            header.Version.Set(p.Version.Value);
            header.Type.Set(p.Type.Value);
            header.DisplayName.Set(p.DisplayName.Value);
            // Supported modes are joined with ';'. A null set becomes an empty string.
            header.Modes.Set(p.SupportedModes.Value == null ? string.Empty : string.Join(';', p.SupportedModes.Value.Select(m => m.ToString())));
            header.LicensedModuleName.Set(p.LicensedModuleName.Value);

            casted.Add(header);
        }

        //check for updates
        var upd = await PortalServices.Instance.LibraryList(Resources.AppModeProperty.Value.ToString(), casted);
        if (upd.Success)
        {
            List<LPLHeader> newPkg = [];
            foreach (LPLHeader newP in upd.Data)
            {
                //check whether package is installed and is up to date
                var locP = casted.FirstOrDefault(o => (o.DisplayName.Value ?? string.Empty).StartsWith(newP.DisplayName.Value, StringComparison.InvariantCultureIgnoreCase));
                // A local package matches when its name starts with the remote name, ignoring
                // case, and only the first match counts. Example: local "Model Resin X" at version
                // 3 and remote "Model Resin" at version 4 is listed. Remote packages with no local
                // match are never listed.
                if (locP != null && locP.Version.Value < newP.Version.Value)
                {
                    newPkg.Add(newP);
                }
            }

            if (newPkg.Any())
            {
                AvailableUpdates.Set(string.Join(", ", newPkg.Select(p => p.GetDisplayName())));
            }
        }

        // The remote list and timestamp are returned even when the portal call did not succeed.
        return (upd.Data, upd.TimeStampUTC);
    }

    public async Task<bool> UploadAsync(LTSFile f, List<string>? log = null)
    {
        PortalResult res = await PortalServices.Instance.LibraryUpload(f, true);

        if (res.Success)
        {
            // After a successful upload, this service is refreshed so the new library shows up.
            await AllDataServices.Instance.RefreshDSsAsync(true, this);
        }
        else
        {
            // Failure details go to the log only when the caller supplies one.
            log?.Add(Resources.GetString("UploadingFailed", f.DisplayName, res.ServerResult));
            if (!string.IsNullOrEmpty(res.Message))
            {
                log?.Add(res.Message);
            }
        }

        return res.Success;
    }

    public async Task<bool> InstallPackageAsync(LPLHeader h, LTSFolder folder, List<string>? log = null, bool updateDSs = true, bool forceUpdate = false, ISyncPropertyByType<float?>? progress = null)
    {
        string? licensedModule = h.LicensedModuleName.Value;
        if (!string.IsNullOrEmpty(licensedModule))
        {
            License lic = await LicenseDataService.Instance.CheckLicenseAsync(licensedModule);
                
            // Demo and undefined licenses block the install. Nothing is downloaded in that case.
            if (lic.ActualLicense.Value is Dental.Utils.License.ELicense.Demo or Dental.Utils.License.ELicense.Undefined)
            {
                string type = h.Type.Value;

                string modes = h.Modes.Value;

                // Picks the resource key for the module name. Example: type "Material" with a
                // one-character modes string "X" gives "DisplayType_Material_X". Modes containing
                // "PRS" give "DisplayType_MaterialPRS".
                string moduleName = modes switch
                {
                    { Length: 1 } => Resources.GetString($"DisplayType_{type}_{modes[0]}"),

                    { } when modes.Contains("PRS") => Resources.GetString($"DisplayType_{type}PRS"),

                    _ => Resources.GetString($"DisplayType_{type}"),
                };

                log?.Add(Resources.GetString("InstallPackage_NoLicense", moduleName, h.MangledName, h.Version.Value, 
                         licensedModule.AsEnum<EAppMode>()?.GetDisplayName() ?? Resources.AppModeProperty.Value.GetDisplayName()));
                return false;
            }
        }

        long? freeSpace = await DiskSpace.Instance.GetFreeDiskSpaceLCAsync();
        // Needs three times the content size free. Example: 200 MB of content needs 600 MB, and
        // the message reports that figure in MB. An unknown free space does not block the install.
        if (freeSpace is not null && freeSpace < (h.ContentSize.Value * 3))
        {
            string type = h.Type.Value;
            string modes = h.Modes.Value;

            string moduleName = modes switch
            {
                { Length: 1 } => Resources.GetString($"DisplayType_{type}_{modes[0]}"),

                { } when modes.Contains("PRS") => Resources.GetString($"DisplayType_{type}PRS"),

                _ => Resources.GetString($"DisplayType_{type}"),
            };

            log?.Add(Resources.GetString("InstallPackage_NoSpace", moduleName, h.MangledName, h.Version.Value, h.ContentSize.Value * 3L / (1024L * 1024L)));
            return false;
        }

        PortalResult res;
        // Download progress fills only the first half of the caller's progress, so a download at
        // 100 reports 50.
        using (var prop = new Property<float?>(new PropertyCA<float?>((_, _, self) => progress?.Set(self.Value * 0.5f))))
        {
            res = await PortalServices.Instance.LibraryDownload(h,  folder, FileName, prop);
        }

        // The finally block sets progress to 100 on every path once the download was attempted.
        // The early license and disk-space returns never set it.
        try
        {
            if (res.Success)
            {
                LTSFile? file = await folder.TryGetFileAsync(FileName);
                if (file == null)
                {
                    return false;
                }

                LocalCacheDataService install = LocalCacheDataService.Instance;
                bool ret = await install.InstallPackageAsync(file, log, forceUpdate);
                // Callers passing updateDSs false, such as batch installs, refresh the services
                // themselves afterwards.
                if (ret && updateDSs)
                {
                    await install.TriggerUpdateAsync();
                }
                return ret;
            }
            else
            {
                log?.Add(Resources.GetString("DownloadingFailed", h.MangledName, res.ServerResult));
                return false;
            }
        }
        finally
        {
            progress?.Set(100);
        }
    }

    public async Task<bool> AutoInstallPackagesAsync(List<string> packages, string library)
    {
        List<LPLHeader> available = await DataHook.FromUIAsync();

        if (!available.Any()) 
        { 
            return false; 
        }

        LTSFolder? folder = await DataStorage.TemporaryFolder.GetLTSAsync();

        if (folder == null)
        {
            return false;
        }

        StringComparison cmp = StringComparison.OrdinalIgnoreCase;

        bool ret = false;
        int index = 0;
        try
        {
            foreach (string package in packages)
            {
                // Type and display name must both match exactly, ignoring case.
                LPLHeader? toInstall = available.FirstOrDefault(p => string.Equals(library, p.Type.Value, cmp) && string.Equals(package, p.DisplayName.Value, cmp));

                if (toInstall is not null)
                {
                    using var busy = new BusyMessage.Region(Resources.GetString("InstallPackage_AutoInstall", library, package, index, packages.Count));

                    // The 300 progress units are shared by all requested packages.
                    using var globalProgress = new ProgressRegion(300);

                    // Each package gets its own uniquely named subfolder, which is deleted
                    // afterwards even when the install throws.
                    LTSFolder? subFolder = await folder.CreateFolderAsync("download-package", CreationCollisionOption.GenerateUniqueName);

                    if (subFolder is null)
                    {
                        // Returning here still runs the outer finally, so earlier successes
                        // trigger the refresh.
                        return ret;
                    }

                    try
                    {
                        // Example: 4 packages, index 1 and sub-progress 50 give (int)(300 * 1.5 /
                        // 4) = 112.
                        using var prop = new Property<float?>(new PropertyCA<float?>((_, _, self) => globalProgress.Set((int)((300 * (index + self.Value / 100)) / packages.Count))));
                        // ret becomes true once any package installs. Per-package refresh is
                        // suppressed.
                        ret |= await InstallPackageAsync(toInstall, subFolder, null, false, false, prop);
                    }
                    finally
                    {
                        await subFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }

                    index++;
                }
            }

            return ret;
        }
        finally
        {
            if (ret)
            {
                // A single refresh of both services covers the whole batch.
                await AllDataServices.Instance.RefreshDSsAsync(true, this, LocalCacheDataService.Instance);
            }
        }
    }

    /// <summary>
    /// Example: "Ortho Model (M)" becomes "orthodontic Model  special", then keeps "orthodontic",
    /// "Model" and "special", giving "Orthodontic Model Special".
    /// </summary>
    public string Mangle(string original)
    {
        // The unmodified name is returned when no word survives the filter.
        string cpy = original;

        foreach (string[] toReplace in ReplaceWords)
        {
            original = original.Replace(toReplace.ElementAt(0), toReplace.ElementAt(1), StringComparison.OrdinalIgnoreCase);
        }

        IEnumerable<string> keep = original.Split([' ', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
                                            .Where(w => KeepWords.Any(k => string.Equals(w, k, StringComparison.OrdinalIgnoreCase)) ||
                                                        ReplaceWords.Any(k => string.Equals(w, k.ElementAt(1).Trim(' '), StringComparison.OrdinalIgnoreCase)));

        string ret = string.Join(' ', keep.Select(UpCase));

        return string.IsNullOrEmpty(ret) ? cpy : ret;
    }

    private string UpCase(string s)
        => string.IsNullOrEmpty(s) ? s : (s.ToUpperInvariant()[0] + s.ToLowerInvariant()[1..]);

    /// <summary>
    /// The constructor, and with it the dependency and event registration, runs when this static
    /// instance is initialized.
    /// </summary>
    public static RemoteCacheDataService Instance { get; } = new();
}
