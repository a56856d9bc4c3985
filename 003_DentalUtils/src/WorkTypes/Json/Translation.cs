/*
 * Holds a language-keyed text value with change notification, where only LanguageKey and Value are
 * written to JSON. DefaultValue, ShortName and GroupShortName are runtime-only context.
 */
using Dental.Utils.MVVM;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json
{
    public class Translation : PropertyChangedBase
    {
        #region StorageMembers
        private string _languageKey = string.Empty;
        private string _value = string.Empty;
        private string _defaultValue = string.Empty;
        private string _shortName = string.Empty;
        #endregion

        public Translation() { }
        /// <summary>
        /// Copies only the two serialized properties; use CopyTo to carry the runtime-only ones
        /// too.
        /// </summary>
        public Translation(Translation source)
        {
            LanguageKey = source.LanguageKey;
            Value = source.Value;
        }

        #region Serialized Properties

        [JsonProperty()]
        public string LanguageKey
        {
            get { return _languageKey; }
            set { Set(ref _languageKey, value); }
        }

        [JsonProperty()]
        public string Value 
        { 
            get { return _value; }
            set { Set(ref _value, value); }
        }
        #endregion
        /// <summary>
        /// Not serialized; it is filled in at runtime.
        /// </summary>
        [JsonIgnore()]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { Set(ref _defaultValue, value); }
        }
        [JsonIgnore()]
        public string ShortName
        {
            get { return _shortName; }
            // Assigns the field directly rather than through Set, unlike the other backed
            // properties.
            set { _shortName = value; }
        }
        [JsonIgnore()]
        public string GroupShortName { get; set; }

        /// <summary>
        /// Copies all five properties, including the ones excluded from JSON.
        /// </summary>
        public void CopyTo(Translation target)
        {
            target.LanguageKey = LanguageKey;
            target.Value = Value;
            target.DefaultValue = DefaultValue;
            target.ShortName = ShortName;
            target.GroupShortName = GroupShortName;
        }
    }

}
