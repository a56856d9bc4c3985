/*
 * Holds one Boolean parameter definition as an XML-serializable object: its name, two visibility
 * flags, an optional default and two requirement flags. The older setters store the value and then
 * pass the property name to CoreRaisePropertyChanged from Editable. Mandatory and
 * RequiredForUplift instead hand the backing field and the new value to the base Set helper.
 * Description and TypeName are computed and marked XmlIgnore, so only the properties carrying
 * XmlElement attributes reach the file.
 */
using System;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{

    /// <summary>
    /// Represents a Boolean flag in the Parameter Table.
    /// </summary>
    public class BooleanField : Editable, IDependentField
    {
        #region members
        private string _shortName = string.Empty;
        private bool _hiddenFromUser = false;
        private bool _advancedParameter = false;
        /// <summary>
        /// Null means no default is defined; BooleanOverrideModelBase.HasDefaultValue tests exactly
        /// this through the global definition.
        /// </summary>
        private bool? _defaultValue = null;
        private bool _mandatory;
        private bool _requiredForUplift;
        #endregion

        #region properties
        /// <summary>
        ///     This isn't persisted. It's a unique Id that used to track this ParameterField
        ///     across versions.
        /// </summary>
        [XmlElement("Id")]
        public Guid Id { get; set; }

        [XmlIgnore]
        public string Description
        {
            get
            {
                // Both branches return ShortName. The local description is always empty, so the
                // inner check takes its first return, and an empty or null ShortName is passed
                // through unchanged.
                if (!string.IsNullOrEmpty(ShortName))
                {
                    // The dictionary no longer supports descriptions in resources
                    var description = string.Empty;
                    if (string.IsNullOrEmpty(description))
                        return ShortName;
                    return description;
                }
                return ShortName;
            }
        }

        [XmlIgnore]
        public string TypeName
        {
            get
            {
                // Reports the runtime type, so a subclass instance would report the subclass name
                // rather than BooleanField.
                return GetType().Name;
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
        public bool? DefaultValue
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

        [XmlElement(ElementName = "Mandatory")]
        public bool Mandatory
        {
            get => _mandatory;
            set
            {
                // Unlike the setters above, both the store and the change notification are left to
                // the base Set helper.
                Set(ref _mandatory, value, "Mandatory");
            }
        }

        [XmlElement( ElementName = "RequiredForUplift" )]
        public bool RequiredForUplift
        {
            get => _requiredForUplift;
            set {
                Set( ref _requiredForUplift, value, "RequiredForUplift" );
            }
        }

        #endregion

        public override string ToString()
        {
            // Mandatory and RequiredForUplift are not included, and a null DefaultValue prints as
            // an empty string.
            return "ShortName: " + ShortName + "  HiddenFromUser: " + HiddenFromUser + "  AdvancedParameter: " + AdvancedParameter + "  DefaultValue: " + DefaultValue;
        }
    }
}
