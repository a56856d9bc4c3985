/*
 * Binds a non-nullable struct key to a nullable struct value held asynchronously, so only Value
 * may be null.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncSKeyAsyncNValuePair<TKey, TValue>
    : SyncSKeyAsyncValuePair<TKey, TValue?>
    where TKey : struct where TValue : struct {
    public SyncSKeyAsyncNValuePair(
        UIPropertyCA<TKey> keyCA,
        AsyncUIPropertyCA<TValue?> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// AsyncUIPropertyN takes the underlying struct type.
    /// </summary>
    protected override IAsyncPropertyByType<TValue?> GenValueProperty(
        UniqueID uniqueID,
        AsyncUIPropertyCA<TValue?> ca)
        => new AsyncUIPropertyN<TValue>(uniqueID, ca);
}
