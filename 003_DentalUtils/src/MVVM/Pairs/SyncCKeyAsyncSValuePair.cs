/*
 * Binds a class-typed key to a non-nullable struct value held asynchronously, so Value cannot be
 * null.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncCKeyAsyncSValuePair<TKey, TValue>
    : SyncCKeyAsyncValuePair<TKey, TValue>
    where TKey : class where TValue : struct {
    public SyncCKeyAsyncSValuePair(
        UIPropertyCA<TKey> keyCA,
        AsyncUIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// Uses AsyncUIPropertyS for the struct value and runs inside the base constructor.
    /// </summary>
    protected override IAsyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        AsyncUIPropertyCA<TValue> ca)
        => new AsyncUIPropertyS<TValue>(uniqueID, ca);
}
