/*
 * Material property whose string value is picked from a fixed list of choices copied from a
 * Property. Setting DefaultValueObject stores the choice's Value, marks the field dirty and flags
 * an override when the value differs from the one the property started with.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.WorkTypes.Xml
{
    public class DentalMaterialProperty : DentalFieldBase
    {
        /// <summary>
        /// Plain setter: assigning here bypasses the dirty flag and HasOverrides.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
            }
        }
        private string _defaultValue = string.Empty;
        private List<TextChoice> _allChoices;
        public List<TextChoice> AllChoices
        {
            get
            {
                return _allChoices;
            }
        }
        public TextChoice DefaultValueObject
        {
            get
            {
                // Returns null when no choice's Value equals the current string, for example after
                // DefaultValue is set to text outside the list.
                return AllChoices.FirstOrDefault(x => x.Value == DefaultValue);
            }
            set
            {
                // A null selection clears the value to an empty string.
                if (Set(ref _defaultValue, value?.Value ?? string.Empty))
                {
                    HasOverrides = true;
                    this.IsDirty = true;
                }
            }
        }
        public DentalMaterialProperty(Property property)
        {
            ShortName = property.ShortName;
            _defaultValue = property.DefaultValue;

            OriginalDefaultValue = property.DefaultValue;

            // Builds new TextChoice objects holding only Value, so this list is separate from the
            // property's own choices.
            _allChoices = property.AllChoices.Select(x => new TextChoice() { Value = x.Value }).ToList();
        }

        protected override bool IsSetToOriginalDefault()
        {
            // A missing original default always counts as overridden.
            if (OriginalDefaultValue == null)
            {
                return false;
            }
            if (DefaultValue.ToString() != OriginalDefaultValue.ToString())
            {
                return false;
            }
            return true;
        }
    }
}
