/*
 * Builds an asynchronous two-way chain. One run of the chain with a null chain argument seeds the
 * shared value slot. A shared one-slot property array lets writes to the chain flow back to the
 * property the chain read last.
 */
using System;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe
{
    public static class AsyncTwoWayTypeSafeChain
    {
        public static AsyncTypeSafeChainImpl<T, T> Get<T>(Func<ITypeSafeChain, T> chain)
        {
            var storage = new[]
            {
                chain(null)
            };
            var property = new IAsyncPropertyByType<T>?[1];
            return new AsyncTypeSafeChainImpl<T, T>(
                chain,
                (value, dst) =>
                {
                    // During auto computation, or when dst is not auto-computed, the chain's
                    // latest value wins over the incoming one.
                    if (dst.InAutoComputation || !dst.AutoComputed) return storage[0];
                    var p = property[0];
                    p?.SetAsync(value, false);
                    if (p != null) return value;
                    return default(T); //Not important
                },
                storage,
                property
            );
        }
    }
}
