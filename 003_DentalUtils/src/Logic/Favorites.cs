using System;
using System.Linq;
using System.Threading.Tasks;

using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedCollections;

using Newtonsoft.Json;

namespace Dental.Utils.Logic
{
    /// <summary>
    /// Provides functionality for managing a collection of favorite items with asynchronous read and write operations.
    /// </summary>
    /// <remarks>The Favorites class is generic and can be used to store any type of item that needs to be
    /// managed as favorites. The collection is watched for changes, and the class provides methods to
    /// asynchronously read from and write to the settings storage. This class is useful for applications that
    /// need to manage user preferences or bookmarks.</remarks>
    /// <typeparam name="T">The type of the favorite items.</typeparam>
    public class Favorites<T>
    {
        /// <summary>
        /// Tracks changes to IDs; it is built in the constructor over the same collection instance,
        /// so IDs must never be replaced.
        /// </summary>
        public readonly CollectionWatcher<T> CW;

        public readonly System.Collections.ObjectModel.ObservableCollection<T> IDs = [];
        // ▒▒▒▒▒▒▒▒▒▒▒▒  Init  ▒▒▒▒▒▒▒▒▒▒▒▒ //
        public Favorites()
        {
            CW = new(IDs);
        }


        /// <summary>
        /// Replaces the in-memory list with the stored favorites. A missing folder, missing file,
        /// empty content or unreadable JSON all end with an empty list.
        /// </summary>
        public async Task ReadAsync()
        {
            var sItems = await ReadStorageAsync();

            if (string.IsNullOrEmpty(sItems))
            {
                await IDs.UIClearAsync();
                
                return;
            }

            try
            {
                // A JSON literal null yields a null array here; whatever UIAddRangeAsync then does
                // with it, including throwing, ends in the catch below and clears the list.
                var favs = JsonConvert.DeserializeObject<T[]>(sItems, new JSONUtils.VersionConverter());
                await IDs.UIAddRangeAsync(favs, true, true);
                return;

            }

            catch
            {
                // Clearing on failure leaves the list empty, so a later WriteAsync overwrites the
                // unreadable file with the current (empty) list.
                await IDs.UIClearAsync();

                //unable to deserialize

            }

        }
        /// <summary>
        /// Serializes a snapshot array of IDs, so later changes to the collection do not affect the
        /// text being written.
        /// </summary>
        public Task WriteAsync()
        {
            return WriteStorageAsync(JsonConvert.SerializeObject(IDs.ToArray()));
        }

        // ▒▒▒▒▒▒▒▒▒▒▒▒  helper  ▒▒▒▒▒▒▒▒▒▒▒▒ //


        private static async Task<string> ReadStorageAsync()
        {
            var appinfo = await DataStorage.GetRootFolderAsync();
            // TryGet rather than Create, so reading never creates the settings folder; a null
            // result returns an empty string.
            appinfo = await appinfo.TryGetFolderAsync(Core.Constants.PATH_TO_SETTINGS);

            string content = string.Empty;

            if (appinfo is not null)
            {
                var file = await appinfo.TryGetFileAsync(Core.Constants.FILE_SETTINGS_FAVORITE);

                if (file is not null)
                {
                    content = await DataStorage.ReadTextFileAsync(file);
                }

            }

            return content;
        }

        private static async Task WriteStorageAsync(string content)
        {
            var appinfo = await DataStorage.GetRootFolderAsync();

            // OpenIfExists makes writing work on first run and on every later run without throwing
            // for an existing folder.
            appinfo = await appinfo.CreateFolderAsync(Core.Constants.PATH_TO_SETTINGS, CreationCollisionOption.OpenIfExists);

            try
            {
                // Write failures are logged and swallowed, so callers never see an exception from
                // this step.
                await DataStorage.WriteFileAsync(appinfo, Core.Constants.FILE_SETTINGS_FAVORITE, content);
            }

            catch (Exception ex)
            {
                Core.RunningLog.Instance.LogException(ex);
            }
        }
    }
}
