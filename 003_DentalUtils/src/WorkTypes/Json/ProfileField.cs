/*
 * Models a field whose value is one MaterialPropertyValuesCategory chosen from the Profiles list,
 * with work-type and material value overrides. The override setters store the Profiles entry that
 * matches by Id. They also keep the WorkType and Material bits of ValueOverrideLevel in step with
 * whether an override is set. Copies share the Profiles list rather than duplicating it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json
{

    public class ProfileField : FieldBase<MaterialPropertyValuesCategory>
    {
        private List<MaterialPropertyValuesCategory> _profiles = new List<MaterialPropertyValuesCategory>();
        private string _groupShortName;

        /// <summary>
        /// Begins with an empty category so that Value is not null on a new field.
        /// </summary>
        public ProfileField() { Value = new MaterialPropertyValuesCategory(); }

        public ProfileField(ProfileField source): base(source)
        {
            // Value and Profiles are assigned from the source, not cloned, so this field refers to
            // the source's objects.
            Value = source.Value;
            Rule = source.Rule;
            Profiles = source.Profiles;
            Translations = source.Translations;
            GroupShortName = source.GroupShortName;
        }

        [JsonProperty]
        public List<MaterialPropertyValuesCategory> Profiles
        {
            get => _profiles;
            set => Set(ref _profiles, value, nameof(Profiles));
        }

        [JsonProperty]
        public string GroupShortName
        {
            get => _groupShortName;
            set => Set(ref _groupShortName, value, nameof(GroupShortName));
        }

        [JsonProperty]
        public Guid Rule { get; set; } = Guid.Empty;

        public override MaterialPropertyValuesCategory WorkTypeValue { 
            get => base.WorkTypeValue; 
            set
            {
                // A non-null value is replaced by the Profiles entry with the same Id, or by null
                // if none matches. The stored value is therefore a Profiles entry or null.
                if(value != null)
                {
                    ValueOverrideLevel |= EOverrideLevel.WorkType;
                    MaterialPropertyValuesCategory newValue = 
                    (from x in Profiles
                    where x.Id == value.Id
                    select x).FirstOrDefault();
                    Set(ref _workTypeValue, newValue, nameof(WorkTypeValue));
                }
                else
                {
                    Set(ref _workTypeValue, value, nameof(WorkTypeValue));
                    // HasFlag guards the XOR, which would otherwise set the WorkType bit when
                    // clearing an override that was never set.
                    if (ValueOverrideLevel.HasFlag(EOverrideLevel.WorkType))
                        ValueOverrideLevel ^= EOverrideLevel.WorkType;
                }
                
            } 
        }
        public override MaterialPropertyValuesCategory MaterialValue
        {
            get => base.MaterialValue;
            set
            {
                // Same lookup and flag handling as WorkTypeValue, at the material level.
                if (value != null)
                {
                    ValueOverrideLevel |= EOverrideLevel.Material;
                    MaterialPropertyValuesCategory newValue =
                        (from x in Profiles
                         where x.Id == value.Id
                         select x).FirstOrDefault();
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

        public override bool IsReadyForSave => !String.IsNullOrEmpty(ShortName);

        public override void CopyTo(ConfigObject<MaterialPropertyValuesCategory> destination)
        {
            base.CopyTo(destination);

            // Only a ProfileField destination receives the profile list and group name, and it
            // gets the same Profiles list instance.
            if(destination is ProfileField profileField)
            {
                profileField.Profiles = Profiles;
                profileField.GroupShortName = GroupShortName;
            }    
        }
        public override void Reset()
        {
            base.Reset();
            GroupShortName = string.Empty;
            // A new list is assigned rather than clearing the current one, which copies may share.
            Profiles = new List<MaterialPropertyValuesCategory>();
        }
    }
}
