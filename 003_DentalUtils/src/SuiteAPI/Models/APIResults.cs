using System.Collections.Generic;

namespace Dental.Utils.SuiteAPI.Models
{
    /// <summary>
    /// Multi-item reply. Data is null in the NoServer results built locally after a failed call.
    /// </summary>
    public class APIResults<T> : APIResultBase
    {
        /// <summary>An array of the result(s).</summary>
        public IList<T> Data { get; set; }
    }
}
