/*
 * Serves data, image and image-path values from the built-in resources, read-only. Each getter
 * maps its arguments to an item name and a key inside that item; Read loads the item through
 * Resources.GetResourceAsBytes, decodes it by extension with ExternalDataExtension.Decode and
 * caches it in the base class. The setters store nothing and return the given default.
 */
using Dental.Utils.Core;
using Dental.Utils.WorkTypes.ExternalResources.Abstracts;
using Dental.Utils.WorkTypes.ExternalResources.Extensions;
using Dental.Utils.WorkTypes.ExternalResources.Interfaces;
using System.Collections.Generic;

namespace Dental.Utils.WorkTypes.ExternalResources.Implementations
{
    internal class ReadOnlyExternalData : ExternalResourceBase, IExternalData
    {
        private string GetDataFile(string filename)
        {
            return "Resources.WTD." + filename;
        }

        /// <summary>
        /// A cached item returns at once; an item that failed recently is skipped, and a missing
        /// resource returns false without marking an error.
        /// </summary>
        protected internal override bool Read(string filename, out Dictionary<string, string> resources)
        {
            if (this._resources.TryGetValue(filename, out resources))
            {
                return true;
            }
            else if (this.SkipItemBecauseOfRecentError(filename))
            {
                return false;
            }

            try
            {
                var contentData = Resources.GetResourceAsBytes(this.GetDataFile(filename));
                if (contentData is null)
                {
                    return false;
                }

                this._resources[filename] = resources = ExternalDataExtension.Decode(filename, contentData);
            }
            catch
            {
                // Marks the item so SkipItemBecauseOfRecentError can skip it on later reads.
                this.MarkRecentErrorForItem(filename);
            }

            return resources is not null;
        }

        /// <summary>
        /// The built-in resources are read-only, so nothing is written.
        /// </summary>
        protected internal override void Write(string item)
        {
        }

        private string Get(string filename, string resourceKey, string item, string jsonData, string defaultData)
        {
            // A non-blank JSON value wins; otherwise the key is looked up in the item, falling
            // back to defaultData when the item or key is missing.
            if (!string.IsNullOrWhiteSpace(jsonData))
            {
                return jsonData;
            }

            return this.Read(filename, out Dictionary<string, string> resources) && resources.TryGetValue(resourceKey, out string result) ? result : defaultData;
        }

        public string GetData(string category, string shortName, string item, string jsonData, string defaultData)
        {
            return this.Get(ExternalDataExtension.GetDataName(category, shortName), ExternalDataExtension.GetResourceKey(shortName, item), item, jsonData, defaultData);
        }

        public string GetImage(string category, string shortName, string item, string jsonData, string defaultData)
        {
            // An image item holds one entry under the empty key, matching Decode's png branch.
            return this.Get(ExternalDataExtension.GetImageName(category, shortName), string.Empty, item, jsonData, defaultData);
        }

        public string GetImagePath(string category, string shortName, string item, string jsonData, string defaultData)
        {
            // All image paths come from the single shared XAML item, keyed as shortName_item.
            return this.Get(ExternalDataExtension.GetImagePathName(), ExternalDataExtension.GetResourceKey(shortName, item), item, jsonData, defaultData);
        }

        public string SetData(string category, string shortName, string item, string data, string defaultData)
        {
            return defaultData;
        }

        public string SetImage(string category, string shortName, string item, string data, string defaultData)
        {
            return defaultData;
        }

        public string SetImagePath(string category, string shortName, string item, string data, string defaultData)
        {
            return defaultData;
        }
    }
}
