/*
 * Shared reply envelope. ServerResult starts as ServerError, so IsSuccess stays false until a
 * reply sets it to Success.
 */
using System;
using Newtonsoft.Json;

namespace Dental.Utils.SuiteAPI.Models
{
    public abstract class APIResultBase 
    {
        public EResult   ServerResult { get; set; } = EResult.ServerError;
        public string    Message      { get; set; }
        public DateTime  TimeStampUTC { get; set; } = DateTime.UtcNow;
        [JsonIgnore]
        public bool IsSuccess => ServerResult == EResult.Success;
    }
}
