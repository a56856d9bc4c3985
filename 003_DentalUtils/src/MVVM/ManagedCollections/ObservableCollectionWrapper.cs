using System.Collections.ObjectModel;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

/// <summary>Wraps raw ObservableCollection where one needs to provide item properties explicitly.
/// Current version is (obviously) threading aware. User can only mess with UI collection. Not with managed Source.</summary>
/// <typeparam name="T">Type.</typeparam>
public sealed class ObservableCollectionWrapper<T>: ObservableCollectionBase<T, T, IProperty> where T: class {
  public readonly ObservableCollection<T> Source = [];

  public ObservableCollectionWrapper(IPropertyChanged bindingTarget): base(null, null, null, null, bindingTarget) {
    Event.BindToObservableCollection(Source);
    Event.DirectExecuteNoWait();
  }

  protected override void ProcessItemsCore(CancellationToken ct) {
    // Copy synchronously before any await so the list comes from one consistent moment.
    List<T> src = Source.ToList();  // Must be no await here! Source might be unstable while this thread makes its thing anyway.
    ct.ThrowIfCancellationRequested();
    // Result only follows Source; edits made directly on Result are overwritten on the next pass.
    Result.UI.SyncCollection(src);
  }

  /// <summary>
  /// The sort runs on the UI thread and gets a copy; its result replaces Source's contents.
  /// </summary>
  public Task SortAsync(Func<List<T>, List<T>> sort)
    => AsyncTasks.RunInUIAsync(() => {
      List<T> src = Source.ToList(); 
      List<T> res = sort(src);
      Source.UIAddRange(res, true, null, true);
    });
}
