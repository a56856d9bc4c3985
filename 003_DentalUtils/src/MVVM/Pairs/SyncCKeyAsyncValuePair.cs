/*
 * Supplies a key/value pair whose key has to be a reference type, and builds the synchronous key
 * property as a UIPropertyC so the async value half is left to the base pair.
 */
using Dental.Utils.MVVM.ManagedProperties;
using System.Runtime.CompilerServices;

namespace Dental.Utils.MVVM.Pairs
{
    public abstract class SyncCKeyAsyncValuePair<TKey, TValue> : SyncKeyAsyncValuePair<TKey, TValue>
        where TKey : class
    {
        protected SyncCKeyAsyncValuePair(
            UIPropertyCA<TKey> keyCA,
            AsyncUIPropertyCA<TValue> valueCA)
            : base(keyCA, valueCA)
        { }

        protected override ISyncPropertyByType<TKey> GenKeyProperty(UniqueID uniqueID, UIPropertyCA<TKey> ca)
        {
            // The key property is created from the same unique ID and constructor arguments that
            // the base pair passes in.
            return new UIPropertyC<TKey>(uniqueID, ca, false);
        }
    }
}
