/*
 * Binds a non-nullable struct key to a class-typed value, both held in synchronous properties.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncSKeySyncCValuePair<TKey, TValue>
    : SyncSKeySyncValuePair<TKey, TValue>
    where TKey : struct where TValue : class {
    /// <summary>
    /// Seeds new UIPropertyCA objects with the two values as defaults and chains to the other
    /// constructor.
    /// </summary>
    public SyncSKeySyncCValuePair(TKey key, TValue value)
        : this(new UIPropertyCA<TKey>(defaultValue: key),
               new UIPropertyCA<TValue>(defaultValue: value)) { }
    public SyncSKeySyncCValuePair(
        UIPropertyCA<TKey> keyCA,
        UIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// UIPropertyC holds the class value.
    /// </summary>
    protected override ISyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue> ca)
        => new UIPropertyC<TValue>(uniqueID, ca);
}
