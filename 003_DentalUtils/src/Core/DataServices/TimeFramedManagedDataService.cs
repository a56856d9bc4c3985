/*
 * Loads time-stamped items for a chosen range and keeps up to MaxFrames earlier ranges ("frames"),
 * so switching back to exactly the same range reuses that frame and its items. The frame list runs
 * from least to most recently used. Its last entry is the current frame: RefreshImplAsync fills
 * it, and Close stores the finished result in it. A new frame first copies matching items from
 * finished frames it overlaps, and fetches only the sub-ranges still missing through
 * RangeRefreshImplAsync. Each access to the list holds a lock on it, and the awaits in
 * RefreshImplAsync run outside that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Dispatching;

namespace Dental.Utils.Core.DataServices
{
    public abstract class TimeFramedManagedDataService<TData, TKey> : ManagedDataService<TData, TKey>, ITimeFramedManagedDataServiceType<TData>, ITimeFramedManagedDataService where TData : class, IPropertyChanged
                                                                                             where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// Upper bound on kept frames; the oldest ones are evicted at the end of each
        /// SwitchTimeFrameAsync.
        /// </summary>
        public readonly int MaxFrames;
        /// <summary>
        /// Gives each item's time; it picks items for ranges copied between frames and orders
        /// refreshed results.
        /// </summary>
        public readonly Func<TData, DateTime> TimeF;
        /// <summary>
        /// Fetches the items of one sub-range. A single refresh may call it several times, once per
        /// missing interval and one after another.
        /// </summary>
        protected abstract Task<IReadOnlyCollection<TData>> RangeRefreshImplAsync(DateTime from, DateTime to);

        private readonly List<TimeFrame> _timeFrames = new List<TimeFrame>();

        protected TimeFramedManagedDataService(Func<TData, TKey> key, Action onChange, int maxFrames, Func<TData, DateTime> timeF) : base(key, onChange)
        {
            MaxFrames = maxFrames;
            TimeF = timeF;
        }

        public Task SwitchTimeFrameAsync(DateTime startUTC, DateTime endUTC)
        {
            // An empty or reversed range does nothing; this comparison happens before the
            // conversion to UTC.
            if (startUTC >= endUTC)
            {
                return Task.CompletedTask;
            }
            // ToUniversalTime treats Unspecified kind as local time.
            startUTC = startUTC.ToUniversalTime();
            endUTC = endUTC.ToUniversalTime();

            var requireRefresh = true;

            lock (_timeFrames)
            {
                for (var i = 0; i < _timeFrames.Count; i++)
                {
                    var timeFrame = _timeFrames[i];
                    // Only a frame with exactly these bounds is reused; frames that merely overlap
                    // or contain the range can only lend items to a new frame.
                    if (timeFrame.Check(startUTC, endUTC))
                    {
                        // Moving the hit to the end makes it the current frame and the last one to
                        // be evicted.
                        _timeFrames.RemoveAt(i);
                        _timeFrames.Add(timeFrame);
                        timeFrame.Apply(this);
                        requireRefresh = false;
                        break;
                    }
                }

                if (requireRefresh)
                {
                    var newFrame = new TimeFrame(startUTC, endUTC);
                    // Each finished frame that overlaps hands over its items and shrinks the
                    // ranges still to fetch; see TakeDataFrom.
                    foreach (var tf in _timeFrames)
                    {
                        newFrame.TakeDataFrom(tf, TimeF);
                    }
                    _timeFrames.Add(newFrame);
                    newFrame.Apply(this);
                }


                // Eviction starts at the front, with the least recently used frame; its items that
                // any remaining frame still holds are not disposed.
                while (_timeFrames.Count > MaxFrames)
                {
                    var first = _timeFrames[0];
                    _timeFrames.RemoveAt(0);
                    first.DisposeSomeData(_timeFrames);
                }
            }
            // Runs after the lock is released: a new frame goes through ExecuteRefreshAsync, a
            // reused one through ExecuteSwitchAsync.
            return requireRefresh ? ExecuteRefreshAsync() : ExecuteSwitchAsync();
        }

        protected override async Task<(IReadOnlyCollection<TData>, DateTime)> RefreshImplAsync()
        {
            // Taken before any fetch, so the stamp is never later than the moment the data was
            // read.
            var timeStamp = DateTime.UtcNow;
            TimeFrame last = null;
            lock (_timeFrames)
            {
                if (_timeFrames.Any())
                {
                    last = _timeFrames.Last();
                }
            }
            // With no frame there is nothing to load, so a null collection is returned with the
            // current time.
            if (last == null)
            {
                return (null, timeStamp);
            }
            // total starts as a copy of the frame's own items. Only the returned intervals are
            // fetched, one request each, awaited in turn.
            var (ranges, total) = last.GetIntervalsAndTotal();
            foreach (var range in ranges)
            {
               var data = await RangeRefreshImplAsync(range.Item1, range.Item2);
               total.AddRange(data);
            }
            // Distinct drops items that compare equal, such as one object copied in from two
            // overlapping frames; the result is then ordered by TimeF.
            total = total.Distinct().OrderBy(TimeF).ToList();
            return (total, timeStamp);
        }

        protected override void CleanAdditionalAttributes()
        {
            // Disposes the items of every frame and forgets all frames, so CheckConditions fails
            // until a frame is added again.
            lock (_timeFrames)
            {
                foreach (var tf in _timeFrames)
                {
                    tf.DisposeData();
                }

                _timeFrames.Clear();
            }
            base.CleanAdditionalAttributes();
        }

        protected override bool CheckConditions()
        {
            if (!base.CheckConditions())
            {
                return false;
            }

            // No refresh can run before a frame exists, that is, before SwitchTimeFrameAsync or
            // FakeTimeFrame has been called.
            lock (_timeFrames)
            {
                return _timeFrames.Any();
            }
        }

        protected override void Close(DataSnapshot<TData> original)
        {
            base.Close(original);
            lock (_timeFrames)
            {
                // The result goes to whichever frame is last when Close runs, which also ends that
                // frame's loading state.
                if (_timeFrames.Any())
                {
                    _timeFrames.Last().SyncWithResult(original);
                }
            }
        }

        public bool HasTimeFrame()
        {
            lock (_timeFrames)
            {
                return _timeFrames.Any();
            }
        }

        /// <summary>
        /// Adds a frame whose bounds are two reads of DateTime.UtcNow, without applying it or
        /// trimming the list. This lets CheckConditions pass and gives RefreshImplAsync a last
        /// frame, whose first refresh asks RangeRefreshImplAsync for that moment only.
        /// </summary>
        protected void FakeTimeFrame()
        {
            lock (_timeFrames)
            {
                _timeFrames.Add(new TimeFrame(DateTime.UtcNow, DateTime.UtcNow));
            }
        }

        #region TimeFrame

        /// <summary>
        /// _intervals holds the ranges still to load; a frame with none and no fetch in progress is finished. _emptied marks
        /// a frame fully covered by other frames' data, so its next refresh fetches nothing.
        /// </summary>
        private class TimeFrame : IDisposable
        {
            private readonly DateTime _startUTC;
            private readonly DateTime _endUTC;
            /// <summary>
            /// Null until SyncWithResult stores a snapshot's time; Apply hands this value to the
            /// service.
            /// </summary>
            private DateTime? _timeStampUTC;
            private bool _emptied = false;
            /// <summary>
            /// True from the moment GetIntervalsAndTotal hands out ranges until SyncWithResult;
            /// while true, the frame can't lend items.
            /// </summary>
            private bool _loading = false;

            private readonly List<TData> _data = new List<TData>();
            private readonly List<Tuple<DateTime, DateTime>> _intervals = new List<Tuple<DateTime, DateTime>>();

            

            public TimeFrame(DateTime startUtc, DateTime endUtc)
            {
                _startUTC = startUtc;
                _endUTC = endUtc;
                // A new frame starts with its whole range pending.
                _intervals.Add(new Tuple<DateTime, DateTime>(startUtc, endUtc));
            }

            public void Dispose()
            {
                _data.Clear();
                _intervals.Clear();
            }

            /// <summary>
            /// Replaces the items with the snapshot's data and ends loading, which makes the frame
            /// finished.
            /// </summary>
            public void SyncWithResult(DataSnapshot<TData> snapshot)
            {
                _data.Clear();
                _data.AddRange(snapshot.Data);
                _timeStampUTC = snapshot.Origin.UpdateTimeStampUTC;
                _loading = false;
            }

            public bool Check(DateTime startUTC, DateTime endUTC)
            {
                return _startUTC.Equals(startUTC) && _endUTC.Equals(endUTC);
            }

            public void Apply(TimeFramedManagedDataService<TData, TKey> dst)
            {
                dst.UpdateTimeStampUTC = _timeStampUTC;
                dst.TimeFrameData = _data;
            }

            public void ForceRefresh()
            {
                _timeStampUTC = null;
                _data.Clear();
                _intervals.Clear();
                _emptied = false;
            }

            public Tuple<List<Tuple<DateTime, DateTime>>, List<TData>> GetIntervalsAndTotal()
            {
                // The frame is fully covered by borrowed items, so this refresh fetches nothing.
                // Clearing the flag means the next refresh reloads the whole range.
                if (_emptied)
                {
                    _emptied = false;
                    return new Tuple<List<Tuple<DateTime, DateTime>>, List<TData>>(new List<Tuple<DateTime, DateTime>>(), new List<TData>(_data));
                }
                // A finished frame reloads its full range from scratch, with no carried-over
                // items.
                if (!_intervals.Any())
                {
                    return new Tuple<List<Tuple<DateTime, DateTime>>, List<TData>>(
                        new List<Tuple<DateTime, DateTime>>() {new Tuple<DateTime, DateTime>(_startUTC, _endUTC)}, new List<TData>());
                }
                // Pending ranges are handed out once and cleared here; the frame then counts as
                // loading until SyncWithResult.
                var requireRefresh = new List<Tuple<DateTime, DateTime>>(_intervals);
                _intervals.Clear();
                _loading = true;
                return new Tuple<List<Tuple<DateTime, DateTime>>, List<TData>>(requireRefresh, new List<TData>(_data));
            }

            /// <summary>
            /// Example: this frame spans 10:00–14:00, all pending, and a finished frame spans
            /// 12:00–16:00. The overlap 12:00–14:00 leaves 10:00–12:00 pending and copies that
            /// frame's items timed from 12:00 to 14:00.
            /// </summary>
            public void TakeDataFrom(TimeFrame other, Func<TData, DateTime> timeF)
            {
                if (other._intervals.Any() || other._loading)
                {
                    return; //we cant take data from non-finished frames
                }

                DateTime Min(DateTime h, DateTime m) => h > m ? m : h;
                DateTime Max(DateTime n, DateTime o) => n < o ? o : n;

                // Overlap of the two frames' full bounds. Frames that only touch give a
                // zero-length overlap, which passes this check but copies nothing below.
                var inter = new Tuple<DateTime, DateTime>(Max(other._startUTC, _startUTC), Min(other._endUTC,_endUTC));
                if (inter.Item1 > inter.Item2)
                {
                    return; //no intersection
                }

                var intersections = new List<Tuple<DateTime, DateTime>>();
                var newIntervals = new List<Tuple<DateTime, DateTime>>();

                foreach (var interval in _intervals)
                {
                    var intersection = new Tuple<DateTime, DateTime>(Max(inter.Item1, interval.Item1), Min(inter.Item2, interval.Item2));
                    // A pending range outside the overlap, or touching it at a single instant,
                    // stays pending unchanged.
                    if (intersection.Item1 >= intersection.Item2)
                    {
                        newIntervals.Add(interval);
                        continue;
                    }

                    // The parts of the pending range before and after the overlap remain to be
                    // fetched.
                    if (interval.Item1 < intersection.Item1)
                    {
                        newIntervals.Add(new Tuple<DateTime, DateTime>(interval.Item1, intersection.Item1));
                    }
                    if (intersection.Item2 < interval.Item2)
                    {
                        newIntervals.Add(new Tuple<DateTime, DateTime>(intersection.Item2, interval.Item2));
                    }
                    intersections.Add(intersection);
                }

                foreach (var interval in intersections)
                {
                    // Both ends of the intersection are inclusive.
                    _data.AddRange(other._data.Where(d => interval.Item1 <= timeF(d) && timeF(d) <= interval.Item2));
                }
                _intervals.Clear();
                _intervals.AddRange(newIntervals);
                // Nothing is left to fetch, so the next GetIntervalsAndTotal returns the borrowed
                // items without a request.
                if (!newIntervals.Any())
                {
                    _emptied = true;
                }

                // Merges pending ranges that share an endpoint, e.g. 10:00–11:00 and 11:00–12:00
                // become 10:00–12:00; overlapping ranges without a shared endpoint stay separate.
                // j-- revisits the slot that the removal shifted.
                for (var i = 0; i < _intervals.Count; i++)
                {
                    var first = _intervals[i];
                    for (var j = i + 1; j < _intervals.Count; j++)
                    {
                        var second = _intervals[j];
                        if (first.Item2 != second.Item1 && first.Item1 != second.Item2)
                        {
                            continue;
                        }
                        first = new Tuple<DateTime, DateTime>(Min(first.Item1, second.Item1), Max(first.Item2, second.Item2));
                        _intervals[i] = first;
                        _intervals.RemoveAt(j);
                        j--;
                    }
                }
            }

            public void DisposeData()
            {
                foreach (var data in _data)
                {
                    (data as IDisposable)?.Dispose();
                }
                Dispose();
            }

            public void DisposeSomeData(List<TimeFrame> remaining)
            {
                // Except removes each item that a remaining frame also holds, by TData's equality,
                // so shared items stay alive; with no remaining frames, all items are disposed.
                foreach (var data in remaining.Aggregate((IEnumerable<TData>)_data, (current, tf) => current.Except(tf._data)))
                {
                    (data as IDisposable)?.Dispose();
                }
                Dispose();
            }
        }

        #endregion
    }
}
