/*
 * Core of the async UI properties. A write goes through DefaultSetter and, unless that returns
 * true, through GetAsyncCallback. GetAsyncCallback optionally serializes under an AsyncLock, then
 * runs dependents, type casts, async dependencies and the user callback in that order. The
 * synchronous setter starts this pipeline without waiting, while automation writes await it and
 * report the outcome. Auto-computed properties recompute by writing default(T) under a re-entrancy
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Dental.Utils.Core.Async;
using Dental.Utils.TestAutomation;
using Nito.AsyncEx;


namespace Dental.Utils.MVVM.ManagedProperties
{
    public abstract class AsyncUIPropertyBase<T> : UIPropertyBase<T>, IAsyncUIPropertyByType<T>
    {
        public delegate Task OnChangedAsync(bool enforce, AsyncUIPropertyBase<T> self);

        public delegate Task OnChangedAsyncEx(bool enforce, bool fromCode, AsyncUIPropertyBase<T> self);


        public AsyncDependencies AsyncDependencies { get; } = new AsyncDependencies();

        public AsyncTypeCasts AsyncTypeCasts { get; } = new AsyncTypeCasts();


        private readonly AsyncUIPropertyCA<T> _asyncCtorArgs;
        /// <summary>
        /// Created only when ThreadSafe is set, and GetAsyncCallback checks the same flag before
        /// using it. It guards the callback phase, not DefaultSetter.
        /// </summary>
        private readonly AsyncLock _lock;
        /// <summary>
        /// Counts nested AutocomputedSideEffectAsync calls; only the outermost one recomputes.
        /// </summary>
        private int _stackLevelAutocomputed;


        protected AsyncUIPropertyBase(UniqueID uniqueID, AsyncUIPropertyCA<T> asyncCtorArgs, Validator customValidator, bool overridden) : base(uniqueID, asyncCtorArgs, customValidator, true)
        {
            _asyncCtorArgs = asyncCtorArgs;
            IsAsync = true;
            _lock = asyncCtorArgs.ThreadSafe ? new AsyncLock() : null;

            // A property with no async callback is only logged with a stack trace; it still works.
            if (_asyncCtorArgs.NoAsyncCallback)
                LogStacktrace($"AsyncProperty '{PropertyName}' can be downgraded to a synchronous property");

            Initialize(overridden);
        }


        public async Task GetAsyncCallback(bool enforce, bool callCallback, bool fromCode)
        {
            if (_asyncCtorArgs.ThreadSafe)
            {
                using (await _lock.LockAsync())
                {
                    await CoreCallbackAsync(enforce, callCallback, fromCode);
                }
            }
            else
            {
                await CoreCallbackAsync(enforce, callCallback, fromCode);
            }
        }

        private async Task CoreCallbackAsync(bool enforce, bool callCallback, bool fromCode)
        {
            // Casts and async dependencies are awaited before the user callback, so the callback
            // runs after linked properties have been set.
            DependentCallback();
            await AsyncTypeCasts.SideEffectAsync(this);
            await AsyncDependencies.SideEffectAsync(0);

            await _asyncCtorArgs.GetCallbackAsync(enforce, callCallback, fromCode, this);
        }

        protected override void SetInternal(T value)
        {
            // The synchronous setter cannot await, so SetAsync is started with fromCode false and
            // handed to AsyncTasks.FireAndForget; the caller returns before callbacks finish.
            AsyncTasks.FireAndForget(SetAsync(value, fromCode: false));
        }

        private async Task AutocomputedSideEffectAsync()
        {
            if (!AutoComputed)
                return;

            int autoCalcStackLevel = Interlocked.Increment(ref _stackLevelAutocomputed);

            try
            {
                // A recompute whose write leads back here, for example through linked properties,
                // finds the counter above 1 and stops.
                if (1 == autoCalcStackLevel)
                {
                    InAutoComputation = true;
                    await SetAsync(default(T), enforce: false, callCallback: true, fromCode: true);
                    InAutoComputation = false;
                }
            }
            finally
            {
                Interlocked.Decrement(ref _stackLevelAutocomputed);
            }
        }


        /// <summary>
        /// When DefaultSetter returns true, no callbacks run; the automation path treats that case
        /// as the property already holding the value.
        /// </summary>
        public Task SetAsync(T value, bool enforce = false, bool callCallback = true, bool fromCode = true)
        {
            return DefaultSetter(value, enforce, fromCode)
                   ? Task.CompletedTask
                   : GetAsyncCallback(enforce, callCallback, fromCode);
        }


        /// <summary>
        /// Like SetAsync, but awaits the callbacks and returns true only when they ran.
        /// </summary>
        protected async Task<bool> SetCoreAsync(T value, bool enforce=false, bool callCallback=true, bool fromCode=true)
        {
            if (DefaultSetter(value, enforce, fromCode))
            {
                return false;
            }

            await GetAsyncCallback(enforce, callCallback, fromCode);

            return true;
        }

        protected override void DisposeManaged()
        {
            // Type casts and dependencies are cleared before base disposal.
            AsyncTypeCasts.Clear();
            AsyncDependencies.Clear();
            base.DisposeManaged();
        }

        public override IEnumerable<IProperty> GetDependentProperties()
        {
            // GetAll returns a list to which the base's dependents are appended, async ones first.
            var result = AsyncDependencies.GetAll();
            result.AddRange(base.GetDependentProperties());
            return result;
        }

        // just changed event
        public Task UpdateSelfAndDependentAsync() => CallChangedEventAsync();


        // only changed event
        public async Task CallChangedEventAsync()
        {
            // Auto-computed properties recompute before the event is raised, so handlers see the
            // new value.
            await AutocomputedSideEffectAsync();
            CallChangedEvent();
        }

        public async Task SetFromAutomationAsync(string s)
        {
            // A failed decode is reported and leaves the property untouched; an unchanged value is
            // reported as info, not as an error.
            Decode(s, out bool success, out T value);
            var cc = ChangesCapture.Instance;
            if (!success)
            {
                cc.ReportError($"Failed to decode '{s}'");
                return;
            }

            if (!await SetCoreAsync(value, enforce: false, callCallback: true, fromCode: false))
            {
                cc.ReportInfo($"Property '{UniqueID}' already has the target value '{value}'");
            }
        }
    }
}
