/*
 * Keeps a data service usable offline by mirroring each successful online load into a local file
 * named fileName plus .ods. The first refresh serves that file if it loads. Later refreshes fetch
 * through the subclass's OnlineRefreshImplAsync, fall back to the file when offline or when the
 * fetch returns null, and save non-empty results. OnlineMode is updated on every refresh, and a
 * reader/writer lock keeps file loads and saves from overlapping. Subclasses choose encryption
 * through Encrypt and supply the key parameter through GetKeyParamAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Nito.AsyncEx;

namespace Dental.Utils.Core
{
    public abstract class OfflineDataService<TData, TKey> : ManagedDataService<TData, TKey>
        where TData : class, IPropertyChanged
        where TKey : IEquatable<TKey>
    {
        public const string Ext = ".ods";

        private readonly string _fileName;
        protected bool Encrypt;
        public readonly Property<bool> OnlineMode;
        private readonly AsyncReaderWriterLock _fileLock = new();
        private bool _justStarted = true;

        protected OfflineDataService(Func<TData, TKey> key, Action onChange, string fileName) : base(key, onChange)
        {
            OnlineMode = new Property<bool>(new PropertyCA<bool>(null, false));
            _fileName = fileName + Ext;
            IntSensitive = false;
        }

        #region Local support

        private async Task OfflineSaveAsync(string f, IReadOnlyCollection<TData> c)
        {
            // An empty collection is never written, so the last non-empty file survives an empty
            // online response.
            if (!c.Any())
            {
                return;
            }
            using (await _fileLock.WriterLockAsync())
            {
                await DataStorage.SerializeProtectedJsonDataAsync(
                    f, c, encrypt: Encrypt, keyParam: await GetKeyParamAsync());
            }
        }

        private async Task<IReadOnlyCollection<TData>> OfflineLoadAsync(string f)
        {
            using (await _fileLock.ReaderLockAsync())
            {
                return await DataStorage.DeserializeProtectedJsonData<List<TData>>(
                    f, showMessage: true, decrypt: Encrypt, keyParam: await GetKeyParamAsync());
            }
        }

        #endregion
        #region Online/Offline

        protected override async Task<(IReadOnlyCollection<TData>, DateTime)> RefreshImplAsync()
        {
            DateTime timeStamp = DateTime.UtcNow;
            IReadOnlyCollection<TData> result = null;
            // Only the first non-critical refresh reads the file before going online. The flag is
            // cleared only when this branch runs, so while Critical returns true the startup load
            // is postponed.
            if (_justStarted && !Critical())
            {
                _justStarted = false;
                result = await OfflineLoadAsync(_fileName);
            }
            if (result != null)
            {
                OnlineMode.Set(InternetAvailability.Instance.IsAvailable.Value, false, true, true);
                return (result, timeStamp);
            }
            // A null from the subclass is treated like having no connection: the file is loaded
            // instead, and if that also fails an empty list is returned.
            result = InternetAvailability.Instance.IsAvailable.Value ? await OnlineRefreshImplAsync() : null;
            if (result == null)
            {
                OnlineMode.Set(false, false, true, true);
                result = await OfflineLoadAsync(_fileName);
                return (result ?? ImmutableList<TData>.Empty, timeStamp);
            }
            OnlineMode.Set(true, false, true, true);
            await OfflineSaveAsync(_fileName, result);
            return (result, timeStamp);
        }

        protected abstract Task<IReadOnlyCollection<TData>> OnlineRefreshImplAsync();

        protected virtual Task<string> GetKeyParamAsync() => Task.FromResult(string.Empty);

        protected override void CleanAdditionalAttributes()
        {
            OnlineMode.Set(false, false, true, true);
            base.CleanAdditionalAttributes();
        }

        #endregion

        protected virtual bool Critical() => false;
    }
}
