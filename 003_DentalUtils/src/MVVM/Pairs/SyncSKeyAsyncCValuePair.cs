/*
 * Binds a non-nullable struct key to a class-typed value held in an asynchronous property.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncSKeyAsyncCValuePair<TKey, TValue>
    : SyncSKeyAsyncValuePair<TKey, TValue>
    where TKey : struct where TValue : class {
    public SyncSKeyAsyncCValuePair(
        UIPropertyCA<TKey> keyCA,
        AsyncUIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// AsyncUIPropertyC holds the value; this runs while the base constructor runs.
    /// </summary>
    protected override IAsyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        AsyncUIPropertyCA<TValue> ca)
        => new AsyncUIPropertyC<TValue>(uniqueID, ca);
}
