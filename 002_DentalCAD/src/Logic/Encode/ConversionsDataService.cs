/*
 * Uploads encode conversions to the portal through one shared service instance, then removes the
 * local file and clears the stored conversion hash once the upload succeeds.
 */
using Dental.CAD.Logic.Encode;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Portal;
using System.Collections.Concurrent;

namespace Dental.CAD.Logic.Encode;

[Singleton]
public class ConversionsDataService
{
    /// <summary>
    /// 导入转换到云端并清除哈希值以确保获取最新数据。
    /// </summary>
    public async Task<bool> UploadConversionsAsync(LTSFile file, List<EncodeConversion> jsonList)
    {
        // A null file returns false without contacting the server.
        if (file == null)
            return false;

        var call = new APICall<PortalResult>("EncodeImportConversions")
        {
            APIProgressMessageKey = "EncodeUploadConversions",
            ServerCall = async () => await PortalServices.Instance.EncodeImportConversions(file),
            OnSuccess = async (res) =>
            {
                // This deletion sits in OnSuccess, so the local file is removed only after the
                // portal has accepted it.
                await DataStorage.TryDeleteAsync(file, StorageDeleteOption.PermanentDelete);
                SettingsStoreCAD.EncodeConversionHash = null;
            }
        };

        PortalResult data = await call.Execute();
        // The caller gets only the portal's Success flag, not the result details.
        return data.Success;
    }

    public static ConversionsDataService Instance => Nested.SingletonInstance;

    private class Nested
    {
        internal static readonly ConversionsDataService SingletonInstance = new ConversionsDataService();
    }
}
