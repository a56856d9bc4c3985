/*
 * Closes the synchronous pair over TKey?, so keys may be null, and builds the key property as
 * UIPropertyN over the underlying struct.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public abstract class SyncNKeySyncValuePair<TKey, TValue>
    : SyncKeySyncValuePair<TKey?, TValue> where TKey : struct {
    protected SyncNKeySyncValuePair(
        UIPropertyCA<TKey?> keyCA,
        UIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    protected override ISyncPropertyByType<TKey?> GenKeyProperty(
        UniqueID uniqueID,
        UIPropertyCA<TKey?> ca)
        => new UIPropertyN<TKey>(uniqueID, ca);
}
