/*
 * Holds a key and a value, each in a synchronous property made by abstract factory methods, and
 * exposes Key and Value as plain properties that read ReadonlyValue and write through Set.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public abstract class SyncKeySyncValuePair<TKey, TValue>
    : PropertyChangedBase {
    public readonly ISyncPropertyByType<TKey> Ex__Key;
    public readonly ISyncPropertyByType<TValue> Ex__Value;
    public TKey Key {
        get => Ex__Key.ReadonlyValue;
        set => Ex__Key.Set(value);
    }
    public TValue Value {
        get => Ex__Value.ReadonlyValue;
        set => Ex__Value.Set(value);
    }
    protected SyncKeySyncValuePair(
        UIPropertyCA<TKey> exKey,
        UIPropertyCA<TValue> exValue) {
        // Both factories run here, before any subclass constructor body, so overrides must rely
        // only on their parameters; the key is built and flagged first, then the value.
        Ex__Key = GenKeyProperty(UID(nameof(Ex__Key)), exKey);
        Ex__Key.Key = true;
        Ex__Value = GenValueProperty(UID(nameof(Ex__Value)), exValue);
    }
    protected abstract ISyncPropertyByType<TKey> GenKeyProperty(
        UniqueID uniqueID,
        UIPropertyCA<TKey> ca);
    protected abstract ISyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue> ca);
}
