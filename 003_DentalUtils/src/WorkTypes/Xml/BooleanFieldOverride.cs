/*
 * Stores a work-type value for one Boolean parameter, linked to its definition by ParamId. Writing
 * Value, including null, marks the object dirty through SetDirty rather than raising a named
 * property change.
 */
using System;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    /// <summary>
    /// Overrides the default value of a Boolean Field.
    /// </summary>
    public class BooleanFieldOverride : Editable
    {
        #region members
        /// <summary>
        /// Null means no override, and BooleanOverrideModelWorkType then falls back to the global
        /// default.
        /// </summary>
        private bool? _value = null;
        #endregion

        #region properties
        [XmlElement(ElementName = "ParamId")]
        public Guid ParamId { get; set; }

        [XmlElement(ElementName = "Value")]
        public bool? Value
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
