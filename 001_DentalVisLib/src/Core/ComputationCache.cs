/*
 * Caches one computed result per key and recomputes it only when the key's hash or parameter
 * changes; once more entries exist than Capacity allows, it evicts the least recently used
 * unpinned ones. InitAsync hashes the key and takes a per-key async lock. It returns the existing
 * id on a match; otherwise it deletes the old entry, creates a result under a semaphore sized by
 * MaxThreads, stores it with a fresh id and then compacts. Results are read by id through
 * GetResultOf, and pinned ids are protected from eviction. All maps and sets share the monitor on
 * _localLocks, and an operation counter lets WaitUntilCompletedAsync wait until no InitAsync or
 * eviction is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Nito.AsyncEx;

namespace Dental.VisLib.Core
{
  public abstract class ComputationCache<T, TParam, THash, TResult> 
    where THash : IComparable<THash>
  {
    /// <summary>
    /// Also serves as the monitor guarding every map and set below; each access to them happens
    /// under this lock.
    /// </summary>
    private readonly Dictionary<T, AsyncLock> _localLocks = new Dictionary<T, AsyncLock>();
    /// <summary>
    /// Starts set, so WaitUntilCompletedAsync completes at once while no operation is running.
    /// </summary>
    private readonly AsyncManualResetEvent _ready = new AsyncManualResetEvent(true);
    private readonly HashSet<long> _pinned = new HashSet<long>();
    private readonly Dictionary<long, DateTime> _lastAccess = new Dictionary<long, DateTime>();
    /// <summary>
    /// For each key, holds the parameter, hash, id and result of its last successful computation.
    /// </summary>
    private readonly Dictionary<T, Tuple<TParam, THash, long, TResult>> _cache = new Dictionary<T, Tuple<TParam, THash, long, TResult>>();
    private long _id = 0;
    private readonly AsyncSemaphore _concurrent;
    /// <summary>
    /// Counts operations between Enter and Leave; _ready is reset on the 0→1 step and set again on
    /// the 1→0 step.
    /// </summary>
    private int _operations = 0;
    
    protected ComputationCache()
    {
      _concurrent = new AsyncSemaphore(MaxThreads());
    }

    private async Task DeinitAsync(T o)
    {
      try
      {
        Enter();
        using (await LockKeyAsync(o))
        {
          await DeinitCoreAsync(o);
          // The key's lock is removed while still held, so waiters in LockKeyAsync find it stale
          // and register a fresh one.
          DeleteLockOf(o);
        }
      }
      finally
      {
        Leave();
      }
    }

    private async Task DeinitCoreAsync(T o)
    {
      var curr = GetCacheOf(o);
      if (curr != null)
      {
        var (_, _, id, result) = curr;
        try
        {
          await DeleteCacheAsync(o, result);
        }
        catch (Exception e)
        {
          RunningLog.Instance.LogException(e);
        }
        finally
        {
          // Bookkeeping is removed even when DeleteCacheAsync throws, in which case the exception
          // is only logged.
          lock (_localLocks)
          {
            _cache.Remove(o);
            _lastAccess.Remove(id);
            _pinned.Remove(id);
          }
        }
      }
    }
    
    public const long BadID = -1;

    protected static Func<T, T, bool> Comparator1 = EqualityComparer<T>.Default.Equals;
    protected static Func<TParam, TParam, bool> Comparator2 = EqualityComparer<TParam>.Default.Equals;
    protected static Func<TResult, TResult, bool> Comparator3 = EqualityComparer<TResult>.Default.Equals;

    protected abstract Task<THash> GetHashAsync(T o);

    protected abstract Task<TResult> CreateCacheAsync(T o, TParam param);

    protected abstract Task<bool> DeleteCacheAsync(T o, TResult result);
    
    protected abstract int MaxThreads();

    protected abstract int Capacity();

    private AsyncLock GetLockOf(T o)
    {
      lock (_localLocks)
      {
        if (_localLocks.ContainsKey(o))
        {
          return _localLocks[o];
        } 
        var la = new AsyncLock();
        _localLocks.Add(o, la);
        return la;
      }
    }

    private void DeleteLockOf(T o)
    {
      lock (_localLocks)
      {
        _localLocks.Remove(o);
      }
    }

    /// <summary>
    /// Loops because the lock object can be removed from _localLocks while this caller waits. The
    /// acquired lock is kept only if it is still the one registered for the key; otherwise it is
    /// released and the current one is tried.
    /// </summary>
    private async Task<IDisposable> LockKeyAsync(T o)
    {
      while (true)
      {
        var la = GetLockOf(o);
        var held = await la.LockAsync();
        lock (_localLocks)
        {
          if (_localLocks.TryGetValue(o, out var curr) && curr == la)
          {
            return held;
          }
        }
        held.Dispose();
      }
    }

    private void Enter()
    {
      if (Interlocked.Increment(ref _operations) == 1)
      {
        _ready.Reset();
      }
    }

    private void Leave()
    {
      if (Interlocked.Decrement(ref _operations) == 0)
      {
        _ready.Set();
      }
    }

    public Task WaitUntilCompletedAsync()
    {
      return _ready.WaitAsync();
    }

    public void Pin(long id)
    {
      lock (_localLocks)
      {
        _pinned.Add(id);
      }
    }

    public void Unpin(long id)
    {
      lock (_localLocks)
      {
        _pinned.Remove(id);
      }
    }

    /// <summary>
    /// The caller must already hold the _localLocks monitor.
    /// </summary>
    private void AccessCore(long id)
    {
      if (_lastAccess.ContainsKey(id))
      {
        _lastAccess[id] = DateTime.UtcNow;
        return;
      }
      _lastAccess.Add(id, DateTime.UtcNow);
    }

    private void AddCacheOf(T o, TParam param, THash hash, TResult result, long id, bool pin = false)
    {
      lock (_localLocks)
      {
        _cache.Add(o, new Tuple<TParam, THash, long, TResult>(param, hash, id, result));
        AccessCore(id);
        if (pin)
        {
          _pinned.Add(id);
        }
      }
    }

    private Tuple<TParam, THash, long, TResult> GetCacheOf(T o)
    {
      lock (_localLocks)
      {
        // Found by a linear scan using Comparator1 rather than the dictionary's own lookup; a hit
        // also refreshes the entry's access time.
        var res = _cache.FirstOrDefault(h => Comparator1(h.Key, o)).Value;
        if (res != null)
        {
          AccessCore(res.Item3);
        }
        return res;
      }
    }

    private async Task CompactAsync()
    {
      var capacity = Capacity();
      var deleting = true;
      while (deleting)
      {
        var select = default(T); 
        lock (_localLocks)
        {
          var toDelete = _cache
            .OrderBy(e => _lastAccess[e.Value.Item3])
            .Where(e => !_pinned.Contains(e.Value.Item3))
            .ToArray();
          // Capacity is compared with the number of tracked ids. For example, with capacity 2 and
          // three entries, the oldest unpinned entry is evicted and the check repeats, stopping
          // once the count fits or only pinned entries remain.
          deleting = _lastAccess.Count > capacity && toDelete.Length != 0;
          if (deleting)
          {
            select = toDelete[0].Key;
          }
        }
        if (deleting)
        {
          await DeinitAsync(select);
        }
      }
    }

    public async Task<long> InitAsync(T o, TParam param, bool pin = false)
    {
      long newId;
      try
      {
        Enter();
        var requestH = await GetHashAsync(o);
        using (await LockKeyAsync(o))
        {
          var curr = GetCacheOf(o);
          if (curr != null)
          {
            var (currParam, currH, id, _) = curr;
            // The entry is reused only when both the hash and the parameter match; otherwise the
            // old result is deleted and rebuilt.
            if (requestH.CompareTo(currH) == 0 && Comparator2(param, currParam))
            {
              return id;
            }
          }
          await DeinitCoreAsync(o);
          TResult result;
          try
          {
            await _concurrent.WaitAsync();
            result = await CreateCacheAsync(o, param);
          }
          finally
          {
            _concurrent.Release();
          }
          // A default result counts as a failure: nothing is cached, BadID is returned and
          // compaction is skipped.
          if (Comparator3(result, default))
          {
            return BadID;
          }
          newId = Interlocked.Increment(ref _id);
          // Skips BadID should the counter ever wrap round to -1.
          if (newId == BadID)
          {
            newId = Interlocked.Increment(ref _id);
          }
          AddCacheOf(o, param, requestH, result, newId, pin);
        } 
      }
      finally
      {
        Leave();
      }
      // Runs after Leave has been called, outside this key's lock.
      await CompactAsync();
      return newId;
    }

    public TResult GetResultOf(long id)
    {
      lock (_localLocks)
      {
        var res = _cache.FirstOrDefault(
          h => h.Value.Item3 == id).Value;
        // An unknown or evicted id yields default.
        return res != null ? res.Item4 : default;
      }
    }
    
  }
}
