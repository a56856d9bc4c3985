/*
 * Closes the asynchronous pair over TKey?, so keys may be null, and builds the key property as
 * UIPropertyN over the underlying struct.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public abstract class SyncNKeyAsyncValuePair<TKey, TValue>
    : SyncKeyAsyncValuePair<TKey?, TValue> where TKey : struct {
    protected SyncNKeyAsyncValuePair(
        UIPropertyCA<TKey?> keyCA,
        AsyncUIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// Runs first in the base constructor, before the value property.
    /// </summary>
    protected override ISyncPropertyByType<TKey?> GenKeyProperty(
        UniqueID uniqueID,
        UIPropertyCA<TKey?> ca)
        => new UIPropertyN<TKey>(uniqueID, ca);
}
