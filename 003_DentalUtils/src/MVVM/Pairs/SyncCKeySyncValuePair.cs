/*
 * Fixes the key half of a synchronous pair to class-typed keys and leaves the value property to
 * subclasses.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public abstract class SyncCKeySyncValuePair<TKey, TValue>
    : SyncKeySyncValuePair<TKey, TValue>
    where TKey : class {
    protected SyncCKeySyncValuePair(UIPropertyCA<TKey> keyCA,
        UIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// Called by the base constructor before Ex__Value is built.
    /// </summary>
    protected override ISyncPropertyByType<TKey> GenKeyProperty(
        UniqueID uniqueID,
        UIPropertyCA<TKey> ca)
        => new UIPropertyC<TKey>(uniqueID, ca);
}
