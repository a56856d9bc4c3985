/*
 * Binds a nullable struct key to a nullable struct value held asynchronously, so both Key and
 * Value may be null.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncNKeyAsyncNValuePair<TKey, TValue>
    : SyncNKeyAsyncValuePair<TKey, TValue?>
    where TKey : struct where TValue : struct {
    public SyncNKeyAsyncNValuePair(
        UIPropertyCA<TKey?> keyCA,
        AsyncUIPropertyCA<TValue?> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// Passes the underlying struct TValue to AsyncUIPropertyN, which serves the TValue? interface.
    /// </summary>
    protected override IAsyncPropertyByType<TValue?> GenValueProperty(
        UniqueID uniqueID,
        AsyncUIPropertyCA<TValue?> ca)
        => new AsyncUIPropertyN<TValue>(uniqueID, ca);
}
