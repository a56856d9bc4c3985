/*
 * Binds a class-typed key to a non-nullable struct value, both held in synchronous properties.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncCKeySyncSValuePair<TKey, TValue>
    : SyncCKeySyncValuePair<TKey, TValue>
    where TKey : class where TValue : struct {
    /// <summary>
    /// Turns the two plain values into defaults of new UIPropertyCA objects and chains to the next
    /// constructor.
    /// </summary>
    public SyncCKeySyncSValuePair(TKey key, TValue value)
        : this(new UIPropertyCA<TKey>(defaultValue: key),
               new UIPropertyCA<TValue>(defaultValue: value)) { }
    public SyncCKeySyncSValuePair(
        UIPropertyCA<TKey> keyCA,
        UIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// UIPropertyS holds the struct value; it is built during base construction.
    /// </summary>
    protected override ISyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue> ca)
        => new UIPropertyS<TValue>(uniqueID, ca);
}
