/*
 * Follows a property whose value yields an ObservableCollection through a selector function. Each
 * pass reads the property, binds Event to the selected collection's changes, and copies its items
 * into Result. So Result follows both replacement of the property value and edits to the current
 * collection. Disposal unbinds from the input property.
 */
using System.Collections.ObjectModel;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

public sealed class PropertyCollectionWatcher<TIn, TOut>: UICollectionWatcherBase<ObservableCollection<TOut>, TOut, 
              ObservableCollection<TOut>> {
  private readonly Func<TIn, ObservableCollection<TOut>?> _func;
  public readonly PropertyBase<TIn> Input;

  public PropertyCollectionWatcher(PropertyBase<TIn> input, Func<TIn, ObservableCollection<TOut>?> func): base(null) {
    Input = input;
    _func = func;
    Input.BindLazyEvent(this, Event);
    Event.DirectExecuteNoWait();
  }

  protected override void DisposeManaged() {
    Input.UnbindLazyEvent(this);
    base.DisposeManaged();
  }
  
  protected override void ProcessItemsCore(CancellationToken ct) {
    var oc = _func(Input.ReadonlyValue);
    ct.ThrowIfCancellationRequested();       
    // The current collection, possibly null, is passed as the only bound entry, so the Bind and
    // Unbind overrides below can attach Event to its changes.
    SetupPropertyBindings([oc]);
    ct.ThrowIfCancellationRequested();       
    // A null selection empties Result.
    Result.Sync(oc?.ToList() ?? []);
  }

  protected override void Unbind(ObservableCollection<TOut> prop) {
    Event.UnbindFromObservableCollection(prop);
  }
  protected override void Bind(ObservableCollection<TOut> prop) {
    Event.BindToObservableCollection(prop);
  }
}
