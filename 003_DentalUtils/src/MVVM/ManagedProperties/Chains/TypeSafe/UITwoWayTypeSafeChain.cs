/*
 * Builds UI-bound two-way chains on UITypeSafeChainImpl. Each factory runs the chain once with a
 * null chain argument to seed a shared one-element value array, and creates a one-element property
 * slot handed to the constructor. The validator closes over both, so a value set on the chain is
 * passed through Set to whatever property fills the slot. The overloads differ only in whether an
 * OnChanged or OnChangedEx callback from UIPropertyBase is passed.
 */
using System;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe
{
    public static class UITwoWayTypeSafeChain
    {
        public static UITypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain)
        {
            var storage = new[]
            {
                chain(null)
            };
            var property = new ISyncPropertyByType<T>?[1];
            return new UITypeSafeChainImpl<T, T>(
                chain,
                (value, dst) =>
                {
                    // While auto-computing, or when dst is not auto-computed, the chain's latest
                    // value is returned instead of the incoming one.
                    if (dst.InAutoComputation || !dst.AutoComputed) return storage[0];
                    var p = property[0];
                    p?.Set(value);
                    // With the slot still empty, nothing is written and default(T) is returned.
                    if (p != null) return value;
                    return default(T); //Not important
                },
                storage,
                property
            );
        }

        public static UITypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain, UIPropertyBase<T>.OnChanged callback)
        {
            var storage = new[]
            {
                chain(null)
            };
            var property = new ISyncPropertyByType<T>?[1];
            return new UITypeSafeChainImpl<T, T>(
                chain,
                (value, dst) =>
                {
                    if (dst.InAutoComputation || !dst.AutoComputed) return storage[0];
                    var p = property[0];
                    p?.Set(value);
                    if (p != null) return value;
                    return default(T); //Not important
                },
                callback,
                storage,
                property
            );
        }

        public static UITypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain, UIPropertyBase<T>.OnChangedEx callback)
        {
            var storage = new[]
            {
                chain(null)
            };
            var property = new ISyncPropertyByType<T>?[1];
            return new UITypeSafeChainImpl<T, T>(
                chain,
                (value, dst) =>
                {
                    if (dst.InAutoComputation || !dst.AutoComputed) return storage[0];
                    var p = property[0];
                    p?.Set(value);
                    if (p != null) return value;
                    return default(T); //Not important
                },
                callback,
                storage,
                property
            );
        }
    }
}
