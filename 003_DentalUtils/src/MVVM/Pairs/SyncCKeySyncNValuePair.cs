/*
 * Binds a class-typed key to a nullable struct value, both held synchronously; the base uses
 * TValue?, so Value accepts null.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncCKeySyncNValuePair<TKey, TValue>
    : SyncCKeySyncValuePair<TKey, TValue?>
    where TKey : class where TValue : struct {
    /// <summary>
    /// value is a plain TValue lifted to TValue?, so this overload cannot start Value at null; pass
    /// a UIPropertyCA&lt;TValue?&gt; to the other overload for that.
    /// </summary>
    public SyncCKeySyncNValuePair(TKey key, TValue value)
        : this(new UIPropertyCA<TKey>(defaultValue: key),
               new UIPropertyCA<TValue?>(defaultValue: value)) { }
    public SyncCKeySyncNValuePair(
        UIPropertyCA<TKey> keyCA,
        UIPropertyCA<TValue?> valueCA)
        : base(keyCA, valueCA) { }
    protected override ISyncPropertyByType<TValue?> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue?> ca)
        => new UIPropertyN<TValue>(uniqueID, ca);
}
