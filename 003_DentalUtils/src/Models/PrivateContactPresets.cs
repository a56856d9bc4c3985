/*
 * Pairs a contact preset ID, the only member marked JsonProperty, with an observable list of
 * WTDPreset entries.
 */
using System;
using System.Collections.ObjectModel;

using JsonProperty=Newtonsoft.Json.JsonPropertyAttribute;

namespace Dental.Utils.Models
{
    public class PrivateContactPresets
    {

        [JsonProperty]
        public Guid ID { get; set; }
        public readonly ObservableCollection<WTDPreset> WorktypeDefinitionPresets = new ObservableCollection<WTDPreset>();
    }
}
