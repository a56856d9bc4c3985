using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
/// <summary>
/// Base for pairs whose key is set at once and whose value is set on a thread-pool task.
/// </summary>
public abstract class SyncKeyAsyncValuePair<TKey, TValue>
    : PropertyChangedBase {
    public readonly ISyncPropertyByType<TKey> Ex__Key;
    public readonly IAsyncPropertyByType<TValue> Ex__Value;
    public TKey Key {
        get => Ex__Key.ReadonlyValue;
        set => Ex__Key.Set(value);
    }
    private Task _valueSet = Task.CompletedTask;
    public TValue Value {
        get => Ex__Value.ReadonlyValue;
        // The setter returns before the value changes, so reading Value right after may still give
        // the old value. Each set starts once the one before has stored its value, so the last
        // assignment is the one kept. The task is not awaited, so its exceptions do not reach the
        // caller.
        set => _valueSet = _valueSet.ContinueWith(_ => Ex__Value.SetAsync(
            value, callCallback: true), TaskScheduler.Default).Unwrap();
    }
    /// <summary>
    /// Subclasses pick the key property to match the key type.
    /// </summary>
    protected abstract ISyncPropertyByType<TKey> GenKeyProperty(
        UniqueID uniqueID,
        UIPropertyCA<TKey> ca);
    protected abstract IAsyncPropertyByType<TValue> GenValueProperty(
        UniqueID uniqueID,
        AsyncUIPropertyCA<TValue> ca);
    protected SyncKeyAsyncValuePair(
        UIPropertyCA<TKey> exKey,
        AsyncUIPropertyCA<TValue> exValue) {
        // Abstract factories run here, before subclass constructors, so overrides may use only
        // their arguments.
        Ex__Key = GenKeyProperty(UID(nameof(Ex__Key)), exKey);
        // Marks this property as the pair's key; it must follow its creation.
        Ex__Key.Key = true;
        Ex__Value = GenValueProperty(
            UID(nameof(Ex__Value)), exValue);
    }
}
