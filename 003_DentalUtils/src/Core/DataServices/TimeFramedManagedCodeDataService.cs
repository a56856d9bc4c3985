/*
 * Time-framed managed data service whose range loading and extra readiness condition come from
 * delegates passed to the constructor, and which forwards change notifications to the
 * parameterized parent that owns it, if one is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.DataServices;

public class
    TimeFramedManagedCodeDataService<TData,TKey>: TimeFramedManagedDataService<TData,TKey>, ICodeDataService
    where TData:class, IPropertyChanged where TKey:IEquatable<TKey>
    {
    private readonly Func<bool> _checker;
    private IParameterizedDataService _parent;

    public TimeFramedManagedCodeDataService(Func<TData, TKey> key, Action onChange, int maxFrames,
        Func<TData, DateTime> timeF, Func<DateTime, DateTime, Task<IReadOnlyCollection<TData>>> refresher,
        Func<bool> checker
        )
        : base(key, onChange, maxFrames, timeF) {
        _refresher = refresher;
        _checker = checker;
    }

    private readonly Func<DateTime, DateTime, Task<IReadOnlyCollection<TData>>> _refresher;



    protected override Task<IReadOnlyCollection<TData>> RangeRefreshImplAsync(DateTime from, DateTime to) => _refresher.Invoke(from, to);

    /// <summary>
    /// Both the supplied checker and the base conditions must hold. The checker runs first, so the
    /// base check is skipped when it returns false.
    /// </summary>
    protected override bool CheckConditions() => _checker.Invoke() && base.CheckConditions();

    public void SetParentDataService(IParameterizedDataService parent) => _parent = parent;

    /// <summary>
    /// Without a parent this completes immediately. With one, the parent's dependents are notified.
    /// </summary>
    protected override Task OnCastChanges2DependentAsync() => _parent?.CastChanges2DependentsAsync() ?? Task.CompletedTask;

    public void DisableTimeFrames() => FakeTimeFrame();
}
