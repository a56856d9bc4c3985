/*
 * Keeps the free disk space of the installed-packages folder in an observable property, reached
 * through one lazily created instance. UpdateAsync asks DataStorage for that folder, then for the
 * free space at its path, and stores the result in the property, or null when no folder is
 * returned. GetFreeDiskSpaceLCAsync runs an update before it reads the property, so each call
 * reports a freshly measured value rather than the last stored one.
 */
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core
{
    [Singleton]
    public class DiskSpace 
    {
        // ===================================================
        // SINGLETON 
        // ===================================================
        public static DiskSpace Instance => Nested.SingletonInstance;

        // ===================================================
        // FIELDS 
        // ===================================================
        public readonly Property<long?> FreeDiskSpaceLC = new(null);
        
        // ===================================================
        // PUBLIC METHODS 
        // ===================================================
        public async Task UpdateAsync()
        {

            var folder = await DataStorage.GetInstalledPackagesFolderAsync();
            if (folder == null)
            {
                //Set to null to indicate as error on Dental Assistant
                FreeDiskSpaceLC.Set(null);
            }
            else
            {
                var freeSpace = await DataStorage.GetFreeSpaceAsync(folder.Path);
                FreeDiskSpaceLC.Set(freeSpace);
            }
        }

       public async Task<long?> GetFreeDiskSpaceLCAsync()
       {
           await UpdateAsync(); 
           return FreeDiskSpaceLC.Value;
       }
       
        #region nested_singleton
        /// <summary>
        /// The instance is built only when Instance is first read, because the runtime initializes
        /// this nested class on first access rather than earlier.
        /// </summary>
        private class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            public Nested()
            {
            }
            internal static readonly DiskSpace SingletonInstance = new DiskSpace();
        }
        #endregion // nested_singleton
        
    }
}
