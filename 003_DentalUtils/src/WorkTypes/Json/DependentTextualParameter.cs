/*
 * Describes a string-valued configuration object that also carries a hidden flag and a list of
 * value groups. After the base class copies its own state, the copy constructor and CopyTo copy
 * the flag's value into the target's own ConfigObject<bool>. They then rebuild the group list from
 * new ValueGroup copies.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Dental.Utils.WorkTypes.Json
{

    public class DependentTextualParameter : ConfigObject<string>
    {
        [JsonProperty]
        public ConfigObject<bool> IsHiddenFromUser { get; set; } = new ConfigObject<bool> { Value = false };

        [JsonProperty]
        public List<ValueGroup> ValueGroups = new List<ValueGroup>();

        public DependentTextualParameter() { }
        public DependentTextualParameter(DependentTextualParameter source) : base(source)
        {
            if(source != null)
            {
                if (source.ValueGroups != null)
                {
                    ValueGroups.Clear();
                    foreach (var item in source.ValueGroups)
                    {
                        ValueGroups.Add(new ValueGroup(item));
                    }
                }
                IsHiddenFromUser.Value = source.IsHiddenFromUser.Value;
            }
        }
        public override void CopyTo(ConfigObject<string> destination)
        {
            base.CopyTo(destination);
            // Only a DependentTextualParameter destination gets the groups and the flag. Any other
            // ConfigObject<string> receives just the base copy.
            if(destination is DependentTextualParameter dependentTextualParameter)
            {
                dependentTextualParameter.ValueGroups.Clear();
                foreach (var item in ValueGroups)
                {
                    dependentTextualParameter.ValueGroups.Add(new ValueGroup(item));
                }
                dependentTextualParameter.IsHiddenFromUser.Value = IsHiddenFromUser.Value;
            }    
        }
        public override void Reset()
        {
            base.Reset();
            ValueGroups.Clear();
        }


        /// <summary>
        /// This is never written to or read from JSON, and neither the copy constructor nor CopyTo
        /// carries it over.
        /// </summary>
        [JsonIgnore]
        public ValueGroup CurrentValueGroup { get; set; }
    }
}
