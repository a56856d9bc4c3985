using System;
using System.Linq;
using static Dental.Utils.Core.RunningLog;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe
{
    public static class AsyncTypeSafeChain
    {
        /// <summary>
        /// Identity form: the chain's result is the property value.
        /// </summary>
        public static AsyncTypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain) => Get(chain, t => t);

        public static AsyncTypeSafeChainImpl<TIn, T> Get<TIn, T>(Func<ITypeSafeChain, TIn> chain, Func<TIn, T> compute)
        {
            // The same one-element array is shared by the compute closure and the Impl, so results
            // that Link writes are what compute reads.
            var storage = new[]
            {
                chain(null)
            };
            return new AsyncTypeSafeChainImpl<TIn, T>(
                chain,
                (_, __) => compute(storage[0]),
                storage,
                default(IAsyncPropertyByType<TIn>[]) //a null to resolve ambiguous constructors to the right one
            );
        }
    }

    public partial class AsyncTypeSafeChainImpl<TIn, T> : AsyncPropertyCA<T>, IAsyncAutoCompute<T>, ITypeSafeChain
    {
        private readonly Func<ITypeSafeChain, TIn> _chain;
        private readonly TIn[] _valueStorage;

        readonly System.Collections.Generic.List<IProperty> _oldLinks = [],
                                              _newLinks = [];

        private IAsyncPropertyByType<T> _target = null;
        private readonly IAsyncPropertyByType<TIn>[]? _propertyStorage;

        internal AsyncTypeSafeChainImpl(Func<ITypeSafeChain, TIn> chain, PropertyBase<T>.Validator compute, TIn[] storage, IAsyncPropertyByType<TIn>[] property) : base((AsyncProperty<T>.OnChangedAsync)null, compute)
        {
            _chain = chain;
            _valueStorage = storage;
            _propertyStorage = property;
        }

        /// <summary>
        /// Under the lock, this records the target the first time, reruns the chain so it records
        /// the properties it reads, and rewires back-links to match. Only a call from the source
        /// side (p null) then updates the target outside the lock.
        /// </summary>
        public void Link(IAsyncPropertyByType<T>? p)
        //The act of re-computing this chain itself is dependent on the source of re-computing:
        //If p is not null -> re-computing is signalled from the target. Otherwise it is re-computing from the source
        {
            IAsyncPropertyByType<T> t;
            lock (_oldLinks)
            {
                // The first non-null p becomes the target for good; later different targets are
                // only logged.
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
                    // Passing this lets each ChainValue call append its property to _newLinks in
                    // the order it is read.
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
                    // If the chain read no property there is no write-back target; two-way write-back goes to the
                    // property read last.
                    if (_newLinks.LastOrDefault() is IAsyncPropertyByType<TIn> lastProp)
                        _propertyStorage[0] = lastProp;
                    else
                        _propertyStorage[0] = null;
                }
                // Lists are compared by position. For example, old [A,B,C] and new [A,D]: C is
                // detached, B is swapped for D, and A is left alone, so it isn't registered twice.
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
                // New links become the baseline and _newLinks is emptied for the next run, so
                // AttachToChain's duplicate check covers a single run only.
                _oldLinks.Clear();
                _oldLinks.AddRange(_newLinks);
                _newLinks.Clear();
            }
            if (p == null) t.UpdateSelfAndDependentAsync(); //This is re-computing from source
        }

        public void Update() => Link(null);

        /// <summary>
        /// This has the back-link signature; the source that changed is ignored, and the chain
        /// always recomputes as source-driven.
        /// </summary>
        private void Link(IProperty? source)
        {
            Link(null); //This is re-computing from source
        }

        public void AttachToChain(IProperty? p)
        {
            if (p is null) return;
            // Each property is linked once per run even if the chain reads it several times.
            if (_newLinks.Contains(p)) return;
            _newLinks.Add(p);
        }
    }
}
