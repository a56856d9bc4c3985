/*
 * Models a field whose value is one Option picked from an Options list, with a default that
 * work-type and material levels can override. Each override setter keeps a bit in
 * DefaultOverrideLevel or ValueOverrideLevel in step with whether that override is set.
 * GetDefaultValueOverride resolves the effective default: material first, then work type, then the
 * plain DefaultValue. The reset methods clear overrides by assigning null through those setters,
 * which clears the flags as well. Copies share the Options list but get their own
 * DependentParameterList.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;


namespace Dental.Utils.WorkTypes.Json
{
   
    public class NumericEnumerativeField : FieldBase<Option>
    {
        private int? _defaultValue;
        private string _groupShortName;
        private List<Option> _options = new List<Option>();
        private DependentParameterList _dependentParameterList;
        private int? _workTypeDefaultValue;
        private int? _materialDefaultValue;
        private EOverrideLevel _defaultOverrideLevel;

        /// <summary>
        /// Starts with an empty Option so that Value is not null on a new field.
        /// </summary>
        public NumericEnumerativeField() { Value = new Option(); }
        public NumericEnumerativeField(NumericEnumerativeField source) : base(source)
        {
            // Value and Options are assigned from the source, not cloned, so both fields refer to
            // the same objects.
            Value = source.Value;
            DefaultValue = source.DefaultValue;
            Options = source.Options;
            Translations = source.Translations;
            GroupShortName = source.GroupShortName;
            // The dependent list is copied only when the source has at least one parameter. A
            // missing or empty source list leaves this field's list null.
            DependentParameterList = null;
            if (source.DependentParameterList != null &&
                source.DependentParameterList.DependentTextualParameters != null &&
                source.DependentParameterList.DependentTextualParameters.Any())
                DependentParameterList = new DependentParameterList(source.DependentParameterList);
        }

        [JsonProperty]
        public List<Option> Options
        {
            get => _options;
            set => Set(ref _options, value, nameof(Options));
        }

        [JsonProperty]
        public int? DefaultValue
        {
            get => _defaultValue;
            set => Set(ref _defaultValue, value, nameof(DefaultValue));
        }

        [JsonProperty]
        public string GroupShortName
        {
            get => _groupShortName;
            set => Set(ref _groupShortName, value, nameof(GroupShortName));
        }
        public DependentParameterList DependentParameterList
        {
            get => _dependentParameterList;
            set => Set(ref _dependentParameterList, value, nameof(DependentParameterList));
        }
        [JsonIgnore]
        public int? WorkTypeDefaultValue
        {
            get => _workTypeDefaultValue;
            set
            {
                Set(ref _workTypeDefaultValue, value, nameof(WorkTypeDefaultValue));
                // A non-null value turns the WorkType bit on and null turns it off. The HasFlag
                // test is needed because ^= toggles, so without it assigning null when the bit is
                // unset would set it. Example: with WorkType and Material both set, assigning null
                // leaves only Material.
                if (_workTypeDefaultValue != null)
                    DefaultOverrideLevel |= EOverrideLevel.WorkType;
                else if (DefaultOverrideLevel.HasFlag(EOverrideLevel.WorkType))
                    DefaultOverrideLevel ^= EOverrideLevel.WorkType;
            }
        }
        [JsonIgnore]
        public int? MaterialDefaultValue
        {
            get => _materialDefaultValue;
            set
            {
                Set(ref _materialDefaultValue, value, nameof(MaterialDefaultValue));
                // Same flag bookkeeping as WorkTypeDefaultValue, applied to the Material bit.
                if (_materialDefaultValue != null)
                    DefaultOverrideLevel |= EOverrideLevel.Material;
                else if (DefaultOverrideLevel.HasFlag(EOverrideLevel.Material))
                    DefaultOverrideLevel ^= EOverrideLevel.Material;
            }
        }

        public EOverrideLevel DefaultOverrideLevel
        {
            get => _defaultOverrideLevel;
            set => Set(ref _defaultOverrideLevel, value, nameof(DefaultOverrideLevel));
        }

        public override Option WorkTypeValue
        { 
            get => base.WorkTypeValue;
            set
            {
                // A non-null value is not stored as given. The entry in Options with the same Id
                // is stored instead, or null when no entry has that Id, so the stored value is an
                // Options entry or null.
                if(value != null)
                {
                    ValueOverrideLevel |= EOverrideLevel.WorkType;
                    Option newValue =
                    (from mo in Options
                     where mo.Id == value.Id
                     select mo).FirstOrDefault();
                    Set(ref _workTypeValue, newValue, nameof(WorkTypeValue));
                }
                else
                {
                    // Clearing the override also clears the WorkType bit of ValueOverrideLevel.
                    // HasFlag guards the XOR, which would otherwise set the bit.
                    Set(ref _workTypeValue, value, nameof(WorkTypeValue));
                    if (ValueOverrideLevel.HasFlag(EOverrideLevel.WorkType))
                        ValueOverrideLevel ^= EOverrideLevel.WorkType;
                }
                
            } 
        }
        public override Option MaterialValue
        {
            get => base.MaterialValue;
            set
            {
                // Mirrors WorkTypeValue at the material level, mapping the incoming value to its
                // entry in Options by Id.
                if (value != null)
                {
                    ValueOverrideLevel |= EOverrideLevel.Material;
                    Option newValue =
                        (from mo in Options
                         where mo.Id == value.Id
                         select mo).FirstOrDefault();
                    Set(ref _materialValue, newValue, nameof(MaterialValue));
                }
                else
                {
                    Set(ref _materialValue, value, nameof(MaterialValue));
                    if (ValueOverrideLevel.HasFlag(EOverrideLevel.Material))
                        ValueOverrideLevel ^= EOverrideLevel.Material;
                }
            }
        }

        /// <summary>
        /// With a work-type value set, the field has an override when that value differs from
        /// ApplicationValue by !=. Otherwise the base class decides.
        /// </summary>
        public override bool HasApplicationOverrides
        { get => WorkTypeValue != null ? WorkTypeValue != ApplicationValue : base.HasApplicationOverrides; }

        /// <summary>
        /// Takes the most specific level first. Example: MaterialDefaultValue null,
        /// WorkTypeDefaultValue 3 and DefaultValue 1 give 3. Setting MaterialDefaultValue to 5 then
        /// gives 5.
        /// </summary>
        public int? GetDefaultValueOverride()
        {
            if(MaterialDefaultValue != null)
                return MaterialDefaultValue.Value;

            if (WorkTypeDefaultValue != null)
                return WorkTypeDefaultValue.Value;

            return DefaultValue;
        }
        /// <summary>
        /// Finds the first Option whose Value equals the resolved default. If that default is null
        /// or no Option matches, the result is null.
        /// </summary>
        public Option GetDefaultOverride() => Options.FirstOrDefault(x => x.Value == GetDefaultValueOverride());

        public override bool IsReadyForSave => !String.IsNullOrEmpty(ShortName);

        public override void ResetWorkTypeOverrides()
        {
            base.ResetWorkTypeOverrides();
            // Assigning null through the property also drops the WorkType bit from
            // DefaultOverrideLevel.
            WorkTypeDefaultValue = null;
        }
        public override void ResetMaterialOverrides()
        {
            base.ResetMaterialOverrides();
            // Assigning null through the property also drops the Material bit from
            // DefaultOverrideLevel.
            MaterialDefaultValue = null;
        }
        public override void CopyTo(ConfigObject<Option> destination)
        {
            // The base class copies its own state first. The fields below are copied only when the
            // destination is a NumericEnumerativeField.
            base.CopyTo(destination);
            if(destination is NumericEnumerativeField numericEnumerativeField)
            {
                numericEnumerativeField.DefaultValue = DefaultValue;
                // The destination gets the same Options list instance, not a copy.
                numericEnumerativeField.Options = Options;
                numericEnumerativeField.GroupShortName = GroupShortName;
                // These go through the setters, so the destination's DefaultOverrideLevel bits
                // follow the copied values.
                numericEnumerativeField.WorkTypeDefaultValue = WorkTypeDefaultValue;
                numericEnumerativeField.MaterialDefaultValue = MaterialDefaultValue;
                // The list is deep-copied into a new DependentParameterList so that the two fields
                // do not share parameter objects.
                if (DependentParameterList != null)
                {
                    var newList = new DependentParameterList();
                    DependentParameterList.CopyTo(newList);
                    numericEnumerativeField.DependentParameterList = newList;
                }
            }    
        }
        public override void Reset()
        {
            base.Reset();
            // Runs after base.Reset. Nulling the default overrides through their setters also
            // clears the WorkType and Material bits of DefaultOverrideLevel.
            GroupShortName = string.Empty;
            Options = new List<Option>();
            DefaultValue = null;
            WorkTypeDefaultValue = null;
            MaterialDefaultValue = null;
            DependentParameterList = null;
        }

    }
}
