/*
 * Serializable link record joining a material to a work type by their Guids, with its own Id; all
 * three start as Guid.Empty.
 */
#region Using Directives

using Newtonsoft.Json;
using System;

#endregion Using Directives

namespace Dental.Utils.WorkTypes.Json
{
    public class WorkTypeMaterial
    {
        [JsonProperty]
        public Guid Id { get; set; }

        [JsonProperty]
        public Guid MaterialId { get; set; }

        [JsonProperty]
        public Guid WorkTypeId { get; set; }
    }
}
