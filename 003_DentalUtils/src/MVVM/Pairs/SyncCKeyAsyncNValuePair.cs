/*
 * Binds a class-typed key to a nullable struct value held asynchronously; the base is closed over
 * TValue?, so Value can be null.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncCKeyAsyncNValuePair<TKey, TValue>
    : SyncCKeyAsyncValuePair<TKey, TValue?>
    where TKey : class where TValue : struct {
    public SyncCKeyAsyncNValuePair(
        UIPropertyCA<TKey> keyCA,
        AsyncUIPropertyCA<TValue?> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// AsyncUIPropertyN takes the underlying struct TValue while serving the TValue? interface.
    /// </summary>
    protected override IAsyncPropertyByType<TValue?> GenValueProperty(
        UniqueID uniqueID,
        AsyncUIPropertyCA<TValue?> ca)
        => new AsyncUIPropertyN<TValue>(uniqueID, ca);
}
