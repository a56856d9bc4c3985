/*
 * Keeps the signed license list from the suite API in an encrypted offline cache as a singleton,
 * and turns each module's record into an effective license. A refresh runs when internet
 * availability changes and on every CheckLicenseAsync. Activation and deactivation call the API
 * and verify the reply's signature. They store it only on success, then evaluate the module
 * against the cache. InternalCheck is the one place that maps license type and server reachability
 * to ActualLicense, UntilUTC and RemainingDays. Close re-evaluates every module in a finished
 * snapshot and publishes the results into per-module properties and the app-wide license.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.License;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Portal;
using Dental.Utils.SuiteAPI;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.ViewModels;

using EResult = Dental.Utils.Portal.EResult;

namespace Dental.Utils.DataServices;

[Core.Singleton]
[Core.PrivateData]
public class LicenseDataService : SignedOfflineDataService<LicenseV2, License, string>
{
    public static LicenseDataService Instance => Nested.SingletonInstance;
    /// <summary>
    /// Used by InternalCheck so module lookups ignore case.
    /// </summary>
    private readonly StringComparison _moduleComparer = StringComparison.OrdinalIgnoreCase;
    // ReSharper disable once InconsistentNaming
    private readonly Dictionary<string, Property<License>> _licenses = [];
    public LicenseDataService()
        : base(l => l.ModuleKey.Value.ToLowerInvariant(), null, "License")
    {
        Encrypt = true;
        // The property is discarded; only its auto-compute matters, which runs RefreshImplAsync
        // when internet availability changes.
        _ = new Property<bool>(AutoCompute.Get<bool>(InternetAvailability.Instance.IsAvailable, async () => await RefreshImplAsync()));
    }

    protected override async Task<APISignedResults<LicenseV2>?> OnlineRefreshImplAsync()
        => await SuiteAPI.License.CheckV3(null);
    /// <summary>
    /// Only a successful reply with data becomes a list; anything else gives null.
    /// </summary>
    protected override IReadOnlyCollection<License>? Convert(APISignedResults<LicenseV2>? data)
        => data is { IsSuccess: true, Data: { } d } ? d.Select(v1 => new License(v1)).ToList() : null;

    public async Task<License> CheckLicenseAsync(string module)
    {
        // Invalidation runs before the forced refresh, and the result is evaluated only after that
        // refresh completes.
        InvalidateMultiplier();
        await ProtectedRefreshAsync(true);
        return await InternalCheckAsync(module, EResult.Success);
    }
    private async Task<License> InternalCheckAsync(string module, EResult result)
    {
        var snapshot = await PerformReadOperationAsync();
        return InternalCheck(module, result, snapshot);
    }
    /// <summary>
    /// Evaluated fields are set on the License object taken from the snapshot itself, so each check
    /// overwrites that cached instance's values.
    /// </summary>
    private License InternalCheck(string module, EResult result, DataSnapshot<License> ds)
    {
        License? matching = null;
        // Editor and tool modes get a fake full license marked NoLicensing, whatever the cache
        // holds.
        if (IsNoLicenseNeeded(module))
        {
            matching = License.FakeLicense(module);
            matching.ActualLicense.Set(ELicense.NoLicensing);
        }
        else
        {
            // Takes the first record whose module key matches, ignoring case.
            matching = ds.Data.FirstOrDefault(w => string.Equals(w.ModuleKey.Value, module, _moduleComparer));
            if (matching != null)
            {
                var untilUTC = matching.LicensedUntilUTC.Value;
                var graceUTC = matching.GracePeriodEndUTC.Value;
                var isOnline = Resources.IsLicenseServerOnline;
                // Full and Trial depend on the server being reachable. With until at day 10 and
                // grace at day 40, an online Full license is Valid until day 10, and offline it
                // becomes GracePeriod until day 40. Demo and PayPerUse always use the
                // licensed-until date.
                switch (matching.LicenseType.Value)
                {
                    case ELicenseType.Full:
                        matching.ActualLicense.Set(isOnline ? ELicense.Valid : ELicense.GracePeriod);
                        matching.UntilUTC.Set(isOnline ? untilUTC : graceUTC);
                        break;
                    case ELicenseType.Trial:
                        matching.ActualLicense.Set(isOnline ? ELicense.Trial : ELicense.GracePeriod);
                        matching.UntilUTC.Set(isOnline ? untilUTC : graceUTC);
                        break;
                    case ELicenseType.Demo:
                        matching.ActualLicense.Set(ELicense.Demo);
                        matching.UntilUTC.Set(untilUTC);
                        break;
                    case ELicenseType.PayPerUse:
                        matching.ActualLicense.Set(ELicense.PayPerUse);
                        matching.UntilUTC.Set(untilUTC);
                        break;
                    case ELicenseType.None:
                        // A None license counts as Demo only when demo is allowed.
                        matching.ActualLicense.Set(matching.AllowDemo.Value ? ELicense.Demo : ELicense.Undefined);
                        matching.UntilUTC.Set(untilUTC);
                        break;
                }
                // Whole days from today's UTC midnight to UntilUTC, truncated and floored at 0. An
                // until of today plus 3 days at 18:00 gives 3.75 and so 3, a past date gives 0,
                // and no date gives 0.
                matching.RemainingDays.Set(matching.UntilUTC.HasValue ? Math.Max(0, (int)(matching.UntilUTC.Value.Value - DateTime.UtcNow.Date).TotalDays) : default);
            }
        }

        // Modules with no record get an empty license marked Undefined.
        if (matching == null)
        {
            matching = License.EmptyLicense(module);
            matching.ActualLicense.Set(ELicense.Undefined);
        }

        // Set on every path, so callers can always read how the server answered.
        matching.ServerResult.Set(result);
        return matching;
    }

    /// <summary>
    /// Activate license with session key. If license was activated already, this response can include expiration date (LicensedUntilUTC) and encryption private key (PrivateEncryptionKey).
    /// </summary>
    public async Task<License> ActivateLicenseAsync(string key, string module, Guid? orgID = null, string dongle = null)
    {
        // The signature is verified only when a reply exists; a null reply passes through and is
        // reported as NoServer.
        var apiResult = await SuiteAPI.License.ActivateV3(key, module, null, dongle, orgID);
        if (apiResult != null)
            apiResult = VerifySignature(apiResult);
        return await UpdateLicenseInfoAsync(module, apiResult);
    }
    public async Task<License> DeactivateLicenseAsync(string key, string module)
    {
        var apiResult = await SuiteAPI.License.DeactivateV3(key, module);
        if (apiResult != null)
            apiResult = VerifySignature(apiResult);
        return await UpdateLicenseInfoAsync(module, apiResult);
    }
    private async Task<License> UpdateLicenseInfoAsync(string module, APISignedResults<LicenseV2> apiResult)
    {
        // The cache is updated only on success, but a failed or missing reply still returns the
        // current cached state with the mapped server result, or NoServer when there was no reply.
        if (apiResult?.IsSuccess ?? false)
        {
            // The reply is applied and then synced as License objects, both before the evaluation
            // below reads the cache.
            await UpdateFromCallsAsync(apiResult);
            await PerformSyncOperationAsync(apiResult.Data?.Select(v1 => new License(v1))?.ToList());
        }
        // A missing reply maps to NoServer, and otherwise the server's own result code is
        // converted.
        var license = await InternalCheckAsync(module, apiResult == null ? EResult.NoServer : PortalExtensions.Convert(apiResult.ServerResult));
        return license;
    }

    /// <summary>
    /// Check license key compatibility (active, not expired, activated, not activated...)
    /// </summary>
    public async Task<bool> CheckLicenseKeyAsync(string key, string module = null, string dongleID = null)
        => (await SuiteAPI.License.CheckLicenseKeyV1(key, module, dongleID)).IsSuccess;

    #region CONSTRAINTS
    /// <summary>
    /// These four modes need no license; the names compare without regard to case.
    /// </summary>
    public static bool IsNoLicenseNeeded(string module)
        => string.Equals(module, EAppMode.ToothEditor.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
        string.Equals(module, EAppMode.SetupEditor.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
        string.Equals(module, EAppMode.LibraryEditor.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
        string.Equals(module, EAppMode.SMA.ToString(), StringComparison.InvariantCultureIgnoreCase);
    #endregion
    protected override int Multiplier => 240;
    /// <summary>
    /// Publishes fresh evaluations for each distinct module key in the finished snapshot.
    /// </summary>
    protected override void Close(DataSnapshot<License> original)
    {
        base.Close(original);
        foreach (var modK in original.Data.Select(m => m.ModuleKey.Value).Distinct())
        {
            Property<License> property;
            lock (_licenses)
            {
                if (_licenses.ContainsKey(modK))
                    property = _licenses[modK];
                else
                {
                    // A new entry starts out holding an empty license for the module.
                    property = new Property<License>(new PropertyCA<License>(null, License.EmptyLicense(modK)));
                    _licenses.Add(modK, property);
                }
            }

            // Evaluates against the snapshot being closed, not the current cache.
            var license = InternalCheck(modK, EResult.Success, original);
            property.Set(license);

            var mode = Resources.AppModeProperty.Value;
            // The app-wide license follows only the module whose key matches the current app mode.
            if (modK.Equals($"{mode}", StringComparison.OrdinalIgnoreCase))
                Resources.AppLicenseProperty.Set(license);
        }

        // Once all modules are published, package overrides are recomputed from the local cache
        // list and the snapshot's licenses.
        var licPackList = LocalCacheDataService.Instance.DataHook.ToList();
        var licenses = original.Data;
        CryptoEngine.Instance.AddLicensedPackagesOverrides(licPackList, licenses);
    }
    /// <summary>
    /// Returns the module's property at once, evaluated against the cached data without waiting for
    /// a refresh. Later Close calls update this same property object, so holders see changes.
    /// </summary>
    public Property<License> GetModuleLicenseMapNoWait(string module)
    {
        Property<License> property;
        lock (_licenses)
        {
            if (_licenses.ContainsKey(module))
                property = _licenses[module];
            else
            {
                property = new Property<License>(new PropertyCA<License>(null, License.EmptyLicense(module)));
                _licenses.Add(module, property);
            }
        }

        var license = InternalCheck(module, EResult.Success, new DataSnapshot<License>(this, DataHook));
        property.Set(license);

        return property;
    }

    private class Nested
    {
        /// <summary>
        /// The one shared instance that Instance returns.
        /// </summary>
        internal static readonly LicenseDataService SingletonInstance = new();
    }
}
