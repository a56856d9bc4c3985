/*
 * Serializes async file access per path with reader/writer locks that are created on demand and
 * shared through a reference-counted dictionary. Every Read and Write overload follows the same
 * steps: build a lowercased id, take a counted lock, await the reader or writer lock, run the
 * operation, log any exception, and return the count in finally. Readers of one path may run
 * together, while a writer waits for all other holders to finish. Failures never propagate: the
 * bool overloads return false and the generic ones return default(T). The internal GetLock and
 * ReturnLock pairs expose the same counted lock, so each GetLock must be balanced by exactly one
 * ReturnLock with the same arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.Utils.Core.IO;

[Singleton]
public class FileRWLocker
{
    /// <summary>
    /// Each value holds (number of current holders, lock). The entry exists only while at least one
    /// holder has it.
    /// </summary>
    private readonly Dictionary<string, Tuple<int, AsyncReaderWriterLock>> _localLocks = new();

    private AsyncReaderWriterLock GetLocalLock(string id)
    {
        // The dictionary lock covers both the lookup and the insert, so two callers racing on a
        // new id end up with the same lock object.
        lock (_localLocks)
        {
            if (_localLocks.ContainsKey(id))
            {
                var v = _localLocks[id];

                // Tuple is immutable, so the entry is replaced with the count raised by one and
                // the same lock; for example, (2, L) becomes (3, L).
                _localLocks[id] = new Tuple<int, AsyncReaderWriterLock>(v.Item1 + 1, v.Item2);
                return v.Item2;
            }

            var n = new AsyncReaderWriterLock();

            _localLocks.Add(id, new Tuple<int, AsyncReaderWriterLock>(1, n));
            return n;
        }
    }

    private void ReturnLocalLock(string id)
    {
        lock (_localLocks)
        {
            if (_localLocks.ContainsKey(id))
            {
                var v = _localLocks[id];

                // The last holder removes the entry so the dictionary does not keep one lock per
                // path ever touched; the next GetLocalLock then creates a new lock.
                if (1 == v.Item1)
                {
                    _localLocks.Remove(id);
                }
                else
                {
                    _localLocks[id] = new Tuple<int, AsyncReaderWriterLock>(v.Item1 - 1, v.Item2);
                }
            }
            else
            {
                // Reached when a return has no matching get, for example ReturnLock called twice
                // for one GetLock.
                throw new Exception("THIS SHOULD NEVER HAPPEN");
            }
        }
    }

    /// <summary>
    /// The caller owns one reference until it calls ReturnLock with the same file; without that
    /// call the entry is never removed.
    /// </summary>
    internal AsyncReaderWriterLock GetLock(LTSFile f)
    {
        return GetLocalLock(GetID(f));
    }

    internal void ReturnLock(LTSFile f)
    {
        ReturnLocalLock(GetID(f));
    }

    internal AsyncReaderWriterLock GetLock(LTSFolder folder, string fileName)
    {
        return GetLocalLock(GetID(folder, fileName));
    }

    internal void ReturnLock(LTSFolder folder, string fileName)
    {
        ReturnLocalLock(GetID(folder, fileName));
    }

    public async Task<bool> ReadAsync(string f, Func<Task> operation)
    {
        var success = false;
        // The id is computed once and reused in finally, so the count that is returned is the one
        // that was taken.
        var id = GetID(f);
        var l = GetLocalLock(id);

        try
        {
            using (await l.ReaderLockAsync())
            {
                await operation();
                // Set only after the operation completes inside the lock, so any exception leaves
                // it false.
                success = true;
            }
        }
        catch (Exception e)
        {
            // Exceptions from the operation are logged and swallowed here; the caller sees only
            // the false result.
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            // By this point the using block has already released the reader lock, and this drops
            // the reference count whether or not the operation failed.
            ReturnLocalLock(id);
        }

        return success;
    }

    public async Task<bool> WriteAsync(string f, Func<Task> operation)
    {
        var success = false;
        var id = GetID(f);
        var l = GetLocalLock(id);

        try
        {
            using (await l.WriterLockAsync())
            {
                await operation();
                success = true;
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        return success;
    }

    public async Task<T> ReadAsync<T>(string f, Func<Task<T>> operation)
    {
        var id = GetID(f);
        var l = GetLocalLock(id);

        try
        {
            using (await l.ReaderLockAsync())
            {
                // Returning inside using releases the reader lock after the awaited result is
                // ready and before finally runs.
                return await operation();
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        // Reached only after a caught exception. A default(T) result cannot be told apart from an
        // operation that legitimately returned default(T).
        return default(T);
    }

    public async Task<T> WriteAsync<T>(string f, Func<Task<T>> operation)
    {
        var id = GetID(f);
        var l = GetLocalLock(id);

        try
        {
            using (await l.WriterLockAsync())
            {
                // The writer lock waits until every reader and writer on the same id has released
                // it.
                return await operation();
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        return default(T);
    }

    public async Task<bool> ReadAsync(LTSFile f, Func<Task> operation)
    {
        var success = false;
        var id = GetID(f);
        var l = GetLocalLock(id);

        try
        {
            using (await l.ReaderLockAsync())
            {
                await operation();
                success = true;
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        return success;
    }

    public async Task<bool> WriteAsync(LTSFile f, Func<Task> operation)
    {
        var success = false;
        var id = GetID(f);
        var l = GetLocalLock(id);

        try
        {
            using (await l.WriterLockAsync())
            {
                await operation();
                success = true;
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        return success;
    }

    public async Task<T> ReadAsync<T>(LTSFile f, Func<Task<T>> operation)
    {
        var id = GetID(f);
        var l = GetLocalLock(id);

        try
        {
            using (await l.ReaderLockAsync())
            {
                return await operation();
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        return default(T);
    }

    public async Task<T> WriteAsync<T>(LTSFile f, Func<Task<T>> operation)
    {
        var id = GetID(f);
        var l = GetLocalLock(id);

        try
        {
            using (await l.WriterLockAsync())
            {
                return await operation();
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        return default(T);
    }

    /// <summary>
    /// The locks coordinate only callers that go through the same FileRWLocker object, so code
    /// should share this instance.
    /// </summary>
    public static FileRWLocker Instance { get; } = new();

    private static string GetID(string f)
    {
        // Only letter case is normalized; paths that differ in separators or relative segments get
        // different ids and different locks.
        return f.ToLowerInvariant();
    }

    private static string GetID(LTSFile f)
    {
        return f.Path.ToLowerInvariant();
    }

    private static string GetID(LTSFolder folder, string fileName)
    {
        // Folder and name are lowercased and then joined; for example, "C:\Data" and "Notes.TXT"
        // give "c:\data\notes.txt", the same id as GetID(string) for that full path spelled the
        // same way.
        return Path.Combine(folder.Path.ToLowerInvariant(), fileName.ToLowerInvariant());
    }

    public async Task<bool> ReadAsync(LTSFolder folder, string fileName, Func<Task> operation)
    {
        var success = false;
        var id = GetID(folder, fileName);
        var l = GetLocalLock(id);

        try
        {
            using (await l.ReaderLockAsync())
            {
                await operation();
                success = true;
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        return success;
    }

    public async Task<bool> WriteAsync(LTSFolder folder, string fileName, Func<Task> operation)
    {
        var success = false;
        var id = GetID(folder, fileName);
        var l = GetLocalLock(id);

        try
        {
            using (await l.WriterLockAsync())
            {
                await operation();
                success = true;
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        return success;
    }

    public async Task<T> ReadAsync<T>(LTSFolder folder, string fileName, Func<Task<T>> operation)
    {
        var id = GetID(folder, fileName);
        var l = GetLocalLock(id);

        try
        {
            using (await l.ReaderLockAsync())
            {
                return await operation();
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            // As in the other overloads, the count is returned even when the operation threw.
            ReturnLocalLock(id);
        }

        return default(T);
    }

    public async Task<T> WriteAsync<T>(LTSFolder folder, string fileName, Func<Task<T>> operation)
    {
        var id = GetID(folder, fileName);
        var l = GetLocalLock(id);

        try
        {
            using (await l.WriterLockAsync())
            {
                return await operation();
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            ReturnLocalLock(id);
        }

        return default(T);
    }
}
