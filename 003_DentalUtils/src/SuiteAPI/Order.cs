/*
 * Requests the order flow steps from the server through APIService.Instance.PutAction, passing an
 * optional language ID and UTC timestamp. Exceptions are logged and, like a null reply, produce a
 * result with ServerResult NoServer.
 */
using System;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.SuiteAPI.RequestModels.Order;

namespace Dental.Utils.SuiteAPI;

public static class Order
{
    public static async Task<APIResults<OrderStep>> FlowStatesV1(string? languageID, DateTime? updateTimeStampUTC)
    {
        APIResults<OrderStep> result = null;
        var call = "SuiteAPI/Order/FlowStatesV1";
        try
        {
            result = await APIService.Instance.PutAction< APIResults<OrderStep>>(call, new FlowStatesV1()
            {
                LanguageID = languageID,
                UpdateTimeStampUTC = updateTimeStampUTC
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine($"{call} - Error: {ex}");
        }
        // A reply that is not a success is passed through unchanged.
        return result ?? new() { ServerResult = EResult.NoServer };
    }
}
