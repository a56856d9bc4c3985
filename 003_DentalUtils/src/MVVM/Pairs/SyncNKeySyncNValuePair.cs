/*
 * Binds a nullable struct key to a nullable struct value, both held in synchronous properties.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.Pairs;
public class SyncNKeySyncNValuePair<TKey, TValue>
    : SyncNKeySyncValuePair<TKey, TValue?>
    where TKey : struct where TValue : struct {
    /// <summary>
    /// Only the key may start as null here: value is a plain TValue lifted to TValue?, so a null
    /// start value needs the UIPropertyCA overload.
    /// </summary>
    public SyncNKeySyncNValuePair(TKey? key, TValue value)
        : this(new UIPropertyCA<TKey?>(defaultValue: key),
               new UIPropertyCA<TValue?>(defaultValue: value)) { }
    public SyncNKeySyncNValuePair(
        UIPropertyCA<TKey?> keyCA,
        UIPropertyCA<TValue?> valueCA)
        : base(keyCA, valueCA) { }
    protected override ISyncPropertyByType<TValue?> GenValueProperty(
        UniqueID uniqueID,
        UIPropertyCA<TValue?> ca)
        => new UIPropertyN<TValue>(uniqueID, ca);
}
