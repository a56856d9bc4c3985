/*
 * Wraps the license routes of the suite API. Each method fills a request model, sends it to a
 * fixed route with APIService.Instance.PutAction, and logs any exception to RunningLog. A null
 * module key defaults to the name of the current app mode. CheckV3 returns null unless the server
 * reports success, and it also maintains Resources.IsLicenseServerOnline. The other methods never
 * return null: when the call throws or yields nothing they return a result whose ServerResult is
 * NoServer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.SuiteAPI.RequestModels.License;
using Newtonsoft.Json;

namespace Dental.Utils.SuiteAPI;

public static class License
{
    /// <summary>Fetches the licensed modules.</summary>
    /// <param name="moduleKey">Module key or all module keys to fetch license information for.</param>
    /// <returns>List of licensed modules.</returns>
    public static async Task<APISignedResults<LicenseV2>?> CheckV3(string? moduleKey)
    {
        // Cleared first so that every failure path, an exception included, leaves the flag false;
        // only a successful reply sets it again.
        Resources.IsLicenseServerOnline = false;
        var requestedModuleKey   = moduleKey ?? Resources.AppModeProperty.Value.ToString();
        // Stays null except in MGR mode, where it becomes the JSON array ["MGR","GRP","SHR"], sent
        // as a single string.
        string? modulesToCheck = null;
        // we look for non-free (L) licenses in child brands, etc.
        if (Resources.AppModeProperty.Value == Core.EAppMode.MGR)
            modulesToCheck = JsonConvert.SerializeObject(new List<string>{"MGR", "GRP", "SHR"});
        APISignedResults<LicenseV2>? result = null;
        var call = "SuiteAPI/License/CheckV3";
        try
        {
            // ConfigureAwait(false) lets the rest of the method run on any thread, so setting the
            // online flag afterwards does not depend on a UI context.
            result = await APIService.Instance.PutAction<APISignedResults<LicenseV2>>(call, new CheckV1()
            {
                ModuleKey     = requestedModuleKey ,
                ModulesToCheck= modulesToCheck,
                ModuleVersion = Resources.AppVersion
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine($"{call} - Error: {ex}");
        }
        // A null result, whether from an exception or from an empty reply, fails this pattern just
        // as a reply with any ServerResult other than Success does.
        if (result is { IsSuccess: true })
        {
            Resources.IsLicenseServerOnline = true;
            return result;
        }
        return null;
    }

    /// <summary>
    /// Activates a license for a module.
    /// </summary>
    /// <param name="licenseKey">License key to activate.</param>
    /// <param name="moduleKey">Module key to activate license for.</param>
    public static async Task<APISignedResults<LicenseV2>> ActivateV3(string licenseKey, string? moduleKey = null, Version? moduleVersion = null, string? dongleID = null, Guid? orgID = null)
    {
        APISignedResults<LicenseV2> result = null;
        var call = "SuiteAPI/License/ActivateV3";
        try
        {
            result = await APIService.Instance.PutAction<APISignedResults<LicenseV2>>(call, new ActivateV1()
            {
                ModuleKey     = moduleKey ?? Resources.AppModeProperty.Value.ToString(),
                ModuleVersion = moduleVersion ?? Resources.AppVersion,
                LicenseKey    = licenseKey,
                DongleID      = dongleID,
                OrgID         = orgID 
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine($"{call} - Error: {ex}");
        }
        // A reply that is not a success is passed back unchanged, so callers must check IsSuccess
        // or ServerResult themselves.
        return result ?? new() { ServerResult = EResult.NoServer };
    }

    /// <summary>Deactivate a license for a module and remove it.</summary>
    /// <param name="licenseKey">License key to deactivate.</param>
    /// <param name="moduleKey">Module key to deactivate license for.</param>
    public static async Task<APISignedResults<LicenseV2>> DeactivateV3(string licenseKey, string? moduleKey = null)
    {
        APISignedResults<LicenseV2> result = null;
        var call = "SuiteAPI/License/DeactivateV3";
        try
        {
            result = await APIService.Instance.PutAction<APISignedResults<LicenseV2>>(call, new DeactivateV1()
            {
                ModuleKey = moduleKey ?? Resources.AppModeProperty.Value.ToString(),
                LicenseKey = licenseKey
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine($"{call} - Error: {ex}");
        }
        // Unlike CheckV3, this method leaves the online flag untouched.
        return result ?? new() { ServerResult = EResult.NoServer };
    }

    /// <param name="moduleKey">Module key to check license for.</param>
    public static async Task<APIResult<bool>> CheckLicenseKeyV1(string licenseKey, string? moduleKey, string dongleID)
    {
        APIResult<bool> result = null;
        var call = "SuiteAPI/License/CheckLicenseKeyV1";
        try
        {
            // Reuses the ActivateV1 request model; ModuleVersion and OrgID are not assigned here,
            // so both go out as null.
            result = await APIService.Instance.PutAction<APIResult<bool>>(call, new ActivateV1()
            {
                ModuleKey = moduleKey ?? Resources.AppModeProperty.Value.ToString(),
                LicenseKey = licenseKey,
                DongleID = dongleID
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine($"{call} - Error: {ex}");
        }
        // Data is meaningful only when IsSuccess is true; the NoServer fallback leaves it at
        // false.
        return result ?? new() { ServerResult = EResult.NoServer };
    }
}
