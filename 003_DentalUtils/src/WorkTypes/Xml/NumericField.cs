/*
 * Holds the global definition of one numeric parameter: its identity, display flags, bounds, step
 * size, optional default and unit, as an XML-serializable object that raises change notifications.
 * Every setter stores its value and then raises a property change through the base class, whether
 * or not the value changed. The bounds, step and unit setters replace null with a fallback, so
 * MinValue, MaxValue, StepSize and Unit never return null. NumericOverrideModelBase wraps an
 * instance as the bottom layer beneath the work-type and material overrides.
 */
using System;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    public class NumericField : Editable
    {
        private string _shortName = string.Empty;
        /// <summary>
        /// Bounds and step start at 0 rather than null; only DefaultValue may hold null, which
        /// stands for "no default".
        /// </summary>
        private double? _minValue = 0;
        private double? _maxValue = 0;
        private double? _stepSize = 0;
        private double? _defaultValue = null;
        private bool _hiddenFromUser;
        private bool _advancedParameter;
        /// <summary>
        /// This is also the value Unit's setter falls back to when given null.
        /// </summary>
        private string _unit = "mm"; // default value

        [XmlElement("Id")]
        public Guid Id { get; set; }

        [XmlElement(ElementName = "ShortName")]
        public string ShortName
        {
            get { return _shortName; }
            set
            {
                _shortName = value;
                CoreRaisePropertyChanged("ShortName");
            }
        }

        /// <summary>
        /// Passes straight through to ShortName, so edits made here also raise the ShortName
        /// notification; XmlIgnore keeps the name from being written to the XML twice.
        /// </summary>
        [XmlIgnore]
        public string EditShortName
        {
            get { return ShortName; }
            set
            {
                ShortName = value;
            }
        }

        [XmlIgnore]
        public string Description
        {
            get
            {
                if (!string.IsNullOrEmpty(ShortName))
                {
                    var templateNameToCheck = string.Empty;
                    if (string.IsNullOrEmpty(templateNameToCheck))
                        return ShortName;
                    else
                        return templateNameToCheck;
                }
                else
                    return ShortName;
            }
        }

        [XmlElement(ElementName = "HiddenFromUser")]
        public bool HiddenFromUser
        {
            get { return _hiddenFromUser; }
            set
            {
                _hiddenFromUser = value;
                CoreRaisePropertyChanged("HiddenFromUser");
            }
        }

        [XmlElement(ElementName = "AdvancedParameter")]
        public bool AdvancedParameter
        {
            get { return _advancedParameter; }
            set
            {
                _advancedParameter = value;
                CoreRaisePropertyChanged("AdvancedParameter");
            }
        }

        [XmlElement(ElementName = "MinValue")]
        public double? MinValue
        {
            get
            {
                return _minValue;
            }
            // Assigning null stores 0, so the getter returns 0 rather than null. The change
            // notification is raised even when the stored value is unchanged.
            set
            {
                if (value == null)
                {
                    _minValue = 0;
                }
                else _minValue = value;
                CoreRaisePropertyChanged("MinValue");
            }
        }

        [XmlElement(ElementName = "MaxValue")]
        public double? MaxValue
        {
            get
            {
                return _maxValue;
            }

            set
            {
                if (value == null)
                {
                    _maxValue = 0;
                }
                else _maxValue = value;
                CoreRaisePropertyChanged("MaxValue");
            }
        }

        [XmlElement(ElementName = "StepSize")]
        public double? StepSize
        {
            get
            {
                return _stepSize;
            }
            set
            {
                if (value == null)
                {
                    _stepSize = 0;
                }
                else _stepSize = value;
                CoreRaisePropertyChanged("StepSize");
            }
        }
        [XmlElement(ElementName = "DefaultValue")]
        public double? DefaultValue
        {
            get { return _defaultValue; }
            // Unlike the bounds, null is kept here as it is and stays visible to readers.
            set
            {
                _defaultValue = value;
                CoreRaisePropertyChanged("DefaultValue");
            }
        }

        [XmlElement(ElementName = "Unit")]
        public string Unit
        {
            get { return _unit; }
            set
            {
                // Only null is replaced with "mm"; an empty string is stored as given.
                _unit = value == null ? "mm" : value;
                CoreRaisePropertyChanged("Unit");
            }
        }

        /// <summary>
        /// Produces a single-line summary of the flags, bounds, step and unit; Id and DefaultValue
        /// are not included.
        /// </summary>
        public override string ToString()
        {
            return $"Shortname: {ShortName} | HiddenFromUser: {HiddenFromUser} | AdvandedParameter: {AdvancedParameter} | MinValue: {MinValue} | MaxValue: {MaxValue} | Stepsize: {StepSize} | Unit: {Unit}";
        }
    }
}
