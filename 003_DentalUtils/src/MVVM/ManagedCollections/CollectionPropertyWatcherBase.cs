/*
 * Keeps a set of binders in step with the items of a source collection. Each run first lets every
 * binder turn the current items into values and pass them to its aggregator. It then subscribes
 * the binders to items that are new and unsubscribes them from items that are gone. Binders share
 * this watcher's lazy event, so property changes they subscribe to trigger the next run. Dispose
 * unsubscribes from all items, sends every binder an empty list and releases their additional
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

public abstract class CollectionPropertyWatcherBase<TItem> : IDisposable
{
    private readonly IBinder[] _binders;

    protected readonly LazyUICodeEvent Event;
    /// <summary>
    /// Holds the items that are currently bound, compared with the default equality of TItem. It is
    /// the state that each run compares against.
    /// </summary>
    private readonly HashSet<TItem> _bindings = [];

    /// <summary>
    /// When this returns null, the run does nothing: binders are not executed and bindings stay as
    /// they are.
    /// </summary>
    protected abstract IReadOnlyCollection<TItem> GetSource();

    protected CollectionPropertyWatcherBase(IBinder[] binders)
    {
        _binders = binders;

        Event = new LazyUICodeEvent(ProcessEvent);
        
        // Every binder receives the same event, so a change seen by any of them starts one shared
        // run.
        foreach (var b in _binders)
            b.SetEvent(Event);
    }

    public void Dispose() => Dispose(true);
    
    public void TriggerUpdate() => Event.NotifyStateChange();
    public Task DirectExecuteAsync() => Event.DirectExecuteAsync();

    /// <summary>
    /// Every binder unbinds each item in the set, and those items are then removed from _bindings.
    /// When the argument is _bindings itself, the set is simply cleared.
    /// </summary>
    private void Unbind(HashSet<TItem> unbind)
    {
        foreach (var binding in unbind)
        foreach (var b in _binders)
            b.Unbind(binding);

        if (ReferenceEquals(unbind, _bindings))
            _bindings.Clear();
        else
            _bindings.ExceptWith(unbind);
    }

    /// <summary>
    /// For example, with A and B bound and a source of [B, C], the unbind set starts as {A, B}. B
    /// is already present and leaves the set, and C is new and gets bound. A is then unbound,
    /// leaving {B, C} bound.
    /// </summary>
    protected void ProcessEvent(CancellationToken ct)
    {
        var source = GetSource();
        if (source == null) 
            return;

        // Aggregation runs before the bindings are adjusted, so values come from the current items
        // whether or not they are bound yet.
        foreach (var b in _binders)
            b.Execute(source);

        ct.ThrowIfCancellationRequested();

        // A copy is needed because _bindings is changed inside the loop. Whatever is left in this
        // copy afterwards was not found in the source.
        var unbind = new HashSet<TItem>(_bindings);
        foreach (var i in source)
        {
            if (_bindings.Add(i))
            {
                foreach (var b in _binders)
                    b.Bind(i);
            }
            else
                unbind.Remove(i);
        }

        Unbind(unbind);
    }

    /// <summary>
    /// Sending an empty list lets each aggregator publish an empty result after the items are
    /// unbound. The event is disposed only when disposing is true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        Unbind(_bindings);
        foreach (var b in _binders)
        {
            b.Execute([]);
            b.ResetEvent();
        }

        if (disposing)
            Event?.Dispose();
    }

    /// <summary>
    /// Contract between the watcher and one kind of per-item value extraction, with subscriptions
    /// that Bind and Unbind control.
    /// </summary>
    public interface IBinder
    {
        public bool UpdateProperties { get; }

        public void Execute(IReadOnlyCollection<TItem> items);
        public void Bind(TItem item);
        public void Unbind(TItem item);
        public void Clear();

        public void SetEvent(ILazyEvent @event);
        public void ResetEvent();
    }

    /// <summary>
    /// Turns each item into one value and hands the value list, together with the items, to the
    /// aggregator. Any additional properties also trigger the shared event.
    /// </summary>
    public abstract class BinderBase<T> : IBinder
    {
        protected readonly Action<IList<T>, IReadOnlyCollection<TItem>> Aggregator;

        protected ILazyEvent Event;

        /// <summary>
        /// This same list is passed to the aggregator and is cleared and refilled on the next
        /// Execute, so its contents last only until the next run.
        /// </summary>
        protected readonly List<T> _values = [];

        protected BinderBase(Action<IList<T>, IReadOnlyCollection<TItem>> aggregator, bool updateProperties = false,
            params IProperty[] additionalProperties)
        {
            Aggregator = aggregator;
            UpdateProperties = updateProperties;
            _additionalProperties = additionalProperties;
        }

        public void SetEvent(ILazyEvent @event)
        {
            Event = @event;
            // Additional properties can be null if null is passed explicitly in place of the
            // params array, and in that case nothing is bound.
            if (_additionalProperties == null)
                return;
            foreach (var p in _additionalProperties)
                p.BindLazyEvent(this, Event);
        }

        /// <summary>
        /// Only the additional properties are released here. The Event field keeps its last value.
        /// </summary>
        public void ResetEvent()
        {
            if (_additionalProperties == null)
                return;
            foreach (var p in _additionalProperties)
                p.UnbindLazyEvent(this);
        }

        protected abstract T ProcessItem(TItem item);
        protected abstract void BindItem(TItem item);
        protected abstract void UnbindItem(TItem item);

        public bool UpdateProperties { get; }
        private readonly IProperty[] _additionalProperties;

        public void Clear()
        {
            _values.Clear();
        }

        public void Execute(IReadOnlyCollection<TItem> items)
        {
            _values.Clear();

            foreach (var i in items)
                _values.Add(ProcessItem(i));

            Aggregator(_values, items);
        }

        /// <summary>
        /// When UpdateProperties is true, no subscription is made and the item's properties are
        /// refreshed in ProcessItem instead. Changes to those properties then do not start a run by
        /// themselves.
        /// </summary>
        public void Bind(TItem item)
        {
            if (!UpdateProperties)
                BindItem(item);
        }

        public void Unbind(TItem item)
        {
            if (!UpdateProperties)
                UnbindItem(item);
        }
    }

    public class Binder<TProperty> : BinderBase<TProperty>
    {
        public readonly Func<TItem, PropertyBase<TProperty>> Accessor;

        /// <summary>
        /// The aggregator that takes one argument is wrapped so the items collection is ignored.
        /// </summary>
        public Binder(Func<TItem, PropertyBase<TProperty>> accessor, Action<IList<TProperty>> aggregator,
            bool updateProperties = false, params IProperty[] additionalProperties) : base(
            (l, _) => aggregator(l), updateProperties, additionalProperties)
        {
            Accessor = accessor;
        }

        public Binder(Func<TItem, PropertyBase<TProperty>> accessor,
            Action<IList<TProperty>, IReadOnlyCollection<TItem>> aggregator, bool updateProperties = false,
            params IProperty[] additionalProperties) : base(aggregator, updateProperties, additionalProperties)
        {
            Accessor = accessor;
        }

        /// <summary>
        /// The property is refreshed first when UpdateProperties is set, so the value read
        /// afterwards is current.
        /// </summary>
        protected override TProperty ProcessItem(TItem item)
        {
            var p = Accessor(item);
            if (UpdateProperties && p is ISyncProperty prop)
                prop.UpdateSelfAndDependent();
            return p.ReadonlyValue;
        }

        protected override void BindItem(TItem item) => Accessor(item).BindLazyEvent(this, Event);
        protected override void UnbindItem(TItem item) => Accessor(item).UnbindLazyEvent(this);
    }

    /// <summary>
    /// Like Binder, but reads two properties per item into a Tuple and subscribes to both.
    /// </summary>
    public class Binder2<TProperty1, TProperty2> : BinderBase<Tuple<TProperty1, TProperty2>>
    {
        public readonly Func<TItem, PropertyBase<TProperty1>> Accessor1;
        public readonly Func<TItem, PropertyBase<TProperty2>> Accessor2;

        public Binder2(Func<TItem, PropertyBase<TProperty1>> accessor1, Func<TItem, PropertyBase<TProperty2>> accessor2, 
            Action<IList<Tuple<TProperty1, TProperty2>>> aggregator, bool updateProperties = false, 
            params IProperty[] additionalProperties) : base(
            (l, _) => aggregator(l), updateProperties, additionalProperties)
        {
            Accessor1 = accessor1;
            Accessor2 = accessor2;
        }

        public Binder2(Func<TItem, PropertyBase<TProperty1>> accessor1, Func<TItem, PropertyBase<TProperty2>> accessor2, 
            Action<IList<Tuple<TProperty1, TProperty2>>, IReadOnlyCollection<TItem>> aggregator,
            bool updateProperties = false, params IProperty[] additionalProperties) : base(aggregator, updateProperties, additionalProperties)
        {
            Accessor1 = accessor1;
            Accessor2 = accessor2;
        }

        protected override Tuple<TProperty1, TProperty2> ProcessItem(TItem item)
        {
            var p1 = Accessor1(item);
            if (UpdateProperties && p1 is ISyncProperty prop1)
                prop1.UpdateSelfAndDependent();
            var p2 = Accessor2(item);
            if (UpdateProperties && p2 is ISyncProperty prop2)
                prop2.UpdateSelfAndDependent();
            return new Tuple<TProperty1,TProperty2>(p1.ReadonlyValue, p2.ReadonlyValue);
        }

        protected override void BindItem(TItem item)
        {
            Accessor1(item).BindLazyEvent(this, Event);
            Accessor2(item).BindLazyEvent(this, Event);
        }
        protected override void UnbindItem(TItem item)
        {
            Accessor1(item).UnbindLazyEvent(this);
            Accessor2(item).UnbindLazyEvent(this);
        }
    }

    /// <summary>
    /// Like Binder, but reads three properties per item into a Tuple and subscribes to all three.
    /// </summary>
    public class Binder3<TProperty1, TProperty2, TProperty3> : BinderBase<Tuple<TProperty1, TProperty2, TProperty3>>
    {
        public readonly Func<TItem, PropertyBase<TProperty1>> Accessor1;
        public readonly Func<TItem, PropertyBase<TProperty2>> Accessor2;
        public readonly Func<TItem, PropertyBase<TProperty3>> Accessor3;

        public Binder3(Func<TItem, PropertyBase<TProperty1>> accessor1, Func<TItem, PropertyBase<TProperty2>> accessor2, 
            Func<TItem, PropertyBase<TProperty3>> accessor3, Action<IList<Tuple<TProperty1, TProperty2, TProperty3>>> aggregator, 
            bool updateProperties = false, params IProperty[] additionalProperties) : base(
            (l, _) => aggregator(l), updateProperties, additionalProperties)
        {
            Accessor1 = accessor1;
            Accessor2 = accessor2;
            Accessor3 = accessor3;
        }

        public Binder3(Func<TItem, PropertyBase<TProperty1>> accessor1, Func<TItem, PropertyBase<TProperty2>> accessor2, 
            Func<TItem, PropertyBase<TProperty3>> accessor3, Action<IList<Tuple<TProperty1, TProperty2, TProperty3>>, 
            IReadOnlyCollection<TItem>> aggregator,
            bool updateProperties = false, params IProperty[] additionalProperties) : base(aggregator, updateProperties, additionalProperties)
        {
            Accessor1 = accessor1;
            Accessor2 = accessor2;
            Accessor3 = accessor3;
        }

        protected override Tuple<TProperty1, TProperty2, TProperty3> ProcessItem(TItem item)
        {
            var p1 = Accessor1(item);
            if (UpdateProperties && p1 is ISyncProperty prop1)
                prop1.UpdateSelfAndDependent();
            var p2 = Accessor2(item);
            if (UpdateProperties && p2 is ISyncProperty prop2)
                prop2.UpdateSelfAndDependent();
            var p3 = Accessor3(item);
            if (UpdateProperties && p3 is ISyncProperty prop3)
                prop3.UpdateSelfAndDependent();
            return new Tuple<TProperty1,TProperty2,TProperty3>(p1.ReadonlyValue, p2.ReadonlyValue, p3.ReadonlyValue);
        }

        protected override void BindItem(TItem item)
        {
            Accessor1(item).BindLazyEvent(this, Event);
            Accessor2(item).BindLazyEvent(this, Event);
            Accessor3(item).BindLazyEvent(this, Event);
        }
        protected override void UnbindItem(TItem item)
        {
            Accessor1(item).UnbindLazyEvent(this);
            Accessor2(item).UnbindLazyEvent(this);
            Accessor3(item).UnbindLazyEvent(this);
        }
    }

    /// <summary>
    /// Passes the items themselves to the aggregator and subscribes to nothing per item. Runs come
    /// only from collection changes or the additional properties.
    /// </summary>
    public class BinderSelf : BinderBase<TItem>
    {
        public BinderSelf(Action<IList<TItem>> aggregator, bool updateProperties = false, params IProperty[] additionalProperties) : base((l, _) => aggregator(l), updateProperties, additionalProperties)
        {
        }
        
        public BinderSelf(Action<IList<TItem>, IReadOnlyCollection<TItem>> aggregator, bool updateProperties = false, params IProperty[] additionalProperties) : base(aggregator, updateProperties, additionalProperties)
        {
        }

        protected override TItem ProcessItem(TItem item) => item;
        protected override void BindItem(TItem item)
        {
        }

        protected override void UnbindItem(TItem item)
        {
        }
    }
}
