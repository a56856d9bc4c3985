/*
 * Records one override of a text parameter, keyed by ParamId; its Value starts as an empty string
 * and marks the object dirty whenever it is assigned.
 */
using System;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    public class TextFieldOverride : Editable
    {
        private string _value = string.Empty;

        [XmlElement(ElementName = "ParamId")]
        public Guid ParamId { get; set; }

        [XmlElement(ElementName = "Value")]
        public string Value
        {
            get => _value;
            set { _value = value; this.SetDirty(); }
        }
        public override string ToString()
        {
            return $"ParamId: {ParamId}  Value: {Value}";
        }
    }
}
