/*
 * Binds a class-typed key to a class-typed value, both held in synchronous properties, and offers
 * a shortcut constructor that takes plain values.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncCKeySyncCValuePair<TKey, TValue>
    : SyncCKeySyncValuePair<TKey, TValue>
    where TKey : class where TValue : class {
    /// <summary>
    /// Wraps each argument as the default value of a new UIPropertyCA, then chains to the overload
    /// that takes UIPropertyCA objects.
    /// </summary>
    public SyncCKeySyncCValuePair(TKey key, TValue value)
        : this(new UIPropertyCA<TKey>(defaultValue: key),
               new UIPropertyCA<TValue>(defaultValue: value)) { }
    public SyncCKeySyncCValuePair(
        UIPropertyCA<TKey> keyCA,
        UIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// Called from the base constructor after the key property is built.
    /// </summary>
    protected override ISyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue> ca)
        => new UIPropertyC<TValue>(uniqueID, ca);
}
