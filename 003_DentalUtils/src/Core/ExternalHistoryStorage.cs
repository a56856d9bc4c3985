/*
 * Keeps binary blobs in memory under generated string keys so they can be packed together later,
 * and hands previously stored blobs back one at a time. Saving is split into steps. SaveData turns
 * a supported array into a byte-producing delegate. Save returns a key at once and runs that
 * delegate on a thread-pool task that fills _dataToSave. WaitUntilSavedAsync awaits those tasks,
 * so it must complete before GetSavedData reflects every returned key. Loading is a separate path:
 * SetLoadedData fills _dataToLoad, and Load removes an entry, with the typed overload also
 * rebuilding the array; the two dictionaries share nothing and each is locked on itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Klasa służąca do przechowywania danych w pamięci operacyjnej, które potem zostaną zapisane na dysku.
    /// </summary>
    [Singleton]
    public class ExternalHistoryStorage
    {
        /// <summary>
        /// Finished blobs keyed by the strings Save returns; every access locks on this dictionary
        /// because Save's tasks write to it from thread-pool threads.
        /// </summary>
        readonly Dictionary<string, byte[]> _dataToSave = new Dictionary<string, byte[]>();
        /// <summary>
        /// Tasks started by Save that WaitUntilSavedAsync has not yet taken; a concurrent bag
        /// because Save may add while the wait loop is taking.
        /// </summary>
        readonly ConcurrentBag<Task> _savingTasks = new ConcurrentBag<Task>();
        /// <summary>
        /// Last id handed out; incremented atomically so concurrent Save calls get distinct ids,
        /// the first being 1, and no clear method resets it.
        /// </summary>
        int _runningID;

        /// <summary>
        /// Drops finished entries only: a save task still running afterwards still adds its entry,
        /// and _runningID keeps counting, so later keys do not repeat earlier ones.
        /// </summary>
        public void ClearSavedData()
        {
            lock (_dataToSave)
            {
                _dataToSave.Clear();
            }
        }

        /// <summary>
        /// Builds a new dictionary under the lock, so callers can enumerate it while saves
        /// continue; the byte arrays in it are the stored instances, not copies.
        /// </summary>
        public Dictionary<string, byte[]> GetSavedData()
        {
            lock (_dataToSave)
            {
                return _dataToSave.ToDictionary(pair => pair.Key, pair => pair.Value);
            }
        }

        /// <summary>
        /// Returns the key before the bytes exist, because the delegate runs later on a thread-pool
        /// task. With the constant prefix P, the third call returns P_3. If the delegate yields
        /// null or an empty array nothing is stored, yet the key has already been handed out, so it
        /// has no entry in GetSavedData.
        /// </summary>
        public string Save(Func<byte[]> data)
        {
            int id = Interlocked.Increment(ref _runningID);
            string key = Constants.ZIP_EXTERNAL_ENTRY + "_" + id;

            var task = Task.Run(() =>
            {
                // An exception thrown here faults the task and surfaces only when
                // WaitUntilSavedAsync awaits it.
                var bytes = data();
                if (bytes == null || bytes.Length == 0) return;

                lock (_dataToSave)
                {
                    // With TryAdd, a key that is already present keeps its first value instead of
                    // throwing.
                    _dataToSave.TryAdd(key, bytes);
                }
            });
            _savingTasks.Add(task);

            return key;
        }

        /// <summary>
        /// Takes and awaits tasks until the bag is empty, so tasks Save adds during the wait are
        /// awaited too. A faulted task rethrows here and ends the loop, leaving any tasks not yet
        /// taken in the bag for the next call.
        /// </summary>
        public async Task WaitUntilSavedAsync()
        {
            while (_savingTasks.TryTake(out var task))
            {
                await task;
            }
        }

        /// <summary>
        /// Blobs supplied by SetLoadedData for Load to hand out; kept apart from _dataToSave and
        /// locked on itself.
        /// </summary>
        readonly Dictionary<string, byte[]> _dataToLoad = new Dictionary<string, byte[]>();

        /// <summary>
        /// Each entry can be loaded once because it is removed as it is returned; a second Load of
        /// the same key, an unknown key, or a null or empty key gives null.
        /// </summary>
        public byte[] Load(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            lock (_dataToLoad)
            {
                return _dataToLoad.Remove(key, out var value) ? value : null;
            }
        }

        /// <summary>
        /// Created on first access through Nested; every caller shares this one instance and its
        /// two dictionaries.
        /// </summary>
        public static ExternalHistoryStorage Instance => Nested.SingletonInstance;

        /// <summary>
        /// Replaces rather than merges: earlier load entries are cleared first, and a null argument
        /// leaves the store empty. The arrays are kept as given, without copying.
        /// </summary>
        public void SetLoadedData(Dictionary<string, byte[]> data)
        {
            lock (_dataToLoad)
            {
                _dataToLoad.Clear();
                if (data != null)
                {
                    foreach (var pair in data)
                    {
                        _dataToLoad.Add(pair.Key, pair.Value);
                    }
                }
            }
        }

        public void ClearLoadedData()
        {
            lock (_dataToLoad)
            {
                _dataToLoad.Clear();
            }
        }

        /// <summary>
        /// Dispatches on the runtime array type; null, an empty array or any other type gives null
        /// and starts no task. Byte order is the machine's own, since BlockCopy copies raw memory
        /// and BitConverter uses native endianness. Apart from byte[], conversion happens inside
        /// the task, so the source array is read when the task runs, not at this call.
        /// </summary>
        public string SaveData(object data)
        {
            if (data == null)
            {
                return null;
            }
            else if (data is byte[] bytes)
            {
                if (bytes.Length == 0) return null;
                // The caller's array itself becomes the stored value; no copy is made.
                return Save(() => bytes);
            }
            else if (data is sbyte[] sbytes)
            {
                if (sbytes.Length == 0) return null;
                return Save(() =>
                {
                    var bytesResult = new byte[sbytes.Length];
                    Buffer.BlockCopy(sbytes, 0, bytesResult, 0, bytesResult.Length);
                    return bytesResult;
                });
            }
            else if (data is short[] shorts)
            {
                if (shorts.Length == 0) return null;
                return Save(() =>
                {
                    // Element count times element size: 5 shorts become 10 bytes, copied by
                    // BlockCopy as raw memory.
                    var bytesResult = new byte[shorts.Length * 2];
                    Buffer.BlockCopy(shorts, 0, bytesResult, 0, bytesResult.Length);
                    return bytesResult;
                });
            }
            else if (data is ushort[] ushorts)
            {
                if (ushorts.Length == 0) return null;
                return Save(() =>
                {
                    var bytesResult = new byte[ushorts.Length * 2];
                    Buffer.BlockCopy(ushorts, 0, bytesResult, 0, bytesResult.Length);
                    return bytesResult;
                });
            }
            else if (data is int[] ints)
            {
                if (ints.Length == 0) return null;
                return Save(() =>
                {
                    var bytesResult = new byte[ints.Length * 4];
                    Buffer.BlockCopy(ints, 0, bytesResult, 0, bytesResult.Length);
                    return bytesResult;
                });
            }
            else if (data is uint[] uints)
            {
                if (uints.Length == 0) return null;
                return Save(() =>
                {
                    var bytesResult = new byte[uints.Length * 4];
                    Buffer.BlockCopy(uints, 0, bytesResult, 0, bytesResult.Length);
                    return bytesResult;
                });
            }
            else if (data is long[] longs)
            {
                if (longs.Length == 0) return null;
                return Save(() =>
                {
                    var bytesResult = new byte[longs.Length * 8];
                    Buffer.BlockCopy(longs, 0, bytesResult, 0, bytesResult.Length);
                    return bytesResult;
                });
            }
            else if (data is ulong[] ulongs)
            {
                if (ulongs.Length == 0) return null;
                return Save(() =>
                {
                    var bytesResult = new byte[ulongs.Length * 8];
                    Buffer.BlockCopy(ulongs, 0, bytesResult, 0, bytesResult.Length);
                    return bytesResult;
                });
            }
            else if (data is float[] floats)
            {
                if (floats.Length == 0) return null;
                return Save(() =>
                {
                    var bytesResult = new byte[floats.Length * 4];
                    Buffer.BlockCopy(floats, 0, bytesResult, 0, bytesResult.Length);
                    return bytesResult;
                });
            }
            else if (data is double[] doubles)
            {
                if (doubles.Length == 0) return null;
                return Save(() =>
                {
                    var bytesResult = new byte[doubles.Length * 8];
                    Buffer.BlockCopy(doubles, 0, bytesResult, 0, bytesResult.Length);
                    return bytesResult;
                });
            }
            else if (data is Vector2[] vectors2d)
            {
                if (vectors2d.Length == 0) return null;
                return Save(() =>
                {
                    // 8 bytes per vector, each component a 4-byte float; 2 vectors give 16 bytes
                    // laid out X0 Y0 X1 Y1.
                    var bytes = new byte[vectors2d.Length * 8];
                    var offset = 0;
                    foreach (var vector in vectors2d)
                    {
                        BitConverter.GetBytes(vector.X).CopyTo(bytes, offset);
                        offset += 4;
                        BitConverter.GetBytes(vector.Y).CopyTo(bytes, offset);
                        offset += 4;
                    }
                    return bytes;
                });
            }
            else if (data is Vector3[] vectors3d)
            {
                if (vectors3d.Length == 0) return null;
                return Save(() =>
                {
                    // 12 bytes per vector in X, Y, Z order, the order Load(Type, key) reads them
                    // back.
                    var bytes = new byte[vectors3d.Length * 12];
                    var offset = 0;
                    foreach (var vector in vectors3d)
                    {
                        BitConverter.GetBytes(vector.X).CopyTo(bytes, offset);
                        offset += 4;
                        BitConverter.GetBytes(vector.Y).CopyTo(bytes, offset);
                        offset += 4;
                        BitConverter.GetBytes(vector.Z).CopyTo(bytes, offset);
                        offset += 4;
                    }
                    return bytes;
                });
            }
            else if (data is Vector4[] vectors4d)
            {
                if (vectors4d.Length == 0) return null;
                return Save(() =>
                {
                    // 16 bytes per vector in X, Y, Z, W order.
                    var bytes = new byte[vectors4d.Length * 16];
                    var offset = 0;
                    foreach (var vector in vectors4d)
                    {
                        BitConverter.GetBytes(vector.X).CopyTo(bytes, offset);
                        offset += 4;
                        BitConverter.GetBytes(vector.Y).CopyTo(bytes, offset);
                        offset += 4;
                        BitConverter.GetBytes(vector.Z).CopyTo(bytes, offset);
                        offset += 4;
                        BitConverter.GetBytes(vector.W).CopyTo(bytes, offset);
                        offset += 4;
                    }
                    return bytes;
                });
            }

            // Reached only for a non-null object whose type matches none of the branches.
            return null;
        }

        /// <summary>
        /// Reverses SaveData. The bytes carry no type tag, so t must be the type used when saving;
        /// otherwise the bits are read as another type. Load(key) has already removed the entry, so
        /// a null result for an unsupported t still consumes it.
        /// </summary>
        public object Load(Type t, string key)
        {
            var bytes = Load(key);
            if (bytes == null) return null;

            if (t == typeof(byte[]))
            {
                return bytes;
            }
            else if (t == typeof(sbyte[]))
            {
                var value = new sbyte[bytes.Length / 1];
                Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
                return value;
            }
            else if (t == typeof(short[]))
            {
                var value = new short[bytes.Length / 2];
                Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
                return value;
            }
            else if (t == typeof(ushort[]))
            {
                var value = new ushort[bytes.Length / 2];
                Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
                return value;
            }
            else if (t == typeof(int[]))
            {
                // Element count is byte length over element size, e.g. 12 bytes give 3 ints;
                // BlockCopy then copies all bytes into place.
                var value = new int[bytes.Length / 4];
                Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
                return value;
            }
            else if (t == typeof(uint[]))
            {
                var value = new uint[bytes.Length / 4];
                Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
                return value;
            }
            else if (t == typeof(long[]))
            {
                var value = new long[bytes.Length / 8];
                Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
                return value;
            }
            else if (t == typeof(ulong[]))
            {
                var value = new ulong[bytes.Length / 8];
                Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
                return value;
            }
            else if (t == typeof(float[]))
            {
                var value = new float[bytes.Length / 4];
                Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
                return value;
            }
            else if (t == typeof(double[]))
            {
                var value = new double[bytes.Length / 8];
                Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
                return value;
            }
            else if (t == typeof(Vector2[]))
            {
                // Length over 4 gives floats, over 2 gives vectors: 24 bytes give 6 floats and 3
                // vectors, read in the X, Y order SaveData wrote.
                var value = new Vector2[(bytes.Length / 4) / 2];
                var offset = 0;
                for (int i = 0; i < value.Length; i++)
                {
                    var x = BitConverter.ToSingle(bytes, offset);
                    offset += 4;
                    var y = BitConverter.ToSingle(bytes, offset);
                    offset += 4;
                    value[i] = new Vector2(x, y);
                }
                return value;
            }
            else if (t == typeof(Vector3[]))
            {
                // 24 bytes give 6 floats and so 2 vectors of X, Y, Z.
                var value = new Vector3[(bytes.Length / 4) / 3];
                var offset = 0;
                for (int i = 0; i < value.Length; i++)
                {
                    var x = BitConverter.ToSingle(bytes, offset);
                    offset += 4;
                    var y = BitConverter.ToSingle(bytes, offset);
                    offset += 4;
                    var z = BitConverter.ToSingle(bytes, offset);
                    offset += 4;
                    value[i] = new Vector3(x, y, z);
                }
                return value;
            }
            else if (t == typeof(Vector4[]))
            {
                var value = new Vector4[(bytes.Length / 4) / 4];
                var offset = 0;
                for (int i = 0; i < value.Length; i++)
                {
                    var x = BitConverter.ToSingle(bytes, offset);
                    offset += 4;
                    var y = BitConverter.ToSingle(bytes, offset);
                    offset += 4;
                    var z = BitConverter.ToSingle(bytes, offset);
                    offset += 4;
                    var w = BitConverter.ToSingle(bytes, offset);
                    offset += 4;
                    value[i] = new Vector4(x, y, z, w);
                }
                return value;
            }

            // t is not one of the supported array types.
            return null;
        }

        /// <summary>
        /// Holder for the lazily created instance: the empty static constructor keeps the runtime
        /// from initializing the field early, so the instance is built on first use of Instance,
        /// and type initialization runs once even under concurrent access.
        /// </summary>
        class Nested
        {
            static Nested() { }

            internal static readonly ExternalHistoryStorage SingletonInstance =
            new ExternalHistoryStorage();
        }
    }
}
