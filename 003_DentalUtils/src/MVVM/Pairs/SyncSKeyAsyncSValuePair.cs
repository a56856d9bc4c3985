/*
 * Binds a struct key to a struct value, neither nullable, with the value held in an asynchronous
 * property.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncSKeyAsyncSValuePair<TKey, TValue>
    : SyncSKeyAsyncValuePair<TKey, TValue>
    where TKey : struct where TValue : struct {
    public SyncSKeyAsyncSValuePair(
        UIPropertyCA<TKey> keyCA,
        AsyncUIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// AsyncUIPropertyS holds the value; it is built during base construction.
    /// </summary>
    protected override IAsyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        AsyncUIPropertyCA<TValue> ca)
        => new AsyncUIPropertyS<TValue>(uniqueID, ca);
}
