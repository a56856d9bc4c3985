/*
 * Keeps one time-framed data service per parameter value, each built by a caller-supplied factory
 * with a range loader and a check bound to that parameter. Subclasses implement RefreshImplAsync
 * for a parameter and time range. They may add dependencies or turn time frames off for particular
 * parameters. Timestamps are read from each inner service rather than stored here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.DataServices
{
    public abstract class TimeFramedManagedParameterizedDataService<TData, TKey, TParam, TService> : ParameterizedDataServiceBase<TData, TKey, TParam, TService>
        where TData : class, IPropertyChanged
        where TKey : IEquatable<TKey>
        where TService : TimeFramedManagedCodeDataService<TData, TKey>
    {
        private readonly Func<Func<TData, TKey>, Action, int, Func<TData, DateTime>, Func<DateTime, DateTime, Task<IReadOnlyCollection<TData>>>, Func<bool>, TService> _generator;
        private readonly int _maxFrames;
        private readonly Func<TData, DateTime> _timeF;

        protected TimeFramedManagedParameterizedDataService(
            Func<TData, TKey> key, 
            Action onChange, 
            int maxFrames,
            Func<TData, DateTime> timeF,
            Func<Func<TData, TKey>, Action, int, Func<TData, DateTime>, Func<DateTime, DateTime, Task<IReadOnlyCollection<TData>>>, Func<bool>, TService> generator) : base(key, (srcI, dstI) => srcI.CopyTo(dstI), onChange)
        {
            _generator = generator;
            _maxFrames = maxFrames;
            _timeF = timeF;
        }

        protected override TService InitDataService(TParam p)
        {
            var res = new List<IDataService>();
            GenerateDependencies(p, res);
            // The lambdas capture p, so each inner service loads and checks only for its own
            // parameter; Key and OnChange come from this service.
            var ds = _generator(Key, OnChange, _maxFrames, _timeF, (from, to) => RefreshImplAsync(from, to, p), () => CheckImpl(p));
            if (!AllowsTimeFrames(p))
            {
                ds.DisableTimeFrames();
            }
            foreach (var dependency in res)
            {
                // Each dependency gathered by GenerateDependencies is registered against the new
                // service before it is returned.
                AllDataServices.Instance.AddDependency(ds, dependency);
            }
            return ds;
        }

        protected virtual void GenerateDependencies(TParam p, List<IDataService> dependencies)
        {
        }

        protected override DateTime? GetTimeStamp(TParam p)
        {
            return GetDataService(p).UpdateTimeStampUTC;
        }

        /// <summary>
        /// Left empty because the timestamp lives in the inner service, where GetTimeStamp reads
        /// it.
        /// </summary>
        protected override void SetTimeStamp(TParam p, DateTime t)
        {
        }

        protected abstract Task<IReadOnlyCollection<TData>> RefreshImplAsync(DateTime from, DateTime to, TParam p);

        /// <summary>
        /// Returning false makes InitDataService call DisableTimeFrames on that parameter's
        /// service.
        /// </summary>
        protected virtual bool AllowsTimeFrames(TParam p)
        {
            return true;
        }
    }
}
