/*
 * Binds a struct key to a struct value, neither nullable, both held in synchronous properties.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncSKeySyncSValuePair<TKey, TValue>
    : SyncSKeySyncValuePair<TKey, TValue>
    where TKey : struct where TValue : struct {
    /// <summary>
    /// Seeds new UIPropertyCA objects with the two values as defaults and chains to the other
    /// constructor.
    /// </summary>
    public SyncSKeySyncSValuePair(TKey key, TValue value)
        : this(new UIPropertyCA<TKey>(defaultValue: key),
               new UIPropertyCA<TValue>(defaultValue: value)) { }
    public SyncSKeySyncSValuePair(
        UIPropertyCA<TKey> keyCA,
        UIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// UIPropertyS holds the value; it is built during base construction.
    /// </summary>
    protected override ISyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue> ca)
        => new UIPropertyS<TValue>(uniqueID, ca);
}
