/*
 * Builds one-way, synchronous computed chains and keeps their dependency links current. A chain
 * delegate reads properties through ChainValue, which registers each one with the ITypeSafeChain
 * passed in. TypeSafeChainImpl.Link runs the delegate, stores the result in a one-element array
 * shared with the validator closure, and rewires BackLinks so the chain recomputes when a read
 * property signals. The factories seed that array by calling the delegate with null, which reads
 * values without registering links. Link does nothing until a target property has been given to
 * it.
 */
using System;
using System.Linq;
using static Dental.Utils.Core.RunningLog;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe
{
    public static class TypeSafeChain
    {
        public static TypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain) => Get(chain, t => t);

        /// <summary>
        /// The validator ignores the incoming value and returns compute applied to the stored chain
        /// result. A null property array means Link keeps no write-back target.
        /// </summary>
        public static TypeSafeChainImpl<TIn, T> Get<TIn, T>(Func<ITypeSafeChain, TIn> chain, Func<TIn, T> compute)
        {
            var storage = new[]
            {
                chain(null)
            };
            return new TypeSafeChainImpl<TIn, T>(
                chain,
                (_, __) => compute(storage[0]),
                storage,
                default(ISyncPropertyByType<TIn>[])
            );
        }

        public static TypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain, Property<T>.OnChanged callback) => Get(chain, t => t, callback);

        public static TypeSafeChainImpl<TIn, T> Get<TIn, T>(Func<ITypeSafeChain, TIn> chain, Func<TIn, T> compute, Property<T>.OnChanged callback)
        {
            var storage = new[]
            {
                chain(null)
            };
            return new TypeSafeChainImpl<TIn, T>(
                chain,
                (_, __) => compute(storage[0]),
                callback,
                storage,
                default(ISyncPropertyByType<TIn>[])
            );
        }

        public static TypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain, Property<T>.OnChangedEx callback) => Get(chain, t => t, callback);

        public static TypeSafeChainImpl<TIn, T> Get<TIn, T>(Func<ITypeSafeChain, TIn> chain, Func<TIn, T> compute, Property<T>.OnChangedEx callback)
        {
            var storage = new[]
            {
                chain(null)
            };
            return new TypeSafeChainImpl<TIn, T>(
                chain,
                (_, __) => compute(storage[0]),
                callback,
                storage,
                default(ISyncPropertyByType<TIn>[])
            );
        }
    }

    public static class TypeSafeChainExtensions
    {
        /// <summary>
        /// Returns the property's value and, when a chain is given, records the property as a
        /// dependency. A null property yields default(T) and records nothing.
        /// </summary>
        public static T ChainValue<T>(this IPropertyByType<T>? prop, ITypeSafeChain? chain)
        {
            chain?.AttachToChain(prop);
            return prop == null ? default : prop.ReadonlyValue;
        }

        /// <summary>
        /// For value types, returns null rather than default(T) when the property is missing, so a
        /// missing link can be told from a zero value.
        /// </summary>
        public static T? ChainValueOrNull<T>(this IPropertyByType<T>? prop, ITypeSafeChain? chain) where T : struct
        {
            chain?.AttachToChain(prop);
            return prop == null ? null : prop.ReadonlyValue;
        }
    }

    /// <summary>
    /// A synchronous property whose value comes from a chain delegate. It is recomputed whenever a
    /// property that the delegate read reports a change.
    /// </summary>
    public class TypeSafeChainImpl<TIn, T> : PropertyCA<T>, IAutoCompute<T>, ITypeSafeChain
    {
        private readonly Func<ITypeSafeChain, TIn> _chain;
        /// <summary>
        /// One-element array shared with the factory's validator; Link writes each new chain result
        /// into it.
        /// </summary>
        private readonly TIn[] _valueStorage;

        private ISyncPropertyByType<T> _target = null;
        /// <summary>
        /// Null for one-way chains. For two-way chains it is a slot shared with the validator,
        /// naming the property that receives writes.
        /// </summary>
        private readonly ISyncPropertyByType<TIn>[]? _propertyStorage;

        /// <summary>
        /// _newLinks collects, in read order, the properties touched by the current evaluation, and
        /// _oldLinks holds those from the previous one. Link changes both while holding the lock on
        /// _oldLinks.
        /// </summary>
        readonly System.Collections.Generic.List<IProperty> _oldLinks = [], _newLinks = [];

        internal TypeSafeChainImpl(Func<ITypeSafeChain, TIn> chain, PropertyBase<T>.Validator compute, TIn[] storage, ISyncPropertyByType<TIn>[] property) : base(compute)
        {
            _chain = chain;
            _valueStorage = storage;
            _propertyStorage = property;
        }

        internal TypeSafeChainImpl(Func<ITypeSafeChain, TIn> chain, PropertyBase<T>.Validator compute, Property<T>.OnChanged callback, TIn[] storage, ISyncPropertyByType<TIn>[] property) : base(callback, compute)
        {
            _chain = chain;
            _valueStorage = storage;
            _propertyStorage = property;
        }

        internal TypeSafeChainImpl(Func<ITypeSafeChain, TIn> chain, PropertyBase<T>.Validator compute, Property<T>.OnChangedEx callback, TIn[] storage, ISyncPropertyByType<TIn>[] property) : base(callback, compute)
        {
            _chain = chain;
            _valueStorage = storage;
            _propertyStorage = property;
        }

        /// <summary>
        /// Re-evaluates the chain, stores its value and write-back target, and rewires back links
        /// by position. Only a source-side call, with p null, pushes the result on to the target.
        /// </summary>
        public void Link(ISyncPropertyByType<T>? p)
        //The act of re-computing this chain itself is dependent on the source of re-computing:
        //If p is not null -> re-computing is signalled from the target. Otherwise it is re-computing from the source
        {
            ISyncPropertyByType<T> t;
            lock (_oldLinks)
            {
                if (_target == null)
                {
                    _target = p;
                }
                else if (_target != p && p != null)
                {
                    Instance.WriteLine("{0} *** The target property is modified", nameof(Link));
                }

                if (_target == null) return; //This should not happen, methinks. Why do we bother?
                t = _target;
                TIn n;
                try
                {
                    // Running the delegate with this as the chain makes every ChainValue call
                    // append its property to _newLinks.
                    n = _chain(this);
                }
                catch (NullReferenceException e)
                {
                    //E.g. Generic list chains fail on this. It is not an error. So use the default value
                    Instance.LogException(e);
                    n = default;
                }
                _valueStorage[0] = n;
                if (_propertyStorage != null)
                {
                    // If the chain read no property the slot is cleared; the property read last
                    // receives write-backs.
                    if (_newLinks.LastOrDefault() is ISyncPropertyByType<TIn> lastProp)
                        _propertyStorage[0] = lastProp;
                    else
                        _propertyStorage[0] = null;
                }
                // Links are rewired by position. For old [A, B, C] and new [A, D], minimum is 2: C
                // loses its back link, B is swapped for D at index 1, and A is left alone.
                var oldLinkCount = _oldLinks.Count;
                var newLinkCount = _newLinks.Count;
                var minimum = Math.Min(oldLinkCount, newLinkCount);
                for (var i = minimum; i < oldLinkCount; ++i)
                {
                    _oldLinks[i]?.BackLinks.Remove(Link);//Remove all the following links
                }
                for (var i = 0; i < minimum; ++i)
                {
                    var oldP = _oldLinks[i];
                    if (_newLinks[i] != oldP)
                        oldP?.BackLinks.Remove(Link);//Change this link
                }
                for (var i = 0; i < minimum; ++i)
                {
                    var oldP = _oldLinks[i];
                    var p1 = _newLinks[i];
                    if (p1 != oldP)
                        p1?.BackLinks.Add(Link);//Change this link
                }
                for (var i = minimum; i < newLinkCount; ++i)
                {
                    _newLinks[i]?.BackLinks.Add(Link); //Add all the subsequent links
                }
                _oldLinks.Clear();
                _oldLinks.AddRange(_newLinks);
                _newLinks.Clear();
            }
            // This runs after the lock is released, so the target and its dependents update
            // without the link state being held.
            if (p == null) t.UpdateSelfAndDependent(); //This is re-computing from source
        }

        public void Update() => Link(null);

        /// <summary>
        /// Ignores which property signalled; any change from a linked property triggers a
        /// source-side recomputation.
        /// </summary>
        private void Link(IProperty? source)
        {
            Link(null); //This is re-computing from source
        }

        /// <summary>
        /// Null and repeated properties are skipped, so each dependency keeps the position of its
        /// first read.
        /// </summary>
        public void AttachToChain(IProperty? p)
        {
            if (p is null) return;
            if (_newLinks.Contains(p)) return;
            _newLinks.Add(p);
        }
    }
}
