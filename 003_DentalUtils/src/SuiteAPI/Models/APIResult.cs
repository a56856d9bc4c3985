namespace Dental.Utils.SuiteAPI.Models
{
    /// <summary>
    /// Single-value reply. Status fields come from APIResultBase, and Data is default when the call
    /// failed.
    /// </summary>
    public class APIResult<T> : APIResultBase
    {
        /// <summary>An array of the result(s).</summary>
        public T Data { get; set; }
    }
}
