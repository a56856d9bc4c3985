/*
 * Binds a nullable struct key to a class-typed value, both held synchronously, with a constructor
 * that takes plain values.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncNKeySyncCValuePair<TKey, TValue>
    : SyncNKeySyncValuePair<TKey, TValue>
    where TKey : struct where TValue : class {
    /// <summary>
    /// key is TKey?, so null is accepted as the initial key; both arguments become defaults of new
    /// UIPropertyCA objects.
    /// </summary>
    public SyncNKeySyncCValuePair(TKey? key, TValue value)
        : this(new UIPropertyCA<TKey?>(defaultValue: key),
               new UIPropertyCA<TValue>(defaultValue: value)) { }
    public SyncNKeySyncCValuePair(
        UIPropertyCA<TKey?> keyCA,
        UIPropertyCA<TValue> valueCA)
        : base(keyCA, valueCA) { }
    /// <summary>
    /// UIPropertyC holds the class value.
    /// </summary>
    protected override ISyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue> ca)
        => new UIPropertyC<TValue>(uniqueID, ca);
}
