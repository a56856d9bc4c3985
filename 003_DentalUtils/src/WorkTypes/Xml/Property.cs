/*
 * Describes a text-valued property whose choices are grouped into PropertyValueCategory lists,
 * with a default stored as a string and resolved to a matching TextChoice on request. AllChoices
 * flattens every category in order, DefaultValueObject searches that flat list, and Clone
 * deep-copies the categories and the default choice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    public class Property : Editable
    {
        [XmlElement(ElementName = "ShortName")]
        public string ShortName
        {
            get => _shortName;
            set
            {
                _shortName = value;
                this.SetDirty();
            }
        }

        private string _shortName = string.Empty;

        [XmlElement(ElementName = "DefaultValue")]
        public string DefaultValue
        {
            get => _defaultValue;

            set
            {
                _defaultValue = value;
                this.SetDirty();
            }
        }

        private string _defaultValue = string.Empty;

        [XmlIgnore]
        public TextChoice? DefaultValueObject
        {
            get
            {
                // The search runs only while the cached field is null. Once a match is found it is
                // kept, so later changes to DefaultValue or to the choices show only after
                // DefaultValueObject is assigned. If nothing matches, the field stays null and the
                // next read searches again.
                if (_defaultValueObject == null)
                {
                    _defaultValueObject = AllChoices.FirstOrDefault(x => x.Value == this.DefaultValue);
                }
                return _defaultValueObject;
            }
            set { _defaultValueObject = value; }
        }

        private TextChoice? _defaultValueObject;

        [XmlArray(ElementName = "PropertyValues")]
        public List<PropertyValueCategory> Categories { get; set; }

        /// <summary>
        /// Builds a new list on every read, with categories in order and choices in order within
        /// each. Categories and each category's TextChoices must be non-null, or the loop throws
        /// NullReferenceException.
        /// </summary>
        public List<TextChoice> AllChoices
        {
            get
            {
                List<TextChoice> choices = new List<TextChoice>();
                foreach (var category in Categories)
                {
                    foreach (var choice in category.TextChoices)
                    {
                        choices.Add(choice);
                    }
                }
                return choices;
            }
        }

        internal Property Clone()
        {
            // MemberwiseClone copies the strings and the cached default reference; the next two
            // lines replace the list and the default with copies. The cloned DefaultValueObject is
            // a separate copy, not the same instance as its match inside the cloned categories.
            var copy = (Property)this.MemberwiseClone();
            copy.Categories = this.Categories.Select(x => x.Clone()).ToList();
            copy.DefaultValueObject = this.DefaultValueObject?.Clone();
            return copy;
        }
    }
}
