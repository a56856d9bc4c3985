/*
 * Represents a configuration entry with an id, short name, typed value, display name and
 * per-language translations, and raises change notifications through the Set and
 * CoreRaisePropertyChanged helpers of PropertyChangedBase. For JSON, DisplayNameJson and
 * TranslationsJson are the members that get serialized. Their backing fields keep what was read,
 * and their getters pass the live values through the external translation handler before writing.
 * The DisplayName and Translations getters are lazy: on first read they combine the deserialized
 * data with what the external handler returns for this runtime type name and short name, so
 * ShortName should be set before either is first read. DisplayNameMUL picks the text shown for the
 * current settings language.
 */
using Dental.Utils.MVVM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.WorkTypes.Json
{
    public class ConfigObject<T> : PropertyChangedBase, IConfigObject
    {
        /// <summary>
        /// Protected, so derived types can assign the value directly, which skips the notifications
        /// raised by the Value setter.
        /// </summary>
        protected T _value;
        Guid _id = Guid.Empty;
        string _shortName = string.Empty;
        /// <summary>
        /// Null means the display name is not resolved yet and the DisplayName getter looks it up
        /// on the next read; an empty string counts as already set.
        /// </summary>
        string _displayName = null;
        string _displayNameJson = string.Empty;
        /// <summary>
        /// Null means the merged list has not been built yet; _translationsJson holds the raw
        /// deserialized entries and is kept non-null by its setter, Reset and CopyTo.
        /// </summary>
        List<Translation> _translations = null;
        List<Translation> _translationsJson = new List<Translation>();

        public ConfigObject()
        {
        }

        /// <summary>
        /// Copies the display name through the getter, so an unset source display name is resolved
        /// from the external translations before it is copied; translations are cloned into this
        /// new instance's list, so the lazy Translations getter does not add external ones again.
        /// </summary>
        public ConfigObject(ConfigObject<T> source)
        {
            Id = source.Id;
            ShortName = source.ShortName;
            DisplayName = source.DisplayName;
            Value = source.Value;
            Translations = source.Translations.Select(x => new Translation(x)).ToList();
        }

        [JsonProperty]
        public virtual Guid Id
        { 
            get { return _id; } 
            set { Set(ref _id, value); }
        }

        [JsonProperty]
        public virtual string ShortName 
        { 
            get { return _shortName; } 
            set 
            { 
                Set(ref _shortName, value);
                // IsReadyForSave depends on ShortName and Value, so listeners are told it may have
                // changed.
                CoreRaisePropertyChanged(nameof(IsReadyForSave));
            }
        }

        [JsonProperty]
        public virtual T Value 
        { 
            get { return _value; } 
            set 
            { 
                Set(ref _value, value);
                CoreRaisePropertyChanged(nameof(IsReadyForSave));
            }
        }

        /// <summary>
        /// Replace makes the deserializer assign through the setter, which only stores the raw text
        /// that was read; the getter's result is what gets written.
        /// </summary>
        [JsonProperty("DisplayName", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public string DisplayNameJson
        {
            get
            {
                // Reading DisplayName here can trigger its lazy lookup; the handler receives the
                // type name, short name, resolved name and raw text, and its return value is
                // serialized.
                return ExternalResources.ExternalResourceHandler.Translations.SetDisplayName(GetType().Name, ShortName, DisplayName, _displayNameJson);
            }

            set
            {
                _displayNameJson = value;
            }
        }

        [JsonIgnore]
        public virtual string DisplayName
        { 
            get 
            { 
                // Only a null field triggers the lookup, so the result is cached; assigning null
                // through the setter makes the next read resolve again.
                if (_displayName == null)
                {
                    _displayName = ExternalResources.ExternalResourceHandler.Translations.GetDisplayName(GetType().Name, ShortName, _displayNameJson);
                }

                return _displayName; 
            } 
            set 
            { 
                Set(ref _displayName, value);
                // DisplayNameMUL falls back to DisplayName, so its listeners are notified too.
                CoreRaisePropertyChanged(nameof(DisplayNameMUL));
            }
        }

        /// <summary>
        /// Private but still serialized because of the attribute; Replace makes the deserializer
        /// assign a new list instead of adding to the list returned by the getter.
        /// </summary>
        [JsonProperty("Translations", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        List<Translation> TranslationsJson
        {
            get
            {
                return ExternalResources.ExternalResourceHandler.Translations.SetTranslations(GetType().Name, ShortName, Translations, _translationsJson);
            }

            set
            {
                // A null from JSON becomes an empty list, so the Translations getter can call
                // ToList on it.
                if (value != null)
                {
                    _translationsJson = value;
                }
                else
                {
                    _translationsJson = new List<Translation>();
                }
            }
        }

        [JsonIgnore]
        public List<Translation> Translations
        {
            get
            {
                if (_translations == null)
                {
                    // Copying keeps the added external entries out of _translationsJson.
                    _translations = _translationsJson.ToList();

                    var translationsFromRRH = ExternalResources.ExternalResourceHandler.Translations.GetTranslations(GetType().Name, ShortName);

                    if (translationsFromRRH != null)
                    {
                        foreach (var translation in translationsFromRRH)
                        {
                            // Deserialized entries win over external ones with the same key: if
                            // JSON has "de" and the handler returns "de" and "fr", the list holds
                            // the JSON "de" plus the external "fr".
                            if (!_translations.Any(x => x.LanguageKey == translation.LanguageKey))
                            {
                                _translations.Add(translation);
                            }
                        }
                    }
                }

                return _translations;
            }
            set
            {
                // Assigning null drops the merged list, so the next read rebuilds it from
                // _translationsJson and the handler.
                Set(ref _translations, value);
            }
        }

        [JsonIgnore]
        public string DisplayNameMUL
        {
            get
            {
                string displayName = string.Empty;

                // English uses DisplayName directly; any other language first looks for an entry
                // whose LanguageKey equals the setting, and an entry with an empty Value falls
                // back to DisplayName.
                if (SettingsStoreBase.Language != "en")
                {
                    Translation? translation = Translations?.FirstOrDefault(x => x.LanguageKey == SettingsStoreBase.Language);

                    if (translation == null)
                    {
                        if (string.IsNullOrEmpty(DisplayName))
                        {
                            displayName = "No translation: " + ShortName;
                        }
                        else
                        {
                            displayName = DisplayName;
                        }
                    }
                    else
                    {
                        displayName = string.IsNullOrEmpty(translation.Value) ? DisplayName : translation.Value;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(DisplayName))
                    {
                        displayName = "No translation: " + ShortName;
                    }
                    else
                    {
                        displayName = DisplayName;
                    }
                }

                return displayName;
            }
        }

        [JsonIgnore]
        public string FullName
        {
            get
            {
                string? fullName = string.Empty;

                if (string.IsNullOrEmpty(DisplayName))
                {
                    fullName = "No translation: " + ShortName;
                }
                else
                {
                    // For example, DisplayName "Crown" and ShortName "CR" give "Crown (CR)".
                    fullName = DisplayName + " (" + ShortName + ")";
                }

                return fullName;
            }
        }

        [JsonIgnore]
        public virtual bool IsReadyForSave
        {
            get
            {
                // When T is a non-nullable value type, Value != null is always true, so only
                // ShortName decides.
                return !string.IsNullOrEmpty(ShortName) && Value != null;
            }
        }

        /// <summary>
        /// The destination's translations are rebuilt on its next read from clones of this object's
        /// merged list plus its own external lookup.
        /// </summary>
        public virtual void CopyTo(ConfigObject<T> destination)
        {
            if (destination != null)
            {
                destination.Id = Id;
                destination.ShortName = ShortName;
                destination.DisplayName = DisplayName;
                destination.Value = Value;

                List<Translation> sourceTranslations = (Translations == null) ? Translations : new List<Translation>(Translations);   // Simple deep clone

                // Setting null forces the destination to rebuild its merged list from the
                // _translationsJson filled below.
                destination.Translations = null;
                destination._translationsJson = new List<Translation>();

                if (sourceTranslations != null)
                {
                    destination._translationsJson.AddRange(sourceTranslations.Select(x => new Translation(x)));
                }
            }
        }

        public virtual void AddOrChangeTranslation(Translation translation, bool overrideDefaultDisplayName = false)
        {
            if (translation != null)
            {
                // An entry without a language key targets the default name: its Value is used only
                // when overrideDefaultDisplayName is set and Value is non-empty, otherwise
                // DefaultValue is used.
                if (string.IsNullOrEmpty(translation.LanguageKey))
                {
                    if (overrideDefaultDisplayName && !string.IsNullOrEmpty(translation.Value))
                    {
                        DisplayName = translation.Value;
                    }
                    else
                    {
                        DisplayName = translation.DefaultValue;
                    }
                }
                else
                {
                    Translation? existTranslation = Translations.FirstOrDefault(x => x.LanguageKey == translation.LanguageKey);

                    if (existTranslation != null)
                    {
                        // Only Value is updated on an existing entry; a new key stores a copy, so
                        // later edits to the caller's object do not reach this list.
                        existTranslation.Value = translation.Value;
                    }
                    else
                    {
                        Translations.Add(new Translation(translation));
                    }

                    // DisplayName is reassigned from DefaultValue for keyed entries too.
                    DisplayName = translation.DefaultValue;
                }
            }
        }

        public virtual void RemoveTranslation(Translation translation)
        {
            // Matches on LanguageKey alone and removes only the first match; the argument is
            // dereferenced, so it must be non-null.
            Translation existTranslation = Translations.FirstOrDefault(x => x.LanguageKey == translation.LanguageKey);

            if (existTranslation != null)
            {
                Translations.Remove(existTranslation);
            }
        }

        /// <summary>
        /// Returns a copy, so editing it leaves the stored list unchanged; DefaultValue and
        /// ShortName are always overwritten with this object's current values.
        /// </summary>
        public Translation GetTranslation(string languageKey)
        {
            Translation translation = null;

            Translation existTranslation = Translations.FirstOrDefault(x => x.LanguageKey == languageKey);

            if (existTranslation != null)
            {
                translation = new Translation(existTranslation);
            }
            else
            {
                translation = new Translation();

                // "EN" or "En" is normalized to "en"; any other key, including null, is kept as
                // given.
                if (languageKey?.ToLower() != "en")
                {
                    translation.LanguageKey = languageKey;
                }
                else
                {
                    translation.LanguageKey = "en";
                }
            }

            translation.DefaultValue = DisplayName;
            translation.ShortName = ShortName;

            return translation;
        }

        /// <summary>
        /// DisplayName is set to empty rather than null, so the next read does not consult the
        /// handler; Translations, however, is rebuilt from external entries only.
        /// </summary>
        public virtual void Reset()
        {
            Id = Guid.Empty;
            ShortName = string.Empty;
            DisplayName = string.Empty;
            Value = default(T);
            _translations = null;
            _translationsJson.Clear();
        }

        /// <summary>
        /// Uses default string equality, so the comparison is case-sensitive; a null source gives
        /// false.
        /// </summary>
        public bool CheckForDuplicateShortName(IEnumerable<string>? checkSource)
        {
            if (checkSource != null)
            {
                return checkSource.Contains(ShortName);
            }

            return false;
        }

        public override string? ToString()
        {
            return DisplayNameMUL;
        }

        /// <summary>
        /// Equality rests on Id alone, so two objects with Guid.Empty ids compare equal; other
        /// types go to base.Equals.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is ConfigObject<T>)
            {
                var otherCo = obj as ConfigObject<T>;
                if (otherCo == null)
                {
                    return base.Equals(obj);
                }

                else
                {
                    return otherCo.Id == this.Id;
                }
            }
            
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
