/*
 * Drives a ComputationCache through a small subclass that records each create and delete. It
 * checks that a result is reused while the key's hash and the parameter stay the same, and is
 * rebuilt, with the old one deleted, when the hash changes. Eviction waits until the capacity is
 * passed, and a null result gives BadID and is not stored.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.VisLib.Core;
using Xunit;

namespace Dental.Tests.DentalVisLib;

public class ComputationCacheTests
{
    /// <summary>
    /// Caches the length of a key times a factor; the key's hash is set by the test.
    /// </summary>
    private sealed class LengthCache : ComputationCache<string, int, int, string>
    {
        /// <summary>
        /// A key missing here gets hash 0, so a key is unchanged until the test assigns it a hash.
        /// </summary>
        public readonly Dictionary<string, int> Hashes = new();
        public readonly List<string> Created = new(), Deleted = new();
        protected override Task<int> GetHashAsync(string o) => Task.FromResult(Hashes.GetValueOrDefault(o));
        protected override Task<string> CreateCacheAsync(string o, int factor)
        {
            Created.Add(o);
            // A factor of 0 gives a null result. Otherwise the result is the key length times the
            // factor, so "tooth" with factor 2 gives "10".
            return Task.FromResult(factor == 0 ? null : (o.Length * factor).ToString());
        }
        protected override Task<bool> DeleteCacheAsync(string o, string result) { Deleted.Add(result); return Task.FromResult(true); }
        protected override int MaxThreads() => 2;
        protected override int Capacity() => 30;
    }

    [Fact]
    public async Task AResultIsReusedUntilTheKeyOrItsParameterChanges()
    {
        var cache = new LengthCache();
        var id = await cache.InitAsync("tooth", 2);
        Assert.Equal("10", cache.GetResultOf(id));
        // The same key and parameter return the same id, and nothing is created a second time.
        Assert.Equal(id, await cache.InitAsync("tooth", 2));
        Assert.Single(cache.Created);

        // A new hash for the same key creates a new entry, deletes the old result "10", and leaves
        // the old id with no result.
        cache.Hashes["tooth"] = 1;
        var changed = await cache.InitAsync("tooth", 2);
        Assert.NotEqual(id, changed);
        Assert.Equal(new[] { "10" }, cache.Deleted);
        Assert.Null(cache.GetResultOf(id));

        // A different parameter for the same key is a separate entry, with 5 times 3 giving "15".
        var other = await cache.InitAsync("tooth", 3);
        Assert.Equal("15", cache.GetResultOf(other));
    }

    [Fact]
    public async Task EntriesAreEvictedOnlyBeyondTheCapacity()
    {
        var cache = new LengthCache();
        for (var i = 0; i < 30; i++)
            await cache.InitAsync("key" + i, 1);
        Assert.Empty(cache.Deleted);

        await cache.InitAsync("key30", 1);
        // The 31st entry exceeds the capacity of 30 and evicts one result, "4". That result
        // belongs to one of the four-character keys key0 to key9.
        Assert.Equal(new[] { "4" }, cache.Deleted);
    }

    [Fact]
    public async Task ADefaultResultFailsAndIsNotCached()
    {
        var cache = new LengthCache();
        Assert.Equal(LengthCache.BadID, await cache.InitAsync("gum", 0));
        Assert.Equal(LengthCache.BadID, await cache.InitAsync("gum", 0));
        // Each failed call runs the creation again, because the null result was not kept.
        Assert.Equal(2, cache.Created.Count);
    }
}
