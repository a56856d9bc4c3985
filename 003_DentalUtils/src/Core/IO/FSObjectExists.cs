/*
 * Tracks whether file-system paths exist as observable nullable flags, sharing one instance per
 * lowercased path and checking them in batches. Query returns the shared instance from Globals and
 * queues a newly created one in ToUpdate. Every 5 seconds a timer drains ToUpdate and makes one
 * batched existence call, then writes each result back by position. A null in Exists means unknown
 * or pending, and UpdateNoWait and Dispose both reset it to null. Dispose removes the path from
 * Globals, so the next Query for that path creates and queues a fresh instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Y = Dental.Utils.MVVM.ManagedProperties.Property<bool?>;

namespace Dental.Utils.Core.IO;

public class FSObjectExists : IDisposable
{
    /// <summary>
    /// Keyed by the lowercased path, so "C:\A.txt" and "c:\a.txt" resolve to the same instance.
    /// </summary>
    private static readonly ConcurrentDictionary<string, FSObjectExists> Globals = new();

    private static readonly AsyncTaskTimer Grouper;

    static FSObjectExists()
    {
        // ToUpdate is declared below, but static field initializers run before this constructor
        // body, so the bag already exists when the timer is built.
        Grouper = new AsyncTaskTimer(() =>
        {
            var l = new List<FSObjectExists>();

            while (true)
            {
                // Drains every queued entry for this tick. An instance queued twice before a tick
                // appears twice in the batch and is set twice.
                if (!ToUpdate.TryTake(out var e))
                {
                    break;
                }

                l.Add(e);
            }

            return UpdateAsync(l);
        }, TimeSpan.FromSeconds(5)) { Enabled = true };
    }

    private static readonly ConcurrentBag<FSObjectExists> ToUpdate = new();
    public readonly string Path;
    public readonly Y Exists;

    /// <summary>
    /// Maps exactly "T" to true and "F" to false; any other string, including lowercase "t", gives
    /// null.
    /// </summary>
    private static bool? Shortcut(string o)
    {
        if (string.Equals(o, "T"))
        {
            return true;
        }

        if (string.Equals(o, "F"))
        {
            return false;
        }

        return null;
    }

    private FSObjectExists(string path)
    {
        Path = path;

        Exists = new Y();
    }

    [Obsolete("This method incurs severe performance overhead, use UpdateNoWait() instead.")]
    public async Task UpdateAsync()
    {
        // Clears to null first so observers see a pending state while the single-path check runs.
        Exists.Set(null);

        var b = await DataStorage.FSObjectExistsAsync(Path);
        Exists.Set(b);
    }

    public void UpdateNoWait()
    {
        Exists.Set(null);

        // Only queued here; the value stays null until the next timer tick, at most about 5
        // seconds later.
        ToUpdate.Add(this);
    }

    private static async Task UpdateAsync(IReadOnlyList<FSObjectExists> all)
    {
        // Idle ticks with nothing queued return here without a storage call.
        if (all.Count == 0)
        {
            return;
        }

        var t = await DataStorage.FSObjectsExistAsync(all.Select(h => h.Path).ToArray());

        // Results are matched by index, so t[c] is written to all[c]; the array must follow the
        // order of the paths sent.
        for (var c = 0; c < all.Count; c++)
        {
            all[c].Exists.Set(t[c]);
        }
    }

    public void Dispose()
    {
        Exists.Set(null);

        Globals.TryRemove(Path, out _);
    }

    public static void UpdateAllNoWait()
    {
        // Runs in the background over a snapshot of all live instances and skips the ToUpdate
        // queue, so the refresh is not delayed by the timer.
        Task.Run(() => UpdateAsync(Globals.Values.ToArray()));
    }

    public static FSObjectExists Query(string path)
    {
        var s = path.ToLowerInvariant();
        // A candidate is built before GetOrAdd; if the path is already registered, the candidate
        // is dropped and the existing instance is returned.
        var s2 = new FSObjectExists(s);

        var o = Globals.GetOrAdd(s, s2);

        // Only a newly inserted instance is queued for its first check; a reused one keeps its
        // current value.
        if (ReferenceEquals(s2, o))
        {
            ToUpdate.Add(s2);
        }

        return o;
    }

    /// <summary>
    /// Swaps o atomically to the instance for path and disposes the previous one. If both refer to
    /// the same shared instance, that instance is kept and not disposed.
    /// </summary>
    public static void Query(string path, ref FSObjectExists o)
    {
        var s2 = Query(path);

        var old = Interlocked.Exchange(ref o, s2);

        // On the first call o is null, so old is null and nothing is disposed.
        if (!ReferenceEquals(old, s2))
        {
            old?.Dispose();
        }
    }
}
