/*
 * A results list that also carries a Signature string returned by the server.
 */
using Newtonsoft.Json;

namespace Dental.Utils.SuiteAPI.Models
{
    public class APISignedResults<T> : APIResults<T>
    {
        public string Signature { get; set; }
    }
}
