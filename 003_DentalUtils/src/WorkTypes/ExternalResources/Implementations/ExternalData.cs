/*
 * Stores work-type data, images and image paths as string dictionaries in files under a "WTD"
 * subfolder of the external resource path, caching each decoded file in _resources. Read serves
 * the cache or loads and decodes the file, running async file calls synchronously through
 * AsyncContext.Run and recording failures so they are not retried at once. Get prefers a non-blank
 * value already present in the JSON. Set edits the cached dictionary according to the configured
 * conflict strategy and schedules a deferred Write, which re-encodes that dictionary back to disk.
 */
#region Using Directives

using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.WorkTypes.ExternalResources.Abstracts;
using Dental.Utils.WorkTypes.ExternalResources.Extensions;
using Dental.Utils.WorkTypes.ExternalResources.Interfaces;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.IO;

#endregion Using Directives

namespace Dental.Utils.WorkTypes.ExternalResources.Implementations
{
    internal class ExternalData : ExternalResourceBase, IExternalData
    {
        /// <summary>
        /// Example: filename "X" maps to ExternalResourcePath/WTD/X.
        /// </summary>
        private string GetDataFile(string filename) => Path.Combine(SettingsStoreBase.ExternalResourcePath, $"WTD", filename);

        protected internal override bool Read(string item, out Dictionary<string, string> resources)
        {
            if (_resources.TryGetValue(item, out resources))
            {
                return true;
            }

            // Without an external path nothing can be loaded, so the item reports no resources.
            if (SettingsStoreBase.ExternalResourcePath == null || SkipItemBecauseOfRecentError(item))
            {
                return false;
            }

            try
            {
                var filename = GetDataFile(item);
                // A null result means no file exists; resources then stays null and the method
                // returns false.
                var resourceFile = AsyncContext.Run(() => LTSFile.TryGetFileFromPathAsync(filename));

                if (resourceFile != null)
                {
                    // The decoded dictionary is cached, so later reads of the same item return
                    // without file I/O.
                    _resources[item] = resources = ExternalDataExtension.Decode(item, AsyncContext.Run(() => DataStorage.ReadAsBinaryRawAsync(resourceFile)));
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {
                // Any failure, including a decode error, is recorded so the recent-error check
                // above can skip this item on later calls.
                MarkRecentErrorForItem(item);
            }
#pragma warning restore CA1031 // Do not catch general exception types

            // False when no file was found or loading threw.
            return resources != null;
        }

        /// <summary>
        /// Only what Read returns is persisted, normally the cached dictionary that Set has
        /// modified; an item with no cache entry and no file writes nothing.
        /// </summary>
        protected internal override void Write(string item)
        {
            if (SettingsStoreBase.ExternalResourcePath != null && Read(item, out var resources))
            {
                // Write failures are swallowed, and the in-memory dictionary keeps its changes.
                try
                {
                    // Ensures the WTD subfolder exists before creating the file; OpenIfExists
                    // keeps an existing folder.
                    AsyncContext.Run(async () =>
                    {
                        var folder = await LTSFolder.TryGetFolderFromPathAsync(SettingsStoreBase.ExternalResourcePath);

                        await folder.CreateFolderAsync($"WTD", CreationCollisionOption.OpenIfExists);
                    });

                    var filename = GetDataFile(item);
                    var resourceFile = AsyncContext.Run(() => LTSFile.CreateFileFromPathAsync(filename));

                    if (resourceFile != null)
                    {
                        AsyncContext.Run(() => DataStorage.WriteFileRawAsync(resourceFile, ExternalDataExtension.Encode(item, resources)));
                    }
                }
#pragma warning disable CA1031 // Do not catch general exception types
                catch
                {
                }
#pragma warning restore CA1031 // Do not catch general exception types
            }
        }

        /// <summary>
        /// A non-blank jsonData wins; otherwise the value under resourceKey in the external
        /// dictionary is used, and defaultData when the file or key is missing.
        /// </summary>
        private string Get(string filename, string resourceKey, string item, string jsonData, string defaultData)
        {
            if (!string.IsNullOrWhiteSpace(jsonData))
            {
                return jsonData;
            }
            if (!Read(filename, out var content) || !content.TryGetValue(resourceKey, out var dataValue))
            {
                return defaultData;
            }
            return dataValue;
        }

        /// <summary>
        /// Returns the value to keep in JSON: data unchanged when external saving is off, otherwise
        /// null so the value lives only in the external file.
        /// </summary>
        private string Set(string filename, string resourceKey, string item, string data, string defaultData)
        {
            if (!SettingsStoreBase.SaveUsingExternalResources)
            {
                return data;
            }

            var update = true;
            var empty = string.IsNullOrWhiteSpace(data);

            // A missing or unreadable file starts as a new empty cached dictionary, so the
            // scheduled write can create it.
            if (!Read(filename, out var content))
            {
                _resources[filename] = content = new Dictionary<string, string>();
            }

            // A strategy value not handled below leaves content untouched, but a write is still
            // scheduled because update stays true.
            switch (SettingsStoreBase.ExternalResourceConflictStrategy)
            {
                case SettingsStoreBase.EExternalResourceConflictStrategy.OVERTAKE_ALL_INTERNAL:
                    if (empty)
                    {
                        // Blank data deletes the key, and a write is scheduled only if a key was
                        // actually removed.
                        update = content.Remove(resourceKey);
                    }
                    else if (content.TryGetValue(resourceKey, out var contentData) && contentData == data)
                    {
                        // An identical stored value needs no write.
                        update = false;
                    }
                    else
                    {
                        content[resourceKey] = data;
                    }
                    break;

                case SettingsStoreBase.EExternalResourceConflictStrategy.OVERTAKE_NOT_IN_EXTERNAL:
                    // Only keys the external dictionary lacks are added: existing external values
                    // are never replaced, and blank data is ignored.
                    if (empty || !content.TryAdd(resourceKey, data))
                    {
                        update = false;
                    }
                    break;
            }

            if (update)
            {
                ScheduleWriteResource(filename);
            }

            return null;
        }

        public string GetData(string category, string shortName, string item, string jsonData, string defaultData) => Get(ExternalDataExtension.GetDataName(category, shortName), ExternalDataExtension.GetResourceKey(shortName, item), item, jsonData, defaultData);

        /// <summary>
        /// Each category and shortName pair gets its own image dictionary keyed by the empty
        /// string, so it holds a single image.
        /// </summary>
        public string GetImage(string category, string shortName, string item, string jsonData, string defaultData) => Get(ExternalDataExtension.GetImageName(category, shortName), string.Empty, item, jsonData, defaultData);

        /// <summary>
        /// All image paths share one dictionary, keyed by shortName and item, regardless of
        /// category.
        /// </summary>
        public string GetImagePath(string category, string shortName, string item, string jsonData, string defaultData) => Get(ExternalDataExtension.GetImagePathName(), ExternalDataExtension.GetResourceKey(shortName, item), item, jsonData, defaultData);

        public string SetData(string category, string shortName, string item, string data, string defaultData) => Set(ExternalDataExtension.GetDataName(category, shortName), ExternalDataExtension.GetResourceKey(shortName, item), item, data, defaultData);

        /// <summary>
        /// Non-blank data must be base64 of an image that ConvertToPng accepts; it is stored as
        /// base64 PNG, and other formats throw NotSupportedException. Blank data goes straight to
        /// Set, which removes or ignores it.
        /// </summary>
        public string SetImage(string category, string shortName, string item, string data, string defaultData)
        {
            if (!string.IsNullOrWhiteSpace(data))
            {
                if (!Convert.FromBase64String(data).ConvertToPng(out var outData))
                {
                    throw new NotSupportedException("Image: Filetype no supported!");
                }

                data = Convert.ToBase64String(outData);
            }

            return Set(ExternalDataExtension.GetImageName(category, shortName), string.Empty, item, data, defaultData);
        }

        public string SetImagePath(string category, string shortName, string item, string data, string defaultData) => Set(ExternalDataExtension.GetImagePathName(), ExternalDataExtension.GetResourceKey(shortName, item), item, data, defaultData);
    }
}
