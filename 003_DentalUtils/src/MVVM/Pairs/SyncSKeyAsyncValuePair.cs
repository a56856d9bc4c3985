/*
 * Fixes the key half of an asynchronous pair to non-nullable struct keys, built as UIPropertyS,
 * and leaves the value property to subclasses.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public abstract class SyncSKeyAsyncValuePair<TKey, TValue>
    : SyncKeyAsyncValuePair<TKey, TValue>
    where TKey : struct {
    protected SyncSKeyAsyncValuePair(
        UIPropertyCA<TKey> keyCA,
        AsyncUIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// Runs first in the base constructor, before the value property.
    /// </summary>
    protected override ISyncPropertyByType<TKey> GenKeyProperty(
        UniqueID uniqueID,
        UIPropertyCA<TKey> ca)
        => new UIPropertyS<TKey>(uniqueID, ca);
}
