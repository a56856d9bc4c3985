/*
 * A Json.NET-serialized record of a layer name, integer opacity and boolean-field short name.
 */
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json
{
    public class Layer
    {
        [JsonProperty]
        public string Name { get; set; }
        [JsonProperty]
        public int Opacity { get; set; }
        [JsonProperty]
        public string DependenceBooleanFieldShortName { get; set; }
    }
}
