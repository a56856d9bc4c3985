/*
 * Builds one expandable code data service per parameter through the supplied generator. Each child
 * gets the key, the change callback, and a range fetch and a checker that both close over its
 * parameter; syncing copies managed-property values with CopyTo.
 */
using System.Collections.Generic;

using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.DataServices;

public abstract class ExpandableManagedParameterizedDataService<TData, TParam, TService> : ParameterizedDataServiceBase<TData, DateTime, TParam, TService>
    where TData : class, IPropertyChanged where TService : ExpandableManagedCodeDataService<TData>
{
    private readonly Func<Func<TData, DateTime>, Action, Func<DateTime, DateTime, Task<IReadOnlyCollection<TData>>>, Func<bool>, TService> _generator;

    protected abstract Task<IReadOnlyCollection<TData>> RefreshImplAsync(DateTime from, DateTime to, TParam p);

    protected ExpandableManagedParameterizedDataService(Func<TData, DateTime> key, Action onChange, Func<Func<TData, DateTime>, Action, Func<DateTime, DateTime, Task<IReadOnlyCollection<TData>>>, Func<bool>, TService> generator) : base(key, (srcI, dstI) => srcI.CopyTo(dstI), onChange)
    {
        _generator = generator;
    }

    protected override TService InitDataService(TParam p)
    {
        // Bound to p, so each child fetches and checks only for its own parameter.
        return _generator(Key, OnChange, (from, to) => RefreshImplAsync(from, to, p), () => CheckImpl(p));
    }
}
