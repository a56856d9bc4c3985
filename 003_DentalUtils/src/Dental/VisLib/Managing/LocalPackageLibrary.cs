/*
 * Abstract base that keeps an observable list of package items, which subclasses fill through
 * LoadContentAsync. A change response on the local cache version clears the loaded flag, so the
 * next LoadOnceAsync reloads. Loads are serialized by a one-slot semaphore.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Dental.Utils.DataServices;
using Dental.Utils.Managing;
using Dental.Utils.MVVM.ManagedProperties;
using static Dental.Utils.Popups.MessageBox;

namespace Dental.VisLib.Managing
{
    public abstract class LocalPackageLibrary<T> : ILocalPackageLibrary<T> where T : ILocalPackageLibraryItem
    {
        private bool _isLoaded;

        private readonly ObservableCollection<T> _items = new ObservableCollection<T>();

        private int _runningID;

        /// <summary>
        /// Starts at -1, so the first completed load reports version 0.
        /// </summary>
        private int _runtimeVersion = -1;

        protected LocalPackageLibrary()
        {
            // The response is not stored; its only effect is to clear _isLoaded when the cache
            // version changes.
            new ChangeResponse<int>(LocalCacheDataService.Instance.Version, _ => _isLoaded = false);
        }

        public ObservableCollection<T> Items => _items;

        public int GetRuntimeVersion()
        {
            return _runtimeVersion;
        }

        protected abstract Task LoadContentAsync(List<T> existingItems);

        private readonly System.Threading.SemaphoreSlim _loadLock = new(1, 1);

        /// <summary>
        /// Loads the content once, and again after the local cache version changed. Items the
        /// subclass keeps stay as they are; new items get the next running ID, dropped items are
        /// disposed. Each load raises the runtime version by one.
        /// </summary>
        public async Task LoadOnceAsync()
        {
            await _loadLock.WaitAsync();
            try
            {
                if (_isLoaded)
                {
                    return;
                }

                // The subclass edits a copy, so the old and new lists can be compared afterwards.
                var items = new List<T>(_items);
                await LoadContentAsync(items);

                foreach (var dropped in _items.Where(o => !items.Contains(o)).ToList())
                {
                    await dropped.DisposeAsync();
                }

                foreach (var added in items.Where(n => !_items.Contains(n)))
                {
                    // Interlocked.Increment returns the new value, so IDs start at 1 and are not
                    // reused within this instance.
                    await added.InitializeAsync((uint)Interlocked.Increment(ref _runningID));
                }

                // Clearing and re-adding raises a Reset followed by one Add per item for
                // collection observers.
                _items.Clear();
                foreach (var item in items)
                {
                    _items.Add(item);
                }

                _runtimeVersion++;
                _isLoaded = true;
            }
            finally
            {
                _loadLock.Release();
            }
        }
    }
}
