/*
 * Stores a work-type value for one complex parameter, linked to its definition by ParamId; every
 * write to Value marks the object dirty through SetDirty.
 */
using System;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    /// <summary>
    /// Overrides the default value of a Complex Field.
    /// </summary>
    public class ComplexFieldOverride : Editable
    {
        #region members
        /// <summary>
        /// Starts as an empty string rather than null, unlike the Boolean override, where null
        /// means unset.
        /// </summary>
        private string _value = string.Empty;
        #endregion

        #region properties
        [XmlElement(ElementName = "ParamId")]
        public Guid ParamId { get; set; }

        [XmlElement(ElementName = "Value")]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                SetDirty();
            }
        }
        #endregion

        public override string ToString()
        {
            return "ParamId: " + ParamId + " Value: " + Value;
        }
    }
}
