using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    /// <summary>
    /// Represents a named list of limited choices for a field.
    /// </summary>
    public class ChoiceGroup : Editable
    {
        #region members
        private string _shortName = string.Empty;
        #endregion

        #region properties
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

        /// <summary>
        /// The list of TextChoices this ChoiceGroup contains. The available values presented to the operator
        /// are derived from a union of every TextChoice specified across each ChoiceGroup.
        /// </summary>
        [XmlArray(ElementName = "TextChoices")]
        [XmlArrayItem(ElementName = "Choice", Type = typeof(TextChoice))]
        public List<TextChoice> TextChoices { get; set; }
        #endregion
    }
}
