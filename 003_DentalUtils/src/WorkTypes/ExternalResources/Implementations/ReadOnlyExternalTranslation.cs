/*
 * Reads display names and translations from the application's packaged string resources through
 * the Windows resource map, under AppResources/StringsWTD/ followed by the category and short name
 * key. Each language is one candidate of a named resource, told apart by its Language qualifier.
 * Nothing is written: the setters return a value they were given.
 */
using Dental.Utils.WorkTypes.ExternalResources.Extensions;
using Dental.Utils.WorkTypes.ExternalResources.Interfaces;
using Dental.Utils.WorkTypes.Json;
using System.Collections.Generic;
using Windows.ApplicationModel.Resources.Core;

namespace Dental.Utils.WorkTypes.ExternalResources.Implementations
{
    internal class ReadOnlyExternalTranslation : IExternalTranslation
    {
        private string GetTranslationKey(string category, string shortName)
        {
            return $"AppResources/StringsWTD/{ExternalTranslationExtension.GetKey(category, shortName)}";
        }

        public string GetDisplayName(string category, string shortName, string displayNameJson, string defaultData)
        {
            if (!string.IsNullOrWhiteSpace(displayNameJson))
            {
                return displayNameJson;
            }

            if (!ResourceManager.Current.MainResourceMap.TryGetValue(this.GetTranslationKey(category, shortName), out NamedResource resource))
            {
                // Returns defaultData when the key is absent, as when it
                // exists without an en-US candidate.
                return defaultData;
            }

            // Picks the first candidate whose normalized Language qualifier is en-US.
            foreach (ResourceCandidate candidate in resource.Candidates)
            {
                if (candidate.GetQualifierValue("Language").NormalizeLanguageKey() == "en-US")
                {
                    return candidate.ValueAsString;
                }
            }

            return defaultData;
        }

        public string SetDisplayName(string category, string shortName, string displayName, string defaultData)
        {
            return defaultData;
        }

        /// <summary>
        /// An unknown key gives an empty list rather than null.
        /// </summary>
        public List<Translation> GetTranslations(string category, string shortName)
        {
            if (!ResourceManager.Current.MainResourceMap.TryGetValue(this.GetTranslationKey(category, shortName), out NamedResource resource))
            {
                return new List<Translation>();
            }

            var result = new List<Translation>();
            foreach (ResourceCandidate candidate in resource.Candidates)
            {
                string languageKey = candidate.GetQualifierValue("Language");
                // Candidates without a Language qualifier are skipped; the rest come back with
                // normalized keys.
                if (!string.IsNullOrWhiteSpace(languageKey))
                {
                    result.Add(new Translation()
                    {
                        LanguageKey = languageKey.NormalizeLanguageKey(),
                        Value = candidate.ValueAsString
                    });
                }
            }

            return result;
        }

        public List<Translation> SetTranslations(string category, string shortName, List<Translation> translations, List<Translation> translationJson)
        {
            // Returns the JSON translations, not the ones passed in.
            return translationJson;
        }
    }
}
