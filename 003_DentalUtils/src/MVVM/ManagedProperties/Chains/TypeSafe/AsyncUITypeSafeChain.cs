using System;
using System.Linq;
using static Dental.Utils.Core.RunningLog;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe
{
    public static class AsyncUITypeSafeChain
    {
        public static AsyncUITypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain) => Get(chain, t => t);

        public static AsyncUITypeSafeChainImpl<TIn, T> Get<TIn, T>(Func<ITypeSafeChain, TIn> chain, Func<TIn, T> compute)
        {
            // The one-element array is shared with the Impl, so compute sees each result that Link
            // writes.
            var storage = new[]
            {
                chain(null)
            };
            return new AsyncUITypeSafeChainImpl<TIn, T>(
                chain,
                (_, __) => compute(storage[0]),
                storage,
                default(IAsyncPropertyByType<TIn>[]) //a null to resolve ambiguous constructors to the right one
            );
        }
    }

    public partial class AsyncUITypeSafeChainImpl<TIn, T> : AsyncUIPropertyCA<T>, IAsyncAutoCompute<T>, ITypeSafeChain
    {
        private readonly Func<ITypeSafeChain, TIn> _chain;
        private readonly TIn[] _valueStorage;

        readonly System.Collections.Generic.List<IProperty> _oldLinks = [],
                                              _newLinks = [];

        private IAsyncPropertyByType<T> _target = null;
        private readonly IAsyncPropertyByType<TIn>[]? _propertyStorage;

        internal AsyncUITypeSafeChainImpl(Func<ITypeSafeChain, TIn> chain, PropertyBase<T>.Validator compute, TIn[] storage, IAsyncPropertyByType<TIn>[] property) : base((AsyncUIPropertyBase<T>.OnChangedAsync)null, compute)
        {
            _chain = chain;
            _valueStorage = storage;
            _propertyStorage = property;
        }

        /// <summary>
        /// Under the lock, this records the first target, reruns the chain to collect the
        /// properties it reads, and rewires back-links. Only source-driven calls (p null) update
        /// the target, after the lock is released.
        /// </summary>
        public void Link(IAsyncPropertyByType<T>? p)
        //The act of re-computing this chain itself is dependent on the source of re-computing:
        //If p is not null -> re-computing is signalled from the target. Otherwise it is re-computing from the source
        {
            IAsyncPropertyByType<T> t;
            lock (_oldLinks)
            {
                // Only the first non-null p is kept; a different later target is logged and
                // ignored.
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
                    // Each ChainValue call made with this appends its property to _newLinks in
                    // read order.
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
                    // When the chain read nothing there is no write-back target; write-back targets
                    // the property read last.
                    if (_newLinks.LastOrDefault() is IAsyncPropertyByType<TIn> lastProp)
                        _propertyStorage[0] = lastProp;
                    else
                        _propertyStorage[0] = null;
                }
                // Matched by position. For example, old [A,B,C] and new [A,D]: C is dropped, B is
                // replaced by D, and A is untouched, so it is not added twice.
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
                // New links become the old ones, and _newLinks is cleared so the next run starts
                // empty.
                _oldLinks.Clear();
                _oldLinks.AddRange(_newLinks);
                _newLinks.Clear();
            }
            if (p == null) t.UpdateSelfAndDependentAsync(); //This is re-computing from source
        }

        public void Update() => Link(null);

        /// <summary>
        /// The back-link callback ignores its source and always recomputes from the source side.
        /// </summary>
        private void Link(IProperty? source)
        {
            Link(null); //This is re-computing from source
        }

        public void AttachToChain(IProperty? p)
        {
            if (p is null) return;
            // A property read several times in one run is linked only once.
            if (_newLinks.Contains(p)) return;
            _newLinks.Add(p);
        }
    }
}
