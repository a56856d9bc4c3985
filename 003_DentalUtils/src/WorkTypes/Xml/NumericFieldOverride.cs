/*
 * Records one override of a numeric parameter, keyed by ParamId, in which every numeric member is
 * nullable and null means "not overridden". The *Specified properties follow the XmlSerializer
 * convention, so null members are left out of the written XML. The work-type and material override
 * models read and write instances of this class as their override layers.
 */
using System;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    public class NumericFieldOverride : Editable
    {
        private double? _value;

        [XmlElement(ElementName = "ParamId")]
        public Guid ParamId { get; set; }

        [XmlElement(ElementName = "Value")]
        public double? Value
        {
            get => _value;
            // Only Value marks the object dirty; MinValue, MaxValue and StepSize are plain
            // auto-properties that do not.
            set { _value = value; this.SetDirty(); }
        }

        [XmlElement(ElementName = "MinValue")]
        public double? MinValue { get; set; }

        [XmlElement(ElementName = "MaxValue")]
        public double? MaxValue { get; set; }

        [XmlElement(ElementName = "StepSize")]
        public double? StepSize { get; set; }

        /// <summary>
        /// XmlSerializer reads a public bool named &lt;member&gt;Specified before writing that
        /// member, so a null MinValue produces no element. XmlIgnore keeps the flag itself out of
        /// the XML.
        /// </summary>
        [XmlIgnore]
        public bool MinValueSpecified
        {
            get
            {
                return MinValue != null;
            }
        }

        [XmlIgnore]
        public bool ValueSpecified
        {
            get
            {
                return Value != null;
            }
        }

        [XmlIgnore]
        public bool MaxValueSpecified
        {
            get
            {
                return MaxValue != null;
            }
        }

        [XmlIgnore]
        public bool StepSizeSpecified
        {
            get
            {
                return StepSize != null;
            }
        }
        /// <summary>
        /// Copies all five members into a new instance. Because Value is assigned through its
        /// setter, SetDirty is called on the copy.
        /// </summary>
        public NumericFieldOverride Clone()
        {
            return new NumericFieldOverride
            {
                MaxValue = MaxValue,
                MinValue = MinValue,
                StepSize = StepSize,
                Value = Value,
                ParamId = ParamId
            };
        }

        public override string ToString()
        {
            return $"ParamId: {ParamId} Value: {Value} MinValue: {MinValue} MaxValue: {MaxValue} StepSize: {StepSize}";
        }
    }
}
