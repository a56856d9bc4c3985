using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// The result object should always hold at least a result and a meaningful message
    /// </summary>
    public interface IPortalResult
    {
        /// <summary>
        /// ServerResult is serialized, and Success is derived from it and not serialized.
        /// </summary>
        EResult ServerResult { get; set; }
        string Message { get; set; }

        /// <summary>
        /// Recomputed on the receiving side from ServerResult, since it is ignored in JSON.
        /// </summary>
        [JsonIgnore]
        bool Success { get; }
    }
}
