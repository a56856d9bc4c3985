/*
 * Wraps another IExternalTranslation, passing every call through while also recording, per
 * normalized language, each translation handed to SetTranslations. ExportTranslations returns a
 * copy of these recorded entries, ignoring the dirty flag and the inner object's own export, so it
 * reports what callers set whether or not the inner object saved it.
 */
using Dental.Utils.WorkTypes.ExternalResources.Extensions;
using Dental.Utils.WorkTypes.ExternalResources.Interfaces;
using Dental.Utils.WorkTypes.Json;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.WorkTypes.ExternalResources.Implementations
{
    internal class ExternalTranslationInterceptor : IExternalTranslation, IExportableTranslation
    {
        private IExternalTranslation _instance;
        /// <summary>
        /// Language key to a table of resource key to value; grows for the object's lifetime and is
        /// never cleared by export.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _translations;

        public ExternalTranslationInterceptor(IExternalTranslation instance)
        {
            this._instance = instance;
            this._translations = new Dictionary<string, Dictionary<string, string>>();
        }

        public string GetDisplayName(string category, string shortName, string displayNameJson, string defaultData)
        {
            return this._instance.GetDisplayName(category, shortName, displayNameJson, defaultData);
        }

        public string SetDisplayName(string category, string shortname, string displayName, string defaultData)
        {
            return this._instance.SetDisplayName(category, shortname, displayName, defaultData);
        }

        public List<Translation> GetTranslations(string category, string shortName)
        {
            return this._instance.GetTranslations(category, shortName);
        }

        public List<Translation> SetTranslations(string category, string shortName, List<Translation> translations, List<Translation> translationsJson)
        {
            // translations is enumerated before forwarding, so it must not be null here.
            foreach (var translation in translations)
            {
                string languageKey = translation.LanguageKey.NormalizeLanguageKey();
                string key = ExternalTranslationExtension.GetKey(category, shortName);

                if (!this._translations.TryGetValue(languageKey, out var resource))
                {
                    this._translations[languageKey] = resource = new Dictionary<string, string>();
                }

                // A blank value removes the key and anything else overwrites it, with no conflict
                // strategy applied.
                if (string.IsNullOrWhiteSpace(translation.Value))
                {
                    resource.Remove(key);
                }
                else
                {
                    resource[key] = translation.Value;
                }
            }

            return this._instance.SetTranslations(category, shortName, translations, translationsJson);
        }

        public Dictionary<string, Dictionary<string, string>> ExportTranslations(bool dirty)
        {
            // Deep copy, so callers cannot change the recorded tables.
            return this._translations.ToDictionary(x => x.Key, x => x.Value.ToDictionary(y => y.Key, y => y.Value));
        }
    }
}
