/*
 * Caches one asynchronously built value per file, keyed by lower-cased path, and builds it again
 * once the file's timestamp is newer than the cached one. Each entry holds an AsyncLazy, so
 * concurrent callers for the same key share a single generator run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.Utils.Core.IO
{
    public class FileEntityCache<T>
    {
        readonly Func<LTSFile, Task<T>> _generator;
        readonly Dictionary<string, Tuple<DateTimeOffset, AsyncLazy<T>>> _entities = new Dictionary<string, Tuple<DateTimeOffset, AsyncLazy<T>>>();

        public FileEntityCache(Func<LTSFile, Task<T>> generator)
        {
            _generator = generator;
        }

        protected static string GetKey(LTSFile f)
        {
            return f.Path.ToLowerInvariant();
        }

        public async Task<T> GetAsync(LTSFile f)
        {
            AsyncLazy<T> lz;

            string key = GetKey(f);

            lock (_entities)
            {
                // A timestamp older than or equal to the cached one keeps the cached value.
                if (_entities.ContainsKey(key) && f.UtcDateTime > _entities[key].Item1)
                    _entities.Remove(key);

                if (!_entities.ContainsKey(key))
                    _entities.Add(key, new Tuple<DateTimeOffset, AsyncLazy<T>>(f.UtcDateTime, new AsyncLazy<T>(async () =>
                    {
                        return await _generator.Invoke(f);
                    })));

                lz = _entities[key].Item2;
            }

            // Awaited outside the lock, which only guards the dictionary.
            try
            {
                return await lz.Task;
            }
            catch
            {
                lock (_entities)
                {
                    Tuple<DateTimeOffset, AsyncLazy<T>> entry;
                    // Removes the failed entry so the next call retries, but only if a newer entry
                    // has not already replaced it.
                    if (_entities.TryGetValue(key, out entry) && entry.Item2 == lz)
                        _entities.Remove(key);
                }
                throw;
            }
        }
    }
}
