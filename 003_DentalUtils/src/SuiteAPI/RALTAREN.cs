/*
 * Sends a login to the SuiteAPI/RALTAREN/SetInfoV1 route through PutAction, together with the
 * current SettingsStoreBase.Language and the name of the app mode. Exceptions are logged to
 * RunningLog and, like a null reply, produce a result with ServerResult NoServer, so the caller
 * always gets an object back.
 */
using System;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.SuiteAPI.RequestModels.Raltaren;

namespace Dental.Utils.SuiteAPI;

public static class RALTAREN
{
    public static async Task<APIResult<bool>> SetInfoV1(string login)
    {
        APIResult<bool> result = null;
        var call = "SuiteAPI/RALTAREN/SetInfoV1";
        try
        {
            result = await APIService.Instance.PutAction<APIResult<bool>>(call, new RALTARENInfoV1()
            {
                Login = login,
                Language = SettingsStoreBase.Language,
                ModuleKey = Resources.AppModeProperty.Value.ToString()
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine($"{call} - Error: {ex}");
        }
        return result ?? new() { ServerResult = EResult.NoServer };
    }
}
