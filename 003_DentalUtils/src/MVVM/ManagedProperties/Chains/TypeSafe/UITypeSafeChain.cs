/*
 * Builds a UI chain property whose input comes from a single chain function, which may walk
 * through several properties. The properties the function reports through AttachToChain become the
 * ones the chain listens to. Each factory stores the function's first result, taken with a null
 * ITypeSafeChain, in a one-element array that the compute lambda reads. The impl writes each new
 * result to that same array, so the validator works from the latest value. On each Link call the
 * impl compares the newly reported properties with the previous list by position and moves its
 * back-link handler only where they differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils.Core;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe
{
    public static class UITypeSafeChain
    {
        /// <summary>
        /// Identity form: the chain result is used directly as the property value.
        /// </summary>
        public static UITypeSafeChainImpl<T,T> Get<T> (Func<ITypeSafeChain, T> chain)
        {
            return Get (chain, t => t);
        }

        public static UITypeSafeChainImpl<TIn, T> Get<TIn,T> (Func<ITypeSafeChain, TIn> chain, Func<TIn, T> compute)
        {
            // One-element array shared by the compute lambda and the impl. Link overwrites slot 0,
            // and the lambda reads it when the base property validates.
            var storage = new TIn [1];
            // Initial evaluation with a null ITypeSafeChain, so the function has no chain object
            // to report properties to. Subscriptions start only with the first Link that has a
            // target.
            storage [0] = chain (null);
            // These factories pass null for the property storage, so that branch of Link is
            // skipped for chains built here.
            return new UITypeSafeChainImpl<TIn, T> (chain, ((value, self) => compute (storage [0])), storage, null);
        }

        public static UITypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain, UIPropertyBase<T>.OnChanged callback)
        {
            return Get(chain, t => t, callback);
        }

        public static UITypeSafeChainImpl<TIn, T> Get<TIn, T>(Func<ITypeSafeChain, TIn> chain, Func<TIn, T> compute, UIPropertyBase<T>.OnChanged callback)
        {
            var storage = new TIn[1];
            storage[0] = chain(null);
            return new UITypeSafeChainImpl<TIn, T>(chain, ((value, self) => compute(storage[0])), callback, storage, null);
        }

        public static UITypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain, UIPropertyBase<T>.OnChangedEx callback)
        {
            return Get(chain, t => t, callback);
        }

        public static UITypeSafeChainImpl<TIn, T> Get<TIn, T>(Func<ITypeSafeChain, TIn> chain, Func<TIn, T> compute, UIPropertyBase<T>.OnChangedEx callback)
        {
            var storage = new TIn[1];
            storage[0] = chain(null);
            return new UITypeSafeChainImpl<TIn, T>(chain, ((value, self) => compute(storage[0])), callback, storage, null);
        }
    }

    /// <summary>
    /// Its ITypeSafeChain side collects the properties the chain function reports on each run. Link
    /// then applies the difference between those and the previous run's properties to the BackLinks
    /// collections.
    /// </summary>
    public class UITypeSafeChainImpl<TIn, T> : UIPropertyCA<T>, IAutoCompute<T>, ITypeSafeChain
    {
        /// <summary>
        /// Properties subscribed after the last completed Link. It also serves as the lock object.
        /// </summary>
        private readonly List<IProperty> _oldLinks = new List<IProperty>();
        /// <summary>
        /// Properties reported through AttachToChain during the current run. It is emptied at the
        /// end of every Link.
        /// </summary>
        private readonly List<IProperty> _newLinks = new List<IProperty>();
        private readonly Func<ITypeSafeChain, TIn> _chain;
        private readonly TIn[] _valueStorage;

        private ISyncPropertyByType<T> _target;
        /// <summary>
        /// Optional single slot that receives the last reported property when that property is an
        /// ISyncPropertyByType&lt;TIn&gt;, and null otherwise.
        /// </summary>
        private readonly ISyncPropertyByType<TIn>[] _propertyStorage;


        internal UITypeSafeChainImpl(Func<ITypeSafeChain, TIn> chain, PropertyBase<T>.Validator compute, TIn[] storage, ISyncPropertyByType<TIn>[] property) : base(compute, default)
        {
            _chain = chain;
            _valueStorage = storage;
            _propertyStorage = property;
        }

        internal UITypeSafeChainImpl(Func<ITypeSafeChain, TIn> chain, PropertyBase<T>.Validator compute, UIPropertyBase<T>.OnChanged callback, TIn[] storage, ISyncPropertyByType<TIn>[] property) : base(callback, compute, default)
        {
            _chain = chain;
            _valueStorage = storage;
            _propertyStorage = property;
        }

        internal UITypeSafeChainImpl(Func<ITypeSafeChain, TIn> chain, PropertyBase<T>.Validator compute, UIPropertyBase<T>.OnChangedEx callback, TIn[] storage, ISyncPropertyByType<TIn>[] property) : base(callback, compute, default)
        {
            _chain = chain;
            _valueStorage = storage;
            _propertyStorage = property;
        }




#pragma warning disable VSTHRD110, VSTHRD002
        public void Link(ISyncPropertyByType<T> p)
        {
            ISyncPropertyByType<T> target;
            lock (_oldLinks)
            {
                if (_target == null)
                {
                    _target = p;
                }
                else if (_target != p && p != null)
                {
                    RunningLog.Instance.WriteLine("{0} *** The target property is modified", nameof(Link));
                }
   
                if (_target == null) return;
                target = _target;
                try
                {
                    // Passing this lets the chain function report each property it visits through
                    // AttachToChain. A NullReferenceException on the path stores default(TIn), and
                    // the properties reported before the throw are still linked.
                    _valueStorage[0] = _chain(this);
                }
                catch(NullReferenceException e)
                {
                    RunningLog.Instance.LogException(e);
                    _valueStorage [0] =default;
                }

                if (_propertyStorage != null)
                {
                    var prop = _newLinks.LastOrDefault () as ISyncPropertyByType<TIn>;
                    if (prop != null) _propertyStorage [0] = prop;
                    else _propertyStorage [0] = null;
                }

                // Positional diff. Old [A, B, C] and new [A, D] give minN 2: C is removed as
                // surplus, B is replaced by D at index 1, and A keeps its existing subscription.
                var oldN = _oldLinks.Count;
                var newN = _newLinks.Count;
                var minN = Math.Min(oldN, newN);

                for (int i = minN; i < oldN; i++)
                {
                    _oldLinks[i]?.BackLinks.Remove(Link);
                }

                for (int i = 0; i < minN; i++)
                {
                    var o = _oldLinks[i];

                    if (_newLinks[i] != o)
                    {
                        o?.BackLinks.Remove(Link);
                    }
                }
                // All removals happen before any additions, so a property that only moved index
                // ends up subscribed.
                for (int i = 0; i < minN;i++)
                {
                    var n = _newLinks[i];
                    var o = _oldLinks[i];

                    if ( n != o)
                    {
                        n?.BackLinks.Add(Link);
                    }
                }
                for (int i = minN; i < newN; i++)
                {
                    _newLinks[i]?.BackLinks.Add(Link);
                }


                // Makes this run's list the baseline for the next diff and empties the collection
                // list for the next run.
                _oldLinks.Clear();
                _oldLinks.AddRange(_newLinks);
                _newLinks.Clear();
            }
            // As in the other chain, only refresh calls (p == null) push the recomputed value, and
            // they do so outside the lock.
            if (p == null) target.UpdateSelfAndDependent();
        }
#pragma warning restore VSTHRD110, VSTHRD002

        public void Update()
        {
 
            Link(null);
        }

        /// <summary>
        /// Registered in each source's BackLinks. Any change re-runs the chain function and
        /// relinks.
        /// </summary>
        private void Link(IProperty a)
        {
            Link(null);
        }


        /// <summary>
        /// Null properties are ignored. A property reported twice is kept once, at its first
        /// position, so it gets a single back-link.
        /// </summary>
        public void AttachToChain(IProperty p)
        {
            if (p == null) return;

            if (_newLinks.Contains(p)) return;
            _newLinks.Add(p);
        }
    }
}
