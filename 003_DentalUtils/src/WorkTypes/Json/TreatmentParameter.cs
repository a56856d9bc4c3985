/*
 * Models a configuration parameter with a list of Choice values and optional defaults for
 * single-jaw and both-jaws use. Each default is held twice: as a serialized Guid and as the
 * resolved Choice object. Setting either side updates the other's backing field and raises change
 * notification for it. Resolution looks the Guid up in Values when the Guid is set, so Values has
 * to be in place first. Assigning Values later does not re-resolve the objects.
 */
using Dental.Utils.MVVM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dental.Utils.WorkTypes.Json
{
    /// <summary>
    /// Guid properties are the persisted form; the *Object properties are the bound, resolved form.
    /// </summary>
    public class TreatmentParameter : ConfigObject<string>
    {
        #region StorageMembers
        private bool _enabledOnBothJaws = false;
        /// <summary>
        /// Persisted Guid of the default Choice; it is paired with _defaultValueObject.
        /// </summary>
        private Guid? _defaultValue;
        private Guid? _defaultValueOnBothJaws;
        /// <summary>
        /// Resolved Choice for _defaultValue; it is null when no entry of Values has that Id.
        /// </summary>
        private Choice _defaultValueObject;
        private Choice _defaultValueOnBothJawsObject;
        #endregion

        public TreatmentParameter() { }

        /// <summary>
        /// Values is assigned before the defaults so their setters resolve against the copied list.
        /// </summary>
        public TreatmentParameter(TreatmentParameter source) : base(source)
        {
            Values = source.Values;
            EnabledOnBothJaws = source.EnabledOnBothJaws;
            DefaultValue = source.DefaultValue;
            DefaultValueOnBothJaws = source.DefaultValueOnBothJaws;
        }

        #region SerializedProperties

        [JsonProperty]
        public List<Choice> Values
        {
            get { return _values; }
            set { Set(ref _values, value); }
        }
        private List<Choice> _values = new List<Choice>();
        [JsonProperty]
        public bool EnabledOnBothJaws
        {
            get { return _enabledOnBothJaws; }
            set { Set(ref _enabledOnBothJaws, value); }
        }
        /// <summary>
        /// Resolves the Guid to the first Choice in Values with the same Id. If none matches, the
        /// object becomes null while the Guid is kept. DefaultValueObject listeners are notified in
        /// every case.
        /// </summary>
        [JsonProperty]
        public Guid? DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                Set(ref _defaultValue, value);
                // A null Guid or a null Values list clears the resolved object.
                if (Values != null && _defaultValue != null)
                {
                    var obj = Values.FirstOrDefault(x => x.Id == _defaultValue.Value);
                    _defaultValueObject = obj;
                }
                else
                {
                    _defaultValueObject = null;
                }

                CoreRaisePropertyChanged(nameof(DefaultValueObject));
            }
        }
        /// <summary>
        /// Mirror of DefaultValue for the both-jaws default, with the same Id lookup in Values.
        /// </summary>
        [JsonProperty]
        public Guid? DefaultValueOnBothJaws
        {
            get { return _defaultValueOnBothJaws; }
            set
            {
                Set(ref _defaultValueOnBothJaws, value);
                if (Values != null && _defaultValueOnBothJaws != null)
                {
                    var obj = Values.FirstOrDefault(x => x.Id == _defaultValueOnBothJaws.Value);
                    _defaultValueOnBothJawsObject = obj;
                }
                else
                {
                    _defaultValueOnBothJawsObject = null;
                }

                CoreRaisePropertyChanged(nameof(DefaultValueOnBothJawsObject));
            }
        }

        #endregion
        #region Additional properties

        /// <summary>
        /// Writes the Guid backing field directly, so DefaultValue's lookup does not run again,
        /// then notifies DefaultValue listeners.
        /// </summary>
        [JsonIgnore]
        public Choice DefaultValueObject
        {
            get { return _defaultValueObject; }
            set
            {
                Set(ref _defaultValueObject, value);
                if (_defaultValueObject == null)
                {
                    _defaultValue = null;
                }
                else
                {
                    _defaultValue = _defaultValueObject.Id;
                }
                CoreRaisePropertyChanged(nameof(DefaultValue));
            }
        }
        /// <summary>
        /// Mirror of DefaultValueObject for the both-jaws default.
        /// </summary>
        [JsonIgnore]
        public Choice DefaultValueOnBothJawsObject
        {
            get { return _defaultValueOnBothJawsObject; }
            set
            {
                Set(ref _defaultValueOnBothJawsObject, value);
                if (_defaultValueOnBothJawsObject != null)
                {
                    _defaultValueOnBothJaws = _defaultValueOnBothJawsObject.Id;
                }
                else
                {
                    _defaultValueOnBothJaws = null;
                }

                CoreRaisePropertyChanged(nameof(DefaultValueOnBothJaws));
            }
        }

        /// <summary>
        /// Runtime link back to the owning Configuration; it is not serialized.
        /// </summary>
        [JsonIgnore]
        /// <summary> helper to be able to link back to the configuration during bindingding and addding to the overrule manager. This should be set in the constructor that reads the Json to a TreatmentParameter subclass </summary>
        public Configuration Configuration { get; set; }


        #endregion
        #region ConfigObject Members
        /// <summary>
        /// Only requires a non-empty ShortName.
        /// </summary>
        public override bool IsReadyForSave
        {
            get
            {
                return (!string.IsNullOrEmpty(ShortName));
            }
        }

        /// <summary>
        /// Only applies to a TreatmentParameter destination. Values is set before the defaults so
        /// they resolve against it.
        /// </summary>
        public override void CopyTo(ConfigObject<string> destination)
        {
            base.CopyTo(destination);
            if (destination is TreatmentParameter obj)
            {
                obj.Values = Values;
                obj.DefaultValue = DefaultValue;
                obj.EnabledOnBothJaws = EnabledOnBothJaws;
                obj.DefaultValueOnBothJaws = DefaultValueOnBothJaws;
            }
        }
        /// <summary>
        /// Clears Values first, then both defaults, so their resolved objects end up null.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Values = new List<Choice>();
            DefaultValue = null;
            DefaultValueOnBothJaws = null;
            EnabledOnBothJaws = false;
        }

        #endregion


    }

}
