/*
 * Binds a non-nullable struct key to a nullable struct value, both held synchronously.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncSKeySyncNValuePair<TKey, TValue>
    : SyncSKeySyncValuePair<TKey, TValue?>
    where TKey : struct where TValue : struct {
    /// <summary>
    /// value is a plain TValue lifted to TValue?, so this overload never starts Value at null; use
    /// the UIPropertyCA overload for that.
    /// </summary>
    public SyncSKeySyncNValuePair(TKey key, TValue value)
        : this(new UIPropertyCA<TKey>(defaultValue: key),
               new UIPropertyCA<TValue?>(defaultValue: value)) { }
    public SyncSKeySyncNValuePair(
        UIPropertyCA<TKey> keyCA,
        UIPropertyCA<TValue?> valueCA)
        : base(keyCA, valueCA) { }
    protected override ISyncPropertyByType<TValue?> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue?> ca)
        => new UIPropertyN<TValue>(uniqueID, ca);
}
