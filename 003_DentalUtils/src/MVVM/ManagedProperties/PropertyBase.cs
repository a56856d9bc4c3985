/*
 * Core state and change pipeline shared by managed properties. The constructor stores a validated
 * start value without raising events. Later writes go through DefaultSetter, which validates,
 * compares with the static Comparator, records the previous value and raises the change event
 * (auto-compute refresh and lazy events); GetCallback then pushes the change to back-links, type
 * casts and dependencies. Untyped writes go through SetUniversal, which accepts a T, a string
 * parsed with the type's TypeConverter, or null where T allows it. Subclasses supply SetInternal,
 * which UIHack and auto-computation use.
 */
using System.ComponentModel;
using System.Reflection;
using Dental.Utils.Core;
using Dental.Utils.MVVM.LazyEvents;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public abstract class PropertyBase<T> : IProperty
    {
        public delegate T Validator(T value, PropertyBase<T> self);

        protected static void LogMessage(string m)
        {
            RunningLog.Instance.WriteLine("{0}", m);
        }
        
        protected static void LogException(Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
        
        
        protected static void LogStacktrace(string m)
        {
            RunningLog.Instance.LogStacktrace(m);
        }

        private readonly PropertyCtorArgs<T>? _propertyCtorArgs;
                
        /// <summary>
        /// The validator from the constructor arguments wins; the custom validator is used only
        /// when the arguments carry none.
        /// </summary>
        private Validator? ActiveValidator => _propertyCtorArgs?.Validator ?? _customValidator;
        private readonly Validator? _customValidator;
        
        // ReSharper disable once InconsistentNaming
        protected T _value;
        /// <summary>
        /// Always true for non-nullable value types, otherwise true only while _value is non-null.
        /// It is refreshed by UpdateHasValue after each direct write.
        /// </summary>
        protected bool _hasValue;
        /// <summary>
        /// Holds the value replaced by the last DefaultSetter or ResetToDefaultValue.
        /// GetAndResetPrevious and disposal clear it.
        /// </summary>
        protected T? _previous;        

        public Links Links { get; } = new();
        public BackLinks BackLinks { get; } = new();
        public TypeCasts TypeCasts { get; } = new();
        public Dependencies Dependencies { get; } = new();

        /// <summary>
        /// Created on the first BindLazyEvent with thread-safe initialization. Readers check
        /// IsValueCreated, so notifying or unbinding never allocates the dictionary.
        /// </summary>
        private readonly Lazy<System.Collections.Concurrent.ConcurrentDictionary<object, ILazyEvent>> _lazeEvents;

        /// <summary>
        /// These static fields are computed once per closed T and shared by all properties of that
        /// T. Comparator is writable, so a derived static constructor such as PropertyA's replaces
        /// it for every property of that T.
        /// </summary>
        protected static readonly bool IsClassOrInterface;
        protected static readonly bool IsNullable;
        protected static readonly bool IsArray;
        protected static Func<T?, T?, bool> Comparator;
        protected static readonly Type TypeOf;
        protected static readonly bool IsEnum;
        protected bool IsAsync;
        protected static readonly TypeConverter Converter;

        static PropertyBase()
        {
            var type = typeof(T);
            TypeOf = type;
            // Arrays and string count as classes here, so they take the null-aware paths in
            // UpdateHasValue, SetUniversal and GetValueHash.
            IsClassOrInterface = type.IsClass || type.IsInterface && !type.IsValueType;
            // Detects Nullable<X>: such a T is a value type yet can hold null.
            IsNullable = type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
            IsArray = type.IsArray;
            IsEnum = type.IsEnum;
            Comparator = EqualityComparer<T>.Default.Equals;
            // SetUniversal uses this converter to parse strings, for example "42" becomes 42 for
            // int.
            Converter = TypeDescriptor.GetConverter(typeof(T));
        }

        protected PropertyBase(PropertyCtorArgs<T>? propertyCtorArgs, Validator? customValidator, bool overridden)
        {
            _propertyCtorArgs = propertyCtorArgs;
            _customValidator = customValidator;

            _lazeEvents = new(() => new(), true);

            /*Construction of initial value: we can not set directly because we need to go through safety functions*/
            T initialValue;            
            // The start value is the arguments' DefaultValue, or default(T) when there are no
            // arguments.
            var defaultValue = _propertyCtorArgs == null ? default : _propertyCtorArgs.DefaultValue;
            initialValue = defaultValue!;
            try
            {
                // If the validator throws, the exception is logged and the unvalidated default is
                // kept, so construction does not fail at this step.
                initialValue = Validate(initialValue)!;
            }
            catch (Exception e)
            {
                LogException(e);
            }

            // Stored directly, with no comparison, change event or callback; _previous stays
            // default.
            _value = initialValue;
            AfterMutatingValue();

            // Subclasses pass overridden=true and call Initialize themselves after their own
            // fields are set.
            Initialize(overridden);
        }

        /// <summary>
        /// Hooks up auto-computation when the arguments implement the auto-compute interface that
        /// matches this property's sync or async kind. Setting AutoComputed runs a first
        /// computation immediately.
        /// </summary>
        protected void Initialize(bool overridden)
        {
            if (overridden) 
                return;
            if (_propertyCtorArgs is IAutoCompute<T> autoCompute && this is ISyncPropertyByType<T> ps)
            {
                AutoComputed = true;
                autoCompute.Link(ps);
            }

            if (_propertyCtorArgs is IAsyncAutoCompute<T> asyncAutoCompute && this is IAsyncPropertyByType<T> pa)
            {
                AutoComputed = true;
                asyncAutoCompute.Link(pa);
            }
        }

        /// <summary>
        /// Blindly reads the internal value (even without validation)
        /// </summary>
        public T ReadonlyValue => _value;

        /// <summary>
        /// forces the default value to be set. No checks, no validation, Hack-style.
        /// NOTE THAT the usage of this method should be EXCEPTIONAL
        /// </summary>
        [Obsolete("Callers of this method have a hack!")]
        public virtual void SetAsDefault(T value)
        {
            // Bypasses validation, comparison, _previous and every event; only _hasValue is
            // refreshed.
            _value = value;
            AfterMutatingValue();
        }

        protected void AfterMutatingValue()
        {
            /*Sets the hasValue variety property*/
            UpdateHasValue();
        }

        protected void UpdateHasValue()
        {
            // && binds tighter than ||, so int is always true, while a string or an int? is true
            // only when non-null.
            _hasValue = !IsArray && !IsClassOrInterface && !IsNullable || _value != null;
        }
        
        public object? Universal
        {
            get => _value!;
            // Goes through SetUniversal, which is an enforced write followed by dependent
            // propagation.
            set => SetUniversal(value);
        }
        

        [Obsolete("Each usage of this property constitutes a hack in MVVM concept!")]
        public object? UIHack
        {
            get => _value;
            set
            {
                // Any value that is not a T, null included, resets the property to default(T)
                // through SetInternal.
                if (value is T uv)
                    SetInternal(uv);
                else
                    SetInternal(default!);
            }
        }
        
        /// <summary>
        /// Returns true if value set, doesn't call callbacks!
        /// </summary>
        public bool SetUniversal(object? value)
        {
            // enforce=true stores the value and raises the change event even when the value is
            // equal. ProcessCallback then calls GetCallback with callCallback=false, which still
            // propagates to dependents. Returns true whenever the value was accepted and false
            // when it was rejected.
            return SetUniversal(value, false, true, ProcessCallback);
        }

        /// <summary>
        ///  Returns true if value were set (and therefore callCallback is taken into account and processor was called),
        /// returns false if either value were not set or  callCallback is false and processor was not called
        /// </summary>
        protected TRet? SetUniversal<TRet>(object? value, bool callCallback, bool enforce, Func<bool, bool, TRet?> processor)
        {
            switch (value)
            {
                // Null never matches this type pattern and falls through to the null cases. For T
                // = string every string lands here, not in the parse case.
                case T val:
                {
                    // DefaultSetter returns true for unchanged, hence the negation; an enforced
                    // write always counts as a change.
                    var changed = !DefaultSetter(val, enforce, true) || enforce;
                    return processor(callCallback, changed);
                }
                case string str:
                {
                    T convertedValue;
                    try
                    {
                        // Any failure is logged and default(T) is stored, whether the parser
                        // throws or returns null for a value type. For example, "abc" for int
                        // stores 0 and still counts as a change.
                        convertedValue = (T) Converter.ConvertFromString(str)!;
                    }
                    catch
                    {
                        WarnOfBadCast(str);
                        convertedValue = default!;
                    }

                    var changed = !DefaultSetter(convertedValue, enforce, true) || enforce;
                    return processor(callCallback, changed);
                }

                // Null is stored as default only where T can hold null.
                case null when IsClassOrInterface || IsNullable:
                {
                    var changed = !DefaultSetter(default!, enforce, true) || enforce;
                    return processor(callCallback, changed);
                }

                case null:
                    // Null for a non-nullable value type is rejected: it is logged, nothing is
                    // stored, and the processor is told there was no change and no callback.
                    WarnOfBadCast(null);
                    return processor(false, false);
            }

            // A value of any other type is rejected the same way.
            WarnOfBadCast(value);
            return processor(false, false);
        }

        private bool ProcessCallback(bool callCallback, bool changed)
        {
            // Async properties never get callbacks from this path, and unchanged writes skip them
            // too.
            if (!IsAsync && changed)
                GetCallback(false, callCallback, true);
            return changed;
        }

        /// <summary>
        /// DefaultSetter raises this after each stored write, and UpdateSelfAndDependent calls it
        /// directly; it does not run GetCallback. The lazy events are copied to a list first, so
        /// handlers that bind or unbind during notification do not disturb the loop.
        /// </summary>
        public virtual void CallChangedEvent()
        {
            /*for the automatic property computation*/
            AutocomputedSideEffect();
            
            /*Lazy Events That Keeps The Subsribers Alive*/
            if (_lazeEvents.IsValueCreated)
                foreach (var ev in _lazeEvents.Value.Values.ToList())
                    ev.NotifyStateChange();   
        }

        // ReSharper disable once UnusedParameter.Global

        /// <summary>
        /// '[fromCode]
        /// '[True] means that the value is assigned from the programming code segment, whereas
        /// '[False] means value is assigned from the visual elements, such as text-boxes
        /// '[enforce] Is true when one wants to call the callback anyway indicating the NOT CHANGED MOOD.
        /// </summary>
        public virtual void GetCallback(bool enforce, bool callCallback, bool fromCode)
        {
            /*Standard calls*/
            DependentCallback();
        }

        public Type GetTypeOf() => TypeOf;

        /// <summary>
        /// Returns true when nothing was stored (enforce is false and the validated value equals
        /// the current one) and false after a write. Validation comes first, so the comparison and
        /// the store both use the validated value. For example, with a validator that maps null to
        /// Array.Empty, a null write is a no-op once the value is already that empty array. A
        /// validator exception propagates to the caller.
        /// </summary>
        protected virtual bool DefaultSetter(T value, bool enforce, bool fromCode)
        {
            value = Validate(value);
            if (!enforce && Comparator(_value, value))
                return true;

            /*Handling traced properties*/
            if (Trace)
                TraceStatement(value);

            // The change event runs after _value and _hasValue are updated, so handlers read the
            // new value. GetCallback, when called, comes afterwards in the caller.
            _previous = _value;
            _value = value;
            AfterMutatingValue();
            CallChangedEvent();
            return false;
        }

        protected virtual void TraceStatement(T value)
        {
            LogStacktrace($"Traced property is set to '{value}'");
        }
        
        protected virtual void WarnOfBadCast(object? newValue)
        {
            LogMessage($"Error at assigning properties: '{_value}' ({typeof(T)}) does not accept '{newValue ?? "NULL"}' ({newValue?.GetType().ToString() ?? "NULL"})");
        }

        public override string? ToString() => _value?.ToString();

        public bool Key { get; set; }

        protected bool IsUI { get; set; }

        /// <summary>
        /// True when the arguments carry the callback flag or when any link is registered.
        /// </summary>
        public bool HasCustomCallback => _propertyCtorArgs is {HasCustomCallback: true} || Links.Any;

        public bool IsTestAutomationFramework { get; set; }

        public bool HasValidator { get => ActiveValidator != null; }
        
        /// <summary>
        /// Hands the previous value over once; a second call returns default until another write
        /// sets it again.
        /// </summary>
        public T GetAndResetPrevious()
        {
            var temp = _previous;
            _previous = default;
            return temp!;
        }

        public bool ExtIsAsync => IsAsync;
        public bool Trace { get; set; }
        public bool Uncopyable { get; set; }
        public bool IsExternallyStored { get; set; } = false;

        [Obsolete("Consider this method and default value concept to be obsolete and subject to removal.")]
        public object? GetDefaultValue()
        {
            return _propertyCtorArgs == null ? default : _propertyCtorArgs.DefaultValue;
        }

        /// <summary>
        /// Unlike construction, the default is not validated, and no change event or callback is
        /// raised.
        /// </summary>
        public void ResetToDefaultValue()
        {
            _previous = _value;
            _value = _propertyCtorArgs == null ? default : _propertyCtorArgs.DefaultValue;
            AfterMutatingValue();
        }

        public void BindLazyEvent(object o, ILazyEvent p)
        {
            // Keeps one entry per key, so binding again with the same object replaces its event.
            _lazeEvents.Value.AddOrUpdate(o, p, (_, _) => p);
        }

        public void UnbindLazyEvent(object o)
        {
            if (!_lazeEvents.IsValueCreated)
                return;
            _lazeEvents.Value.TryRemove(o, out _);
        }

        public int GetValueHash()
        {
            // Value types hash directly. Reference and nullable types hash to 0 when the
            // Comparator sees the value as equal to default.
            if (!IsClassOrInterface && !IsNullable)
                return _value!.GetHashCode();
            if (!Comparator(_value, default))
                return _value!.GetHashCode();
            return 0;
        }

        public IEnumerable<IProperty> GetLinkedProperties() => Links.GetAll();
        protected virtual T Validate(T value)
        {
            var v = ActiveValidator;
            return v == null ? value : v(value, this);
        }

        public void Dispose()
        {
            DisposeManaged();
        }

        
        // ReSharper disable once VirtualMemberNeverOverridden.Global
        protected virtual void DisposeManaged()
        {
            // Drops every binding first, then clears the lazy events and resets the value to
            // default without raising any event.
            Dependencies.Clear();
            Links.Clear();
            TypeCasts.Clear();
            BackLinks.Clear();
            
            _previous = default;
            if (_lazeEvents.IsValueCreated)
                _lazeEvents.Value.Clear();

            _value = default!;
            AfterMutatingValue();
        }
        
        public bool AutoComputed
        {
            get => _autoComputed;
            set
            {
                // Only the switch to true does work: one SetInternal(default) runs with
                // InAutoComputation raised for the code reached from that call. Switching to false
                // just stores the flag.
                if (_autoComputed == value)
                    return;
                _autoComputed = value;
                if (!_autoComputed) return;
                InAutoComputation = true;
                SetInternal(default!);
                InAutoComputation = false;
            }
        }

        private void AutocomputedSideEffect()
        {
            if (!_autoComputed || IsAsync)
                return;
            /*Otherwise do the autocompute side*/
            var stackLevelThis = Interlocked.Increment(ref _stackLevelAutoComputed);
            try
            {
                // Reentrancy guard: the recompute's own SetInternal reaches CallChangedEvent
                // again, sees level 2 and returns, so each outer change triggers one
                // recomputation. The counter is per instance, so a call that overlaps on another
                // thread is skipped too.
                if (1 == stackLevelThis)
                {
                    InAutoComputation = true;
                    SetInternal(default!);
                    InAutoComputation = false;
                }
            }
            finally
            {
                Interlocked.Decrement(ref _stackLevelAutoComputed);
            }
        }

        public bool InAutoComputation { get; protected set; }

        /// <summary>
        /// Propagation order is back-links, then type casts (which are told which side changed),
        /// then dependencies.
        /// </summary>
        protected void DependentCallback()
        {
             BackLinks.SideEffect(this);
             TypeCasts.SideEffect(this);
             Dependencies.SideEffect(0);
        }

        public virtual IEnumerable<IProperty> GetDependentProperties() => Dependencies.GetAll();

        private bool _autoComputed;
        private int _stackLevelAutoComputed;
        /// <summary>
        /// Typed write used by UIHack and auto-computation; Property&lt;T&gt; routes it to Set with
        /// fromCode=false.
        /// </summary>
        protected abstract void SetInternal(T value);
    }
}
