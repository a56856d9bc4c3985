/*
 * Models a choice-valued configuration field whose selectable options are held in Choices. When a
 * work-type or material override value is assigned, the setters resolve it to the matching
 * instance in Choices and maintain the matching EOverrideLevel flag. The copy constructor, CopyTo
 * and Reset carry the field-specific settings on top of the FieldBase<Choice> state. A field
 * counts as ready to save once it has a ShortName.
 */
using Dental.Utils.MVVM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;

namespace Dental.Utils.WorkTypes.Json
{
    /// <summary>
    /// Overrides the WorkType and Material value setters so stored values point at entries of
    /// Choices.
    /// </summary>
    public class TextField : FieldBase<Choice>
    {
        #region StorageMembers
        /// <summary>
        /// Backing field for the optional restriction list; it is null until assigned.
        /// </summary>
        private List<MaterialRestriction> _materialRestricionList;
        private string _groupShortName;
        #endregion

        /// <summary>
        /// Starts with an empty Choice as the value rather than null.
        /// </summary>
        public TextField() 
        { 
            Value = new Choice();
        }
        /// <summary>
        /// Passes the source's list instances, not newly built lists, to Choices,
        /// MaterialRestrictionList and Translations. IsRenderedAsNumericalField keeps this
        /// instance's own ConfigObject&lt;bool&gt; and only takes over its Value.
        /// </summary>
        public TextField(TextField source) : base(source)
        {
            Value = source.Value;
            Rule = source.Rule;
            Choices = source.Choices;
            MaterialRestrictionList = source.MaterialRestrictionList;
            Translations = source.Translations;
            GroupShortName = source.GroupShortName;
            IsRenderedAsNumericalField.Value = source.IsRenderedAsNumericalField.Value;
        }
        #region Serialized Properties
        [JsonProperty]
        /// <summary>
        /// Unique identifier for an optional (configured) text transformation rule.
        /// </summary>
        public Guid Rule { get; set; } = Guid.Empty;
        private List<Choice> _choices = new();
        [JsonProperty]
        public List<Choice> Choices
        {
            get => _choices;
            set => Set(ref _choices, value);
        }
        [JsonProperty]
        public ConfigObject<bool> IsRenderedAsNumericalField { get; set; } = new ConfigObject<bool>() { Value = false };

        /// <summary>
        /// Omitted from the JSON when null, which is the state Reset leaves it in.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<MaterialRestriction> MaterialRestrictionList
        {
            get => _materialRestricionList;
            set => Set(ref _materialRestricionList, value);
        }
        [JsonProperty]
        public string GroupShortName
        {
            get => _groupShortName;
            set => Set(ref _groupShortName, value);
        }
        #endregion
        #region PublBic Properties

        // Override setter for the base property: search and set linked propertyServiceChoice instance;         
        public override Choice WorkTypeValue
        {
            get { return base.WorkTypeValue; }
            set
            {
                if (value != null)
                {
                    ValueOverrideLevel |= EOverrideLevel.WorkType;
                    var workTypeValue = Choices.FirstOrDefault(x => x.Id == value.Id);
                    if (workTypeValue == null)
                    {
                        workTypeValue = Choices.FirstOrDefault(x => string.Equals(x.ShortName, value.ShortName, StringComparison.OrdinalIgnoreCase));
                    }
                    Set(ref _workTypeValue, workTypeValue);
                }
                else
                {
                    Set(ref _workTypeValue, value);
                    if (ValueOverrideLevel.HasFlag(EOverrideLevel.WorkType))
                    {
                        // The HasFlag guard matters because XOR toggles the bit: without the
                        // guard, an unset flag would be switched on.
                        ValueOverrideLevel ^= EOverrideLevel.WorkType; //this will disable it
                    }
                }

            }
        }
        // Override setter for the base property: search and set linked propertyServiceChoice instance;         
        public override Choice MaterialValue
        {
            get { return base.MaterialValue; }
            set
            {
                if (value != null)
                {
                    ValueOverrideLevel |= EOverrideLevel.Material;
                    var materialValue = Choices.FirstOrDefault(x => x.Id == value.Id);
                    if (materialValue == null)
                    {
                        materialValue = Choices.FirstOrDefault(x => string.Equals(x.ShortName, value.ShortName, StringComparison.OrdinalIgnoreCase));
                    }
                    Set(ref _materialValue, materialValue);
                }
                else
                {
                    Set(ref _materialValue, value);
                    if (ValueOverrideLevel.HasFlag(EOverrideLevel.Material))
                    {
                        ValueOverrideLevel ^= EOverrideLevel.Material; //this will disable it
                    }
                }

            }
        }

        // Overrides base property
        public override bool HasApplicationOverrides
        {
            get
            {
                if (WorkTypeValue != null)
                {
                    return (WorkTypeValue != ApplicationValue);
                }
                return base.HasApplicationOverrides;
            }
        }
        /// <summary>
        /// Only requires a non-empty ShortName; Choices may still be empty.
        /// </summary>
        public override bool IsReadyForSave
        {
            get
            {
                return (!string.IsNullOrEmpty(ShortName));
            }
        }
        #endregion

        #region ConfigObject Members

        /// <summary>
        /// Hands the destination this field's Choices and MaterialRestrictionList instances, and
        /// copies only the Value of the numerical-rendering flag.
        /// </summary>
        public override void CopyTo(ConfigObject<Choice> destination)
        {
            base.CopyTo(destination);
            if (destination is TextField obj)
            {
                obj.Choices = Choices;
                obj.GroupShortName = GroupShortName;
                obj.IsRenderedAsNumericalField.Value = IsRenderedAsNumericalField.Value;
                obj.MaterialRestrictionList = MaterialRestrictionList;
            }
        }
        /// <summary>
        /// Leaves an empty choice list and a null restriction list, so the restriction list is
        /// dropped from the JSON on the next save.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            GroupShortName = string.Empty;
            Choices = new List<Choice>();
            IsRenderedAsNumericalField.Reset();
            MaterialRestrictionList = null;
        }

        #endregion
    }

}
