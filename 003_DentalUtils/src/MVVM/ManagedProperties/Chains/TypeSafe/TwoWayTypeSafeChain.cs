/*
 * Builds synchronous two-way chains. Each factory runs the chain once with a null chain argument
 * to seed a one-element value array, and creates a one-element property array that
 * TypeSafeChainImpl.Link refills with the property the chain read last. The validator closes over
 * both arrays, so a value set on the chain is passed through Set to that property. The three
 * overloads differ only in the change callback handed to the constructor: none, OnChanged or
 * OnChangedEx.
 */
using System;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe
{
    public static class TwoWayTypeSafeChain
    {
        public static TypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain)
        {
            var storage = new[]
            {
                chain(null)
            };
            var property = new ISyncPropertyByType<T>?[1];
            return new TypeSafeChainImpl<T, T>(
                chain,
                (value, dst) =>
                {
                    // While auto-computing, or when dst is not auto-computed, the validator
                    // returns the chain's latest value instead of the incoming one.
                    if (dst.InAutoComputation || !dst.AutoComputed) return storage[0];
                    var p = property[0];
                    p?.Set(value);
                    // The property slot starts out null and stays null until Link finds a readable
                    // property. Until then a set value is dropped and default(T) is returned.
                    if (p != null) return value;
                    return default(T); //Not important
                },
                storage,
                property
            );
        }

        public static TypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain, Property<T>.OnChanged callback)
        {
            var storage = new[]
            {
                chain(null)
            };
            var property = new ISyncPropertyByType<T>?[1];
            return new TypeSafeChainImpl<T, T>(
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

        public static TypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain, Property<T>.OnChangedEx callback)
        {
            var storage = new[]
            {
                chain(null)
            };
            var property = new ISyncPropertyByType<T>?[1];
            return new TypeSafeChainImpl<T, T>(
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
