/*
 * Keeps per-language string tables for display names and translations, cached in the base class's
 * _resources and backed by one StringsWTD.resw file per language folder under the external
 * resource path's Strings folder. Getters go through Read, which loads a language once and caches
 * it; SetTranslation edits the cached table under the configured conflict strategy, and callers
 * then schedule a write for each changed language. Scheduled languages are also recorded so
 * ExportTranslations can return just what changed since the last export.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.WorkTypes.ExternalResources.Abstracts;
using Dental.Utils.WorkTypes.ExternalResources.Extensions;
using Dental.Utils.WorkTypes.ExternalResources.Interfaces;
using Dental.Utils.WorkTypes.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.Storage.Streams;

namespace Dental.Utils.WorkTypes.ExternalResources.Implementations
{
    internal class ExternalTranslation : ExternalResourceBase, IExternalTranslation, IExportableTranslation
    {
        /// <summary>
        /// Lazily filled set of language folder names; stays null until a listing succeeds.
        /// </summary>
        private HashSet<string> _languageKeys;

        /// <summary>
        /// Languages scheduled for writing since the last ExportTranslations call, which clears it.
        /// </summary>
        private HashSet<string> _resourceWasUpdated;

        public ExternalTranslation()
            : base()
        {
            this._resourceWasUpdated = new HashSet<string>();
        }

        private string GetTranslationFile(string languageKey)
        {
            return Path.Combine(SettingsStoreBase.ExternalResourcePath, "Strings", languageKey.NormalizeLanguageKey(), "StringsWTD.resw");
        }

        private HashSet<string> GetLanguageKeys()
        {
            // A failed listing leaves the field null so the next call retries, while a missing
            // Strings folder caches an empty set.
            if (this._languageKeys == null && !(SettingsStoreBase.ExternalResourcePath is null))
            {
                try
                {
                    LTSFolder resourceFolder = AsyncContext.Run(() => LTSFolder.TryGetFolderFromPathAsync(Path.Combine(SettingsStoreBase.ExternalResourcePath, "Strings")));

                    if (resourceFolder is null)
                    {
                        return this._languageKeys = new HashSet<string>();
                    }

                    this._languageKeys = AsyncContext.Run(() => resourceFolder.GetFoldersAsync()).Select(x => x.Name).ToHashSet();
                }
                catch { }
            }

            return this._languageKeys;
        }

        /// <summary>
        /// Returns a cached table at once; otherwise reads from disk unless the path is unset or
        /// the language failed recently. A missing file returns false without marking an error, so
        /// it is checked again next time, while a read or parse exception marks the language.
        /// </summary>
        protected internal override bool Read(string languageKey, out Dictionary<string, string> resources)
        {
            languageKey = languageKey.NormalizeLanguageKey();

            if (this._resources.TryGetValue(languageKey, out resources))
            {
                return true;
            }
            else if (SettingsStoreBase.ExternalResourcePath is null || this.SkipItemBecauseOfRecentError(languageKey))
            {
                return false;
            }

            try
            {
                LTSFile resourceFile = AsyncContext.Run(() => LTSFile.TryGetFileFromPathAsync(this.GetTranslationFile(languageKey)));
                if (resourceFile is null)
                {
                    return false;
                }

                this._resources[languageKey] = resources = AsyncContext.Run(() => resourceFile.ReadAsTextRawAsync(UnicodeEncoding.Utf8)).ReadResources();
            }
            catch
            {
                this.MarkRecentErrorForItem(languageKey);
            }

            // After the catch, resources is still null from the failed cache lookup, so the result
            // is false.
            return resources is not null;
        }

        /// <summary>
        /// Writes whatever Read returns, cached or reread from disk, so a language with neither
        /// cached nor file content writes nothing.
        /// </summary>
        protected internal override void Write(string languageKey)
        {
            languageKey = languageKey.NormalizeLanguageKey();

            if (SettingsStoreBase.ExternalResourcePath is null || !this.Read(languageKey, out Dictionary<string, string> resources))
            {
                return;
            }

            try
            {
                // Creates Strings and the language folder if missing before the file is created;
                // any failure in this chain or in the write is silently dropped.
                AsyncContext.Run(async () => await (await (await LTSFolder.TryGetFolderFromPathAsync(SettingsStoreBase.ExternalResourcePath)).CreateFolderAsync("Strings", CreationCollisionOption.OpenIfExists)).CreateFolderAsync(languageKey, CreationCollisionOption.OpenIfExists));

                LTSFile resourceFile = AsyncContext.Run(() => LTSFile.CreateFileFromPathAsync(this.GetTranslationFile(languageKey)));
                if (!(resourceFile is null))
                {
                    AsyncContext.Run(() => resourceFile.WriteFileAsync(resources.WriteResources(), UnicodeEncoding.Utf8));
                }
            }
            catch { }
        }

        protected override void ScheduleWriteResource(string item)
        {
            base.ScheduleWriteResource(item);
            this._resourceWasUpdated.Add(item);
        }

        private Translation GetTranslation(string category, string shortName, string languageKey)
        {
            languageKey = languageKey.NormalizeLanguageKey();

            if (!this.Read(languageKey, out Dictionary<string, string> resources) || !resources.TryGetValue(ExternalTranslationExtension.GetKey(category, shortName), out string translation))
            {
                return null;
            }

            return new Translation()
            {
                LanguageKey = languageKey,
                Value = translation
            };
        }

        /// <summary>
        /// Returns true only when the cached table changed, which tells callers to schedule a
        /// write.
        /// </summary>
        private bool SetTranslation(string category, string shortName, Translation translation)
        {
            if (translation is null)
            {
                return false;
            }

            string languageKey = translation.LanguageKey.NormalizeLanguageKey();
            string key = ExternalTranslationExtension.GetKey(category, shortName);
            bool delete = string.IsNullOrWhiteSpace(translation.Value);

            if (!this.Read(languageKey, out Dictionary<string, string> resources))
            {
                // An unreadable language starts as an empty cached table, even when the strategy
                // then changes nothing.
                this._resources[languageKey] = resources = new Dictionary<string, string>();
                // GetLanguageKeys can return null, in which case the language is not added to the
                // known keys.
                this.GetLanguageKeys()?.Add(languageKey);
            }

            switch (SettingsStoreBase.ExternalResourceConflictStrategy)
            {
                // Overrides existing values: blank removes, an identical value reports no change,
                // anything else overwrites; existing "Crown" set to "Crown" returns false, set to
                // "Bridge" returns true.
                case SettingsStoreBase.EExternalResourceConflictStrategy.OVERTAKE_ALL_INTERNAL:
                    if (delete)
                    {
                        return resources.Remove(key);
                    }

                    if (resources.TryGetValue(key, out string value) && value == translation.Value)
                    {
                        return false;
                    }

                    resources[key] = translation.Value;

                    return true;
                // Only fills gaps: a key already present is never overwritten and a blank value
                // never deletes.
                case SettingsStoreBase.EExternalResourceConflictStrategy.OVERTAKE_NOT_IN_EXTERNAL:
                    return !delete && resources.TryAdd(key, translation.Value);
                default:
                    return false;
            }
        }

        public string GetDisplayName(string category, string shortName, string displayNameJson, string defaultValue)
        {
            // A non-blank JSON value wins over the external en-US entry, which wins over
            // defaultValue.
            if (!string.IsNullOrWhiteSpace(displayNameJson))
            {
                return displayNameJson;
            }

            return this.GetTranslation(category, shortName, "en-US")?.Value ?? defaultValue;
        }

        public string SetDisplayName(string category, string shortName, string displayName, string defaultData)
        {
            if (!SettingsStoreBase.SaveUsingExternalResources)
            {
                return displayName;
            }

            // Returns null once the en-US table changed and a write was scheduled; if nothing
            // changed, as with an identical value, the display name comes back.
            if (this.SetTranslation(category, shortName, new Translation() { LanguageKey = "en-US", Value = displayName }))
            {
                this.ScheduleWriteResource("en-US");
                return null;
            }

            return displayName;
        }

        public List<Translation> GetTranslations(string category, string shortName)
        {
            var languageKeys = this.GetLanguageKeys();
            // Only languages already known from folders or added by SetTranslation are searched;
            // ones without this key are dropped.
            return languageKeys is null || languageKeys.Count == 0 ? new List<Translation>() : languageKeys.Select(x => this.GetTranslation(category, shortName, x)).Where(x => x is not null).ToList();
        }

        public List<Translation> SetTranslations(string category, string shortName, List<Translation> translations, List<Translation> translationsJson)
        {
            if (!SettingsStoreBase.SaveUsingExternalResources || translations is null)
            {
                return translations;
            }

            // Each translation is applied once as the foreach drives the Where; grouping by
            // normalized key schedules each changed language only once even when several entries
            // share it.
            foreach (string languageKey in translations.Where(x => this.SetTranslation(category, shortName, x)).GroupBy(x => x.LanguageKey.NormalizeLanguageKey()).Select(x => x.Key))
            {
                this.ScheduleWriteResource(languageKey);
            }

            // Null is returned whenever saving is on and a list was given, whether or not anything
            // changed.
            return null;
        }

        public Dictionary<string, Dictionary<string, string>> ExportTranslations(bool dirty = true)
        {
            try
            {
                // Non-dirty mode copies every cached language, not only changed ones.
                if (!dirty)
                {
                    return this._resources.ToDictionary(x => x.Key, x => x.Value.ToDictionary(y => y.Key, y => y.Value));
                }

                var result = new Dictionary<string, Dictionary<string, string>>();

                // Dirty mode copies only languages scheduled since the last export; after
                // scheduling en-US and de-DE, one export returns both and the next returns none.
                foreach (var languageKey in this._resourceWasUpdated)
                {
                    if (this.Read(languageKey, out var resources))
                    {
                        result.Add(languageKey, resources.ToDictionary(x => x.Key, x => x.Value));
                    }
                }

                return result;
            }
            finally
            {
                // Cleared in both modes, even if copying throws.
                this._resourceWasUpdated.Clear();
            }
        }
    }
}
