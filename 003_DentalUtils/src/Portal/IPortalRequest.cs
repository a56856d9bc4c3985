using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// The request object should always be a string with the user token. The token is typically configured in the base class.
    /// </summary>
    public interface IPortalRequest
    {
        /// <summary>
        /// Every request carries the user token, and implementers usually set it in a shared base.
        /// </summary>
        UserToken UserToken { get; set; }

        /// <summary>
        /// Excluded from JSON so that debug text is never sent in the request body.
        /// </summary>
        [JsonIgnore]
        string DebugString { get; }
    }
}
