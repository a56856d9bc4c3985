/*
 * The short constructor only attaches to the data service for the parameter and leaves the
 * selection members null. The full one keeps SelectedKey and SelectedData in step through a
 * converter over the service's items. ApplySelection pushes the selected key to the master
 * property and ResetSelection pulls it back; with the short constructor both do nothing. Activate
 * and Deactivate forward to the service and count usages to derive Background.
 */
using System.Collections.ObjectModel;
using System.Threading;

using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedCollections;

namespace Dental.Utils.Core.DataServices;

/// <summary>
/// Provides a dedicated property for fetching data according its identifier through data service.
/// In case the master property is reassigned, data reference is re-evaluated as well.
/// </summary>
/// <typeparam name="TData">Data type</typeparam>
/// <typeparam name="TKey">Data key type</typeparam>
/// <typeparam name="TProperty">Identifier type (not necessarily TKey)</typeparam>
/// <typeparam name="TParam">Key for parameterization of the data service</typeparam>
/// <typeparam name="TService">Instantiable type of the data service</typeparam>
/// <typeparam name="TServiceRoot">Data service root</typeparam>
public class HelperVM<TData, TKey, TProperty, TParam, TService, TServiceRoot> : ViewModelBase, ITypedHelperVM<TParam> where TData : class, IPropertyChanged where TKey : IEquatable<TKey> where TService : DataService<TData, TKey>, ICodeDataService where TServiceRoot : ParameterizedDataServiceBase<TData, TKey, TParam, TService>
{
    public HelperVM(TServiceRoot rootService, TParam param)
    {
        Param = param;
        KeyProperty = null;
        Property2Key = null;
        Key2Property = null;
        // Gets the service for this parameter from the root; its item collection becomes DataHook.
        var imp = rootService.GetDataService(Param);
        Dependency = imp;
        TypedDependency = imp;
        DataHook = imp.DataHook;
        SelectedKey = null;
        SelectedData = null;
        _dataConverter = null;
        CW = null;
    }

    public HelperVM(TServiceRoot rootService, TParam param, ISyncPropertyByType<TProperty> keyProperty, Func<TData, TKey> keyFunction, Func<TProperty, TKey> property2Key, Func<TKey, TProperty> key2Property)
    {
        Param = param;
        KeyProperty = keyProperty;
        Property2Key = property2Key;
        Key2Property = key2Property;
        var imp = rootService.GetDataService(Param);
        Dependency = imp;
        TypedDependency = imp;
        DataHook = imp.DataHook;
        // The initial key is the master property's current value converted through Property2Key.
        SelectedKey = new UIProperty<TKey>(UID(nameof(SelectedKey)), new UIPropertyCA<TKey>(null, Property2Key(KeyProperty.ReadonlyValue), null, null));
        SelectedData = new UIProperty<TData>(UID(nameof(SelectedData)), new UIPropertyCA<TData>(null, default, null, null));

        // Maps a key to the first item in DataHook whose key equals it, or null when none matches;
        // keyFunction gives the reverse direction.
        _dataConverter = new TypeCast<TKey, TData>(SelectedKey, SelectedData, key => DataHook.FirstOrDefault(o => keyFunction(o).Equals(key)), keyFunction);
        CW = new CollectionWatcher<TData>(DataHook);
        // Re-runs the conversion for the current key each time the watcher responds, so
        // SelectedData follows reloaded items.
        CW.AddResponse(
            (_) => 
                {
                    _dataConverter.Execute(SelectedKey);
                    return;
                }
        );
    }

    public void ApplySelection()
    {
        // A null KeyProperty, as left by the short constructor, makes this a no-op.
        KeyProperty?.Set(Key2Property(SelectedKey.Value), false, true, true);
    }

    public void ResetSelection()
    {
        // The null-conditional skips the whole call, argument included, when SelectedKey is null,
        // so KeyProperty is not read then.
        SelectedKey?.Set(Property2Key(KeyProperty!.ReadonlyValue), false, true, true);
    }

    public IDataService Dependency { get; }
    public TService TypedDependency { get; }
    public readonly ObservableCollection<TData> DataHook;
    public readonly TParam Param;
    
    public readonly UIProperty<TData> SelectedData;
    public readonly UIProperty<TKey> SelectedKey;
    public readonly ISyncPropertyByType<TProperty>? KeyProperty;

    private readonly TypeCast<TKey, TData>? _dataConverter;
    public readonly Func<TProperty, TKey>? Property2Key;
    public readonly Func<TKey, TProperty>? Key2Property;
    public readonly CollectionWatcher<TData>? CW;

    private bool _background;

    protected override void DisposeManaged()
    {
        // Stops the watcher and converter before the base dispose runs.
        CW?.Dispose();
        _dataConverter?.Dispose();
        
        base.DisposeManaged();
    }
    
    [Newtonsoft.Json.JsonIgnore] public override bool DataServiceObject => true;

    /// <summary>
    /// Count of active users, changed with Interlocked so concurrent calls are not lost.
    /// </summary>
    private int _usages;
    public bool Background => _background;

    public void Activate()
    {
        Dependency.Activate();
        // Background is true once the count is back at zero or below. Example: Activate, Activate,
        // Deactivate gives counts 1, 2, 1 and false; a second Deactivate gives 0 and true.
        _background = Interlocked.Increment(ref _usages) <= 0;
    }

    public void Deactivate()
    {
        Dependency.Deactivate();
        _background = Interlocked.Decrement(ref _usages) <= 0;
    }

    public bool Pinned { get; set; }
}
