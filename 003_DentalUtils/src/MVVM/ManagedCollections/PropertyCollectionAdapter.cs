using System.Collections.ObjectModel;
using Dental.Utils.Core;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

/// <summary>Sync-bind adapter for a property which supports owner collection pointer replacement.
/// Useful for sub-models that never store cross-pointers and are prone to be replaced. Don't use
/// for non-standard operation like, e.g. add/remove from source collection or if you want to keep 
/// destination collection alive and could not leave it idle.</summary>
/// <typeparam name="TIn">Source collection owner type.</typeparam>
/// <typeparam name="TItem">Source collection item type. Must contain a settable 'Parent' property to enable access inside the item.</typeparam>
public class PropertyCollectionAdapter<TIn, TItem>: IDisposable {
  private readonly ObservableCollection<TItem> _dst;  // Notify-bound to UI
  private readonly Func<TIn, ObservableCollection<TItem>?> _acc; // Accessor to source collection.
  private readonly IPropertyByType<TIn>      _src;
  private ObservableCollection<TItem>? _sync; 
  private readonly LazyFakeEvent _event;

  public PropertyCollectionAdapter(IPropertyByType<TIn> src,
                                   Func<TIn, ObservableCollection<TItem>?> acc,
                                   ObservableCollection<TItem>? dst = null) {
    _dst = dst ?? [];
    _src = src; 
    _acc = acc;
    _event = new LazyFakeEvent(_ => CollectionChangeResponse());
    _src.BackLinks.Add(PropertyChangeResponse);
    PropertyChangeResponse(null); // Call initial property binding
  }

  public ObservableCollection<TItem> Dst => _dst;

  public void Dispose() {
    _src.BackLinks.Remove(PropertyChangeResponse);
    _event.Dispose();
  }
  
  /// <summary>
  /// Runs at construction and on every owner property change; rebinding only happens when the
  /// accessed collection instance differs.
  /// </summary>
  private void PropertyChangeResponse(IProperty? _) {
    ObservableCollection<TItem>? src;
    try {
      src = _acc(_src.ReadonlyValue);
    } catch(NullReferenceException ex) { // The only case this will happen is when there is no owner while accessing it
      RunningLog.Instance.LogException(ex);
      src = null;
    }
    // Exchange swaps in the new source in one step so the collection handler reads either the old
    // or the new reference.
    var last = Interlocked.Exchange(ref _sync, src);
    if(last == src) {
      return;     // Nothing changed
    }
    if(last is not null) {
      // Unbind from last
      _event.UnbindFromObservableCollection(last);
      // Dst is cleared on unbind, so a null new source leaves Dst empty.
      _dst.UIClear();
    }
    if(src is not null) {
      // Bind to current
      _dst.SyncCollection(src);
      _event.BindToObservableCollection(src);
    }
  }
  private void CollectionChangeResponse() {
    // Incremental update - it bind direction 
    var sync = _sync;
    if(sync is not null) {
      _dst.SyncCollection(sync);
    }
  }

  /// <summary>
  /// Forces a rebind check and then a full resync even if no events fired.
  /// </summary>
  public void Update() {
    PropertyChangeResponse(null);
    CollectionChangeResponse();
  }
}
