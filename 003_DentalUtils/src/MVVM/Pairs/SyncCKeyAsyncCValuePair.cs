/*
 * Binds a class-typed key to a class-typed value held in an asynchronous property, using
 * AsyncUIPropertyC for the value.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncCKeyAsyncCValuePair<TKey, TValue> : SyncCKeyAsyncValuePair<TKey, TValue>
    where TKey : class where TValue : class {
    public SyncCKeyAsyncCValuePair(
        UIPropertyCA<TKey> keyCA,
        AsyncUIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// Invoked from the base constructor, so it may use only its parameters.
    /// </summary>
    protected override IAsyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        AsyncUIPropertyCA<TValue> ca)
        => new AsyncUIPropertyC<TValue>(uniqueID, ca);
}
