/*
 * Binds a nullable struct key to a non-nullable struct value, both in synchronous properties.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncNKeySyncSValuePair<TKey, TValue>
    : SyncNKeySyncValuePair<TKey, TValue>
    where TKey : struct where TValue : struct {
    /// <summary>
    /// A null key is allowed; each argument seeds a new UIPropertyCA before chaining to the other
    /// constructor.
    /// </summary>
    public SyncNKeySyncSValuePair(TKey? key, TValue value)
        : this(new UIPropertyCA<TKey?>(defaultValue: key),
               new UIPropertyCA<TValue>(defaultValue: value)) { }
    public SyncNKeySyncSValuePair(
        UIPropertyCA<TKey?> keyCA,
        UIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// UIPropertyS holds the value.
    /// </summary>
    protected override ISyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue> ca)
        => new UIPropertyS<TValue>(uniqueID, ca);
}
