/*
 * Defines serializable presets for worktypes. ParamPreset pairs a short name with a value,
 * TreatmentPreset ties worktype and material short names to numeric parameter presets, and
 * WTDPreset groups treatment presets under a worktype definition short name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.DataServices;

using JsonProperty=Newtonsoft.Json.JsonPropertyAttribute;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonConstructor = Newtonsoft.Json.JsonConstructorAttribute;

namespace Dental.Utils.Models
{
    public class ParamPreset<T>
    {
        [JsonProperty]
        public string ShortName { get; set; }
        [JsonProperty]
        public T Value { get; set; }
    }

    public class TreatmentPreset
    {
        [JsonProperty]
        public string WorktypeShortName { get; set; }
        [JsonProperty]
        public string MaterialShortName { get; set; }

        /// <summary>
        /// Preset for a double property.
        /// </summary>
        public List<ParamPreset<double>> NumericalPresets = new List<ParamPreset<double>>();
    }

    public class WTDPreset
    {
        [JsonProperty]
        public readonly Property<string> ShortName = new Property<string>();

        [JsonIgnore]
        public readonly Property<string> FamilyName;

        public readonly ObservableCollection<TreatmentPreset> TreatmentPresets = new ObservableCollection<TreatmentPreset>();

        [JsonConstructor]
        public WTDPreset()
        {
            // FamilyName is not serialized but computed from ShortName through
            // WorktypeConfigDataService.MigrateWTDDisplayNameToShortName. That wiring lives in the
            // constructor that is marked for Newtonsoft.Json to use when deserializing.
            FamilyName = new Property<string>(AutoCompute.Get(ShortName, (a) => WorktypeConfigDataService.MigrateWTDDisplayNameToShortName(a)));
        }

    }
}
