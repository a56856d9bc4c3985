/*
 * Asynchronous managed property that, when a set goes ahead, runs a fixed pipeline: synchronous
 * dependents, async type casts, async dependent properties, then the user callback with the
 * previous and current values. When the constructor args mark it thread-safe, that pipeline is
 * serialized through an AsyncLock. Auto-computed properties recompute themselves before raising
 * their changed event, and a counter blocks reentrant recomputation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.Utils.MVVM.ManagedProperties;

public class AsyncProperty<T> : PropertyBase<T>, IAsyncPropertyByType<T>
{
    #region NESTED

    public delegate Task OnChangedAsync();

    public delegate Task OnChangedAsyncEx(AsyncProperty<T> self);

    public delegate Task OnChangedAsyncExEx(T previous, T current);

    #endregion

    private readonly AsyncPropertyCA<T> _asyncCtorArgs;
    private readonly AsyncLock _lock;
    /// <summary>
    /// Counts concurrent or nested recompute calls; only the call that raises it from 0 to 1
    /// recomputes.
    /// </summary>
    private int _stackLevelAutocomputed;
    public AsyncProperty(AsyncPropertyCA<T> asyncCtorArgs) : this(asyncCtorArgs, false) { }

    public AsyncDependencies AsyncDependencies { get; } = new();
    public AsyncTypeCasts AsyncTypeCasts { get; } = new();

    protected AsyncProperty(AsyncPropertyCA<T> asyncCtorArgs, bool overridden) : base(asyncCtorArgs, null, true)
    {
        _asyncCtorArgs = asyncCtorArgs;
        IsAsync = true;
        // The lock exists only when ThreadSafe is set, and GetAsyncCallback checks the same flag
        // before using it.
        _lock = _asyncCtorArgs?.ThreadSafe ?? false ? new AsyncLock() : null;
        if (_asyncCtorArgs?.NoAsyncCallback ?? true) LogStacktrace("AsyncProperty can be downgraded to a synchronous property");
        Initialize(overridden);
    }

    [Obsolete("The property must be synchronous too.", true)]
    protected AsyncProperty(PropertyCA<T> a) : this(null, false)
    {
    }

    public Task SetAsync(T value, bool enforce = false, bool callCallback = true, bool fromCode = true)
    {
        // When DefaultSetter returns true, the call ends with a completed task and no callbacks
        // run.
        if (DefaultSetter(value, enforce, fromCode)) return Task.CompletedTask;
        return GetAsyncCallback(enforce, callCallback, fromCode);
    }

    public async Task GetAsyncCallback(bool enforce, bool callCallback, bool fromCode)
    {
        if (_asyncCtorArgs?.ThreadSafe ?? false)
            using (await _lock.LockAsync())
            {
                await CoreCallbackAsync(callCallback);
            }
        else
            await CoreCallbackAsync(callCallback);
    }

    private async Task CoreCallbackAsync(bool callCallback)
    {
        // Each stage is awaited before the next one starts, so dependents are updated before the
        // user callback runs.
        DependentCallback();
        await AsyncTypeCasts.SideEffectAsync(this);
        await AsyncDependencies.SideEffectAsync(0);
        await (_asyncCtorArgs?.GetCallbackAsync(callCallback, this, _previous, _value) ?? Task.CompletedTask);
    }

    public T Value => _value;

    /// <summary>
    /// A set through the base class starts the async set on the thread pool with fromCode false and
    /// returns without waiting for the callbacks.
    /// </summary>
    protected override void SetInternal(T value) => Task.Run(() => SetAsync(value, fromCode: false));

    public Task UpdateSelfAndDependentAsync() => CallChangedEventAsync();

    public async Task CallChangedEventAsync()
    {
        await AutocomputedSideEffectAsync();
        CallChangedEvent();
    }

    private async Task AutocomputedSideEffectAsync()
    {

        if (!AutoComputed) return;
        int stackLevel = Interlocked.Increment(ref _stackLevelAutocomputed);
        try
        {
            if (stackLevel is 1)
            {
                InAutoComputation = true;
                // Default is passed as the value; for args built by AsyncAutoCompute, the compute
                // lambda in the validator slot ignores its input and produces the value.
                await SetAsync(value: default, enforce: false);
                InAutoComputation = false;
            }
        }
        finally
        {
            Interlocked.Decrement(ref _stackLevelAutocomputed);
        }
    }

    protected override void DisposeManaged()
    {
        AsyncTypeCasts.Clear();
        AsyncDependencies.Clear();
        base.DisposeManaged();
    }

    public override IEnumerable<IProperty> GetDependentProperties()
    {
        var props = AsyncDependencies.GetAll();
        props.AddRange(base.GetDependentProperties());
        return props;
    }
}

public sealed class AsyncPropertyA<T> : AsyncProperty<T[]>
{
    static AsyncPropertyA()
    {
        // Arrays are compared element by element through ArraysEqual rather than by reference.
        Comparator = PropertyExtensions.ArraysEqual;
    }

    /// <summary>
    /// Passing true makes the base constructor call Initialize(true); this constructor then
    /// finishes with Initialize(false).
    /// </summary>
    public AsyncPropertyA(AsyncPropertyCA<T[]> ca) : base(ca, true) => Initialize(false);
}
