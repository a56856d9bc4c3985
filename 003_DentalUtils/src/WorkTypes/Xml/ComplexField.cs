/*
 * Defines a parameter whose value is picked from a fixed set of strings, together with the names
 * of other Boolean, text and complex fields it includes. The choices live in ChoiceGroups, each a
 * named list of TextChoice values, and GetAllAvailableChoices flattens them into one list. The
 * three Is...InUse checks match an IncludedField's FieldId against a field's ShortName, so
 * inclusion is tracked by name rather than by Id. Clone builds a deep copy that shares no list or
 * child object with the source. This class creates none of the lists itself; they must be assigned
 * or filled by deserialization before any method that walks them is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    /// <summary>
    /// This class represents a field that can have a set of limited choices.
    /// </summary>
    public class ComplexField : Editable, IDependentField
    {
        #region members
        private string _shortName = string.Empty;
        /// <summary>
        /// Stored as a plain string; nothing here checks it against GetAllAvailableChoices.
        /// </summary>
        private string _defaultValue = string.Empty;

        private bool _hiddenFromUser = false;
        private bool _advancedParameter = false;
        #endregion

        #region properties
        /// <summary>
        ///     This isn't persisted. It's a unique Id that used to track this ParameterField
        ///     across versions.
        /// </summary>
        [XmlElement("Id")]
        public System.Guid Id { get; set; }

        [XmlIgnore]
        public string Description
        {
            get
            {
                // Both branches end in ShortName, because the local description is always empty.
                if (!string.IsNullOrEmpty(ShortName))
                {
                    // The descriptions no longer come from the resource file.
                    var description = string.Empty;
                    if (string.IsNullOrEmpty(description))
                        return ShortName;
                    return description;
                }
                return ShortName;
            }
        }

        [XmlElement(ElementName = "ShortName")]
        public string ShortName
        {
            get
            {
                return _shortName;
            }
            set
            {
                _shortName = value;
                CoreRaisePropertyChanged("ShortName");
            }
        }

        [XmlIgnore]
        public string TypeName
        {
            get
            {
                return GetType().Name;
            }
        }

        [XmlElement(ElementName = "HiddenFromUser")]
        public bool HiddenFromUser
        {
            get
            {
                return _hiddenFromUser;
            }
            set
            {
                _hiddenFromUser = value;
                CoreRaisePropertyChanged("HiddenFromUser");
            }
        }

        [XmlElement(ElementName = "AdvancedParameter")]
        public bool AdvancedParameter
        {
            get
            {
                return _advancedParameter;
            }
            set
            {
                _advancedParameter = value;
                CoreRaisePropertyChanged("AdvancedParameter");
            }
        }

        [XmlElement(ElementName = "DefaultValue")]
        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
                CoreRaisePropertyChanged("DefaultValue");
            }
        }

        [XmlArray(ElementName = "ChoiceGroups")]
        [XmlArrayItem(ElementName = "ChoiceGroup", Type = typeof(ChoiceGroup))]
        public List<ChoiceGroup> ChoiceGroups { get; set; }

        [XmlArray(ElementName = "IncludedBooleanFields")]
        [XmlArrayItem(ElementName = "IncludedBooleanField", Type = typeof(IncludedField))]
        public List<IncludedField> IncludedBooleanFields { get; set; }

        [XmlArray(ElementName = "IncludedTextFields")]
        [XmlArrayItem(ElementName = "IncludedTextField", Type = typeof(IncludedField))]
        public List<IncludedField> IncludedTextFields { get; set; }

        [XmlArray(ElementName = "IncludedComplexFields")]
        [XmlArrayItem(ElementName = "IncludedComplexField", Type = typeof(IncludedField))]
        public List<IncludedField> IncludedComplexFields { get; set; }
        #endregion

        /// <summary>
        /// Names are compared with ordinal ==, so 'Shade' and 'shade' count as different groups. A
        /// duplicate throws before the list or the dirty flag is touched.
        /// </summary>
        public void AddChoiceGroup(ChoiceGroup group)
        {
            if (this.ChoiceGroups.Exists(x => x.ShortName == group.ShortName))
            {
                throw new System.InvalidOperationException("A Choicegroup with the name " + group.ShortName + " already exists");
            }
            this.ChoiceGroups.Add(group);
            SetDirty();
        }

        public void RemoveChoiceGroup(ChoiceGroup group)
        {
            // The result of Remove is ignored, so the field is marked dirty even when the group
            // was not in the list; only the first matching element is removed.
            this.ChoiceGroups.Remove(group);
            SetDirty();
        }

        /// <summary>
        /// Returns all available choices as determined by TextChoices across all ChoiceGroups.
        /// </summary>
        /// <returns>All possible valid choice values which is a list of strings.</returns>
        public List<string> GetAllAvailableChoices()
        {
            // Groups and their choices are concatenated in order with no de-duplication. Example:
            // groups A {White, Ivory} and B {Ivory} give [White, Ivory, Ivory], and no groups give
            // an empty list.
            List<string> choices = new List<string>();
            foreach (ChoiceGroup group in ChoiceGroups)
            {
                foreach (TextChoice choice in group.TextChoices)
                {
                    choices.Add(choice.Value);
                }
            }

            return choices;
        }

        public bool IsComplexFieldInUse( ComplexField field )
        {
            // Compares FieldId with the candidate's ShortName, so a field renamed after inclusion
            // no longer matches. A null IncludedComplexFields list throws here.
            return IncludedComplexFields.FirstOrDefault(x => x.FieldId == field.ShortName) != null;
        }

        public bool IsTextualFieldInUse(TextField field)
        {
            return IncludedTextFields.FirstOrDefault(x => x.FieldId == field.ShortName) != null;
        }

        public bool IsBooleanFieldInUse(BooleanField field)
        {
            return IncludedBooleanFields.FirstOrDefault(x => x.FieldId == field.ShortName) != null;
        }

        public ComplexField Clone()
        {
            var clonedItem = new ComplexField();
            // The prefix gives the copy a name different from its source. Id is not copied, so the
            // clone keeps the default Guid until one is assigned.
            clonedItem.ShortName = "Copy of " + ShortName;
            clonedItem.HiddenFromUser = HiddenFromUser;
            clonedItem.AdvancedParameter = AdvancedParameter;
            clonedItem.DefaultValue = DefaultValue;

            // Each IncludedField is recreated with only its FieldId, so the copy can be edited
            // without affecting the source. Every source list must be non-null, or its loop
            // throws.
            clonedItem.IncludedBooleanFields = new List<IncludedField>();
            foreach (var item in IncludedBooleanFields)
            {
                clonedItem.IncludedBooleanFields.Add(new IncludedField() { FieldId = item.FieldId });
            }

            clonedItem.IncludedTextFields = new List<IncludedField>();
            foreach (var item in IncludedTextFields)
            {
                clonedItem.IncludedTextFields.Add(new IncludedField() { FieldId = item.FieldId });
            }

            clonedItem.IncludedComplexFields = new List<IncludedField>();
            foreach (var item in IncludedComplexFields)
            {
                clonedItem.IncludedComplexFields.Add(new IncludedField() { FieldId = item.FieldId });
            }

            clonedItem.ChoiceGroups = new List<ChoiceGroup>();
            foreach (var item in ChoiceGroups)
            {
                // Choice groups and their TextChoices are rebuilt one by one, copying ShortName
                // and Value, so no nested list is shared.
                var cloned = new ChoiceGroup();
                cloned.ShortName = item.ShortName;
                cloned.TextChoices = new List<TextChoice>();
                foreach (var textChoice in item.TextChoices)
                {
                    TextChoice choice = new TextChoice() { Value = textChoice.Value };
                    cloned.TextChoices.Add(choice);
                }
                clonedItem.ChoiceGroups.Add(cloned);
            }

            return clonedItem;
        }

        public override string ToString()
        {
            // DefaultValue, the choices and the included fields are left out.
            return "ComplexField: ShortName: " + ShortName + " HiddenFromUser: " + HiddenFromUser + " AdvancedParameter: " + AdvancedParameter;
        }
    }
}
