/*
 * Looks up localized strings in a map from language code to key to text, alongside a map from
 * language Guid to code. String lookups fall back from the requested language to the empty-code
 * entry, then to a caller default, then to a "Missing:" marker.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;


namespace Dental.Utils.Portal
{
    [Obsolete("Collections must be reformulated to be Observerable Collections.")]
    public class Translations : PropertyChangedBase
    {
        private Dictionary<string, Dictionary<string, string>> _dictionary;
        private Dictionary<Guid, string> _stringToGuid;
        public Dictionary<string, Dictionary<string, string>> Dictionary { get => _dictionary; set => Set(ref _dictionary, value); }
        public Dictionary<Guid, string> StringToGuid { get => _stringToGuid; set => Set(ref _stringToGuid, value); }

        public Translations()
        {
            Group = new UIPropertyC<Group>(UID(nameof(Group)), null, false);
        }

        public string Get(string key, Guid langID)
        {
            // The indexer throws if langID is unknown, and unlike the string overload this path
            // applies no fallback, returning null when the key is absent.
            var lang = _stringToGuid[langID];

            return TryGet(key, lang);
        }

        public string Get(string key, string lang = null, string @default = null)
        {
            var ret = TryGet(key, lang);

            if (string.IsNullOrWhiteSpace(ret))
            {
                ret = TryGet(key, string.Empty);
            }
            if (string.IsNullOrWhiteSpace(ret))
            {
                ret = @default;
            }

            if (string.IsNullOrWhiteSpace(ret))
            {
                ret = "Missing:" + key;
            }

            return ret;
        }

        private string TryGet(string key, string lang)
        {
            // Any exception, such as an unset map or a null key, yields null.
            try
            {
                string ret = null;

                // Language and key are lowercased, so stored keys must be lowercase to match; a
                // null lang selects the empty-code entry.
                if (_dictionary.TryGetValue(lang?.ToLowerInvariant() ?? string.Empty, out var dict))
                {
                    dict.TryGetValue(key.ToLowerInvariant(), out ret);
                }
                return ret;
            }
            catch
            {
                //Dictionary not initialized yet.
                return null;
            }
        }

        public List<string> GetLanguageList()
        {
            // Returns null if the map is unset; the empty-code fallback entry is excluded from the
            // list.
            return _dictionary?.Where(w => w.Key != string.Empty).Select(s => s.Key).ToList();
        }

        public List<Guid> GetLanguageIdList()
        {
            return _stringToGuid?.Where(w => w.Key != Guid.Empty).Select(s => s.Key).ToList();
        }

        protected override bool CopyFieldsTo(IPropertyChanged dst)
        {
            var ret = base.CopyFieldsTo(dst);
            if (dst is Translations translations)
            {
                translations._dictionary.Clear();
                foreach (KeyValuePair<string, Dictionary<string, string>> note in _dictionary)
                {
                    // Inner dictionaries are added by reference, so source and destination share
                    // the same per-language maps afterward.
                    translations._dictionary.Add(note.Key, note.Value);
                }
                translations._stringToGuid.Clear();
                foreach (var note in _stringToGuid)
                {
                    translations._stringToGuid.Add(note.Key, note.Value);
                }

                ret = true;
            }
            return ret;
        }

        [JsonProperty]
        public UIPropertyC<Group> Group { get; }
    }
}
