/*
 * Expandable managed data service whose range fetch and extra condition come from delegates
 * supplied at construction. Change notifications for dependents are forwarded to a parent once
 * SetParentDataService has been called.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.DataServices;

public class ExpandableManagedCodeDataService<TData> : ExpandableManagedDataService<TData>, ICodeDataService where TData : class, IPropertyChanged
{   
    protected override Task<IReadOnlyCollection<TData>> RangeRefreshImplAsync(DateTime from, DateTime to)
    {
        return _refresher.Invoke(from, to);
    }

    protected override bool CheckConditions()
    {
        // The checker runs first; when it returns false the base conditions are not evaluated.
        return _checker.Invoke() && base.CheckConditions();
    }

    public ExpandableManagedCodeDataService(Func<TData, DateTime> key, Action onChange, Func<DateTime, DateTime, Task<IReadOnlyCollection<TData>>> refresher, Func<bool> checker) : base(key, onChange)
    {
        _refresher = refresher;
        _checker = checker;
    }

    private readonly Func<bool> _checker;
    private readonly Func<DateTime, DateTime, Task<IReadOnlyCollection<TData>>> _refresher;

    private IParameterizedDataService? _parent;

    public void SetParentDataService(IParameterizedDataService parent)
    {
        _parent = parent;
    }

    protected override Task OnCastChanges2DependentAsync()
    {
        // Without a parent this completes at once and notifies nothing.
        return _parent?.CastChanges2DependentsAsync() ?? Task.CompletedTask;
    }
}
