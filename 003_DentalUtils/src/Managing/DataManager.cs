/*
 * Keeps an observable list of named entries of type T and loads or saves it as one JSON file in
 * either the persistent root folder or the local folder. ReloadAsync merges caller-supplied
 * built-in entries, the entries read from the file and caller-supplied unlocked entries. SaveAsync
 * writes back only the locked, non-built-in entries, while GetUnlockedData returns the other
 * non-built-in ones. Every reported change to Entities raises the Version counter, and lookups,
 * deletion and replacement all match entries by Name.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.JSONUtils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Dental.Utils.Core.IO.DataStorage;

namespace Dental.Utils.Managing
{
    public abstract class DataManager<T> where T : IManagedData
    {
        private readonly string _filePath;
        private readonly bool _persistent;

        public DataManager(string filePath, bool persistent = true)
        {
            _persistent = persistent;
            _filePath = filePath;
            // The watcher is not stored; each change it reports bumps Version by one, e.g. from 3
            // to 4.
            _ = new CollectionWatcher<T>(Entities, () =>
            {
                Version.Set(Version.Value + 1);
            });
        }

        public readonly ObservableCollectionWithReplacement<T> Entities = new ObservableCollectionWithReplacement<T>();
        public readonly Property<int> Version = new Property<int>();

        /// <summary>
        /// Re-evaluated on every access, so each load or save asks for the folder again.
        /// </summary>
        private Task<LTSFolder> FolderAsync => _persistent ? DataStorage.GetRootFolderAsync() : LocalFolder.GetLTSAsync();

        public async Task ReloadAsync(IList<T> builtIn = null, IList<T> unlocked = null)
        {
            var result = new List<T>();

            try
            {
                if (builtIn != null)
                {
                    result.AddRange(builtIn);
                }

                LTSFolder folder = await FolderAsync;
                if (folder != null)
                {
                    // A file that deserializes to null adds nothing; VersionConverter reads
                    // System.Version values from their string form.
                    var items = JsonConvert.DeserializeObject<T[]>(await DataStorage.ReadTextFileAsync(folder, _filePath), new VersionConverter());
                    if (items != null)
                    {
                        result.AddRange(items);
                    }
                }

                if (unlocked != null)
                {
                    result.AddRange(unlocked);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and whatever was gathered before the failure is still
                // passed to Entities below.
                RunningLog.Instance.LogException(ex);
            }

            await Entities.UIAddRangeAsync(result);
        }

        public async Task SaveAsync(bool clean = true)
        {
            // The snapshot is taken outside the try, so a failure here reaches the caller;
            // built-in and unlocked entries are left out of the file.
            T[] items = (await Entities.FromUIAsync()).Where(t => !t.BuiltIn && t.Locked).ToArray();
            try
            {
                string s = JsonConvert.SerializeObject(items);
                await DataStorage.WriteFileAsync(await FolderAsync, _filePath, s);

                // Clearing happens only after a successful write, so a failed save leaves Entities
                // untouched.
                if (clean)
                {
                    await Entities.UIClearAsync();
                }
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
            }
        }

        public async Task<T[]> GetUnlockedData()
        {
            T[] res = (await Entities.FromUIAsync()).Where(t => !t.BuiltIn && !t.Locked).ToArray();

            return res;
        }

        public T Get(string name)
        {
            // Reads Entities directly rather than through FromUIAsync; names match ordinally and
            // case-sensitively, giving default(T) when none matches.
            return Entities.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.Ordinal));
        }

        public T GetDefault()
        {
            return Entities.FirstOrDefault();
        }

        public abstract Task PatchAsync(T old, T @new);

        public async Task<string> GenerateUniqueNameAsync(string name)
        {
            return name.GenUniqueName(await Entities.FromUIAsync(), e => e.Name);
        }

        public async Task<bool> IsUniqueAsync(string name)
        {
            return name.IsUnique(await Entities.FromUIAsync(), e => e.Name);
        }

        public async Task<string> GenerateUniqueNameAsync(string name, T except)
        {
            // The excluded entry is removed from the snapshot, so renaming an entry can keep its
            // own current name.
            return name.GenUniqueName((await Entities.FromUIAsync()).Except([except]).ToList(), e => e.Name);
        }

        public async Task<bool> IsUniqueAsync(string name, T except)
        {
            return name.IsUnique((await Entities.FromUIAsync()).Except([except]).ToList(), e => e.Name);
        }

        public Task DeleteAsync(T entity)
        {
            // Removes every entry whose name equals the given entity's name, not only that
            // instance.
            return Entities.UIRemoveAllAsync((p, _, __) => string.Equals(p.Name, entity.Name));
        }

        public Task ReplaceAsync(T old, T @new)
        {
            return Entities.UIReplaceAsync(p => string.Equals(p.Name, old.Name), @new);
        }

        public Task AddAsync(T @new)
        {
            return Entities.UIAddAsync(@new, (a, b) => string.Equals(a.Name, b.Name));
        }
    }
}
