/*
 * Caches items keyed by a DateTime and grows the covered range on demand. EnsureDataRangeAsync
 * converts the bounds to UTC, only ever widens the requested range, and refreshes when either
 * bound moved outward. The refresh reuses the cache and fetches just the missing edges when both
 * bounds and cached items exist, otherwise it fetches the whole range; either way the cache and
 * its committed range are replaced together. The range never shrinks until cleaning resets it to
 * the current UTC date.
 */
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.DataServices;

public abstract class ExpandableManagedDataService<TData> : ManagedDataService<TData, DateTime>, IExpandableManagedDataServiceType<TData> where TData : class, IPropertyChanged
{
    public Task EnsureDataRangeAsync(DateTime min, DateTime max)
    {
        min = min.ToUniversalTime();
        max = max.ToUniversalTime();
        bool refreshNeeded = false;
        // _previous also serves as the lock for all range fields, shared with the refresh and the
        // reset.
        lock (_previous)
        {
            // Example: requested days 1 to 31; a call for days 10 to 40 keeps the minimum, raises
            // the maximum to 40 and refreshes; a later call for days 5 to 20 refreshes only
            // because 5 lowers the minimum.
            if (_requestedMin == null)
            {
                _requestedMin = min;
                refreshNeeded = true;
            }
            else if (_requestedMin > min)
            {
                _requestedMin = min;
                refreshNeeded = true;
            }

            if (_requestedMax == null)
            {
                _requestedMax = max;
                refreshNeeded = true;
            }
            else if (_requestedMax < max)
            {
                _requestedMax = max;
                refreshNeeded = true;
            }
        }

        return refreshNeeded ? ExecuteRefreshAsync() : Task.CompletedTask;
    }

    /// <summary>
    /// Committed range the cached items cover; starts at, and is reset to, the current UTC date.
    /// </summary>
    private DateTime _min, _max;
    private readonly List<TData> _previous = new();
    /// <summary>
    /// Requested bounds; null until the first request or refresh, afterwards only widened.
    /// </summary>
    private DateTime? _requestedMin, _requestedMax;

    protected abstract Task<IReadOnlyCollection<TData>> RangeRefreshImplAsync(DateTime from, DateTime to);

    protected override async Task<(IReadOnlyCollection<TData>, DateTime)> RefreshImplAsync()
    {
        var timeStamp = DateTime.UtcNow;
        DateTime localMax;
        DateTime? localRMax;
        DateTime localMin;
        DateTime? localRMin;
        // The request and the cache are read here; the committed range is widened only together
        // with the cache, once the fetch has succeeded.
        List<TData> cached;
        lock (_previous)
        {
            localMax = _max;
            localMin = _min;
            localRMax = _requestedMax;
            localRMin = _requestedMin;

            // With no request yet, the committed bound becomes the requested one so later calls
            // compare against it.
            if (localRMin == null)
            {
                _requestedMin = localMin;
            }

            if (localRMax == null)
            {
                _requestedMax = localMax;
            }

            cached = new(_previous);
        }

        // Example: a cache covering days 10 to 20 and a request for 5 to 25 fetch days 5 to 10 and
        // 20 to 25 and append them to the cached items.
        if (localRMax != null && localRMin != null && cached.Any())
        {
            List<TData> result = new(cached);

            if (localRMin.Value < localMin)
            {
                var r = await RangeRefreshImplAsync(localRMin.Value, localMin);
                result.AddRange(r);
            }
            
            if (localRMax.Value > localMax)
            {
                var r = await RangeRefreshImplAsync(localMax, localRMax.Value);
                result.AddRange(r);
            }

            {
                List<TData> result2 = new();
                HashSet<DateTime> set = new();
                // Keeps the first item per key, so cached items win over fetched items with the
                // same key, such as at shared boundary days; the result is then sorted by key.
                foreach (var d in result)
                {
                    if (set.Add(Key(d)))
                    {
                        result2.Add(d);
                    }
                }

                result = result2.OrderBy(t => Key(t)).ToList();
            }
            // The cache and its range are replaced together under the lock, after the awaits.
            lock (_previous)
            {
                // The committed range becomes the union of the old and requested ranges; a
                // narrower request leaves it unchanged.
                _min = localRMin.Value < localMin ? localRMin.Value : localMin;
                _max = localRMax.Value > localMax ? localRMax.Value : localMax;
                _previous.Clear();
                _previous.AddRange(result);
            }
            return (result, timeStamp);
        }

        // Reached with an empty cache or a missing bound; the fetch covers the committed range
        // widened to the request.
        if (localRMin != null && localRMin.Value < localMin)
        {
            localMin = localRMin.Value;
        }

        if (localRMax != null && localRMax.Value > localMax)
        {
            localMax = localRMax.Value;
        }
        
        {
            var result = (await RangeRefreshImplAsync(localMin, localMax)).OrderBy(t => Key(t)).ToList();
            lock (_previous)
            {
                _min = localMin;
                _max = localMax;
                _previous.Clear();
                _previous.AddRange(result);
            }
            return (result, timeStamp);
        }
    }

    protected override void CleanAdditionalAttributes()
    {
        lock (_previous)
        {
            // Range and cache are reset together, just as the refresh replaces them together.
            _max = _min = DateTime.UtcNow.Date;
            _previous.Clear();
        }
        
        base.CleanAdditionalAttributes();
    }

    protected override bool CheckConditions()
    {
        // Reports false until both bounds are set, either by EnsureDataRangeAsync or by a refresh
        // copying the committed range into them.
        return base.CheckConditions() && _requestedMax != null && _requestedMin != null;
    }

    protected ExpandableManagedDataService(Func<TData, DateTime> key, Action onChange) : base(key, onChange)
    {
        _max = _min = DateTime.UtcNow.Date;
    }
}
