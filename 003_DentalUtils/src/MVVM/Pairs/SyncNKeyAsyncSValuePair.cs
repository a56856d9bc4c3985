/*
 * Binds a nullable struct key to a non-nullable struct value held in an asynchronous property.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncNKeyAsyncSValuePair<TKey, TValue>
    : SyncNKeyAsyncValuePair<TKey, TValue>
    where TKey : struct where TValue : struct {
    public SyncNKeyAsyncSValuePair(
        UIPropertyCA<TKey?> keyCA,
        AsyncUIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// AsyncUIPropertyS holds the struct value; it is built during base construction.
    /// </summary>
    protected override IAsyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        AsyncUIPropertyCA<TValue> ca)
        => new AsyncUIPropertyS<TValue>(uniqueID, ca);
}
