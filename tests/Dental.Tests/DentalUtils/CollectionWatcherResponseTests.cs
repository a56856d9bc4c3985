using System.Collections.ObjectModel;
using Dental.Utils.MVVM.ManagedCollections;
using Xunit;

namespace Dental.Tests.DentalUtils;

/// <summary>
/// The responses a collection watcher runs after each change of its collection.
/// </summary>
public class CollectionWatcherResponseTests
{
    [Fact]
    public void AResponseRemovedDuringAnUpdateLeavesTheOthersRunning()
    {
        var items = new ObservableCollection<int>();
        var watcher = new CollectionWatcher<int>(items);
        var later = 0;
        CollectionWatcher<int>.Response first = null;
        // The first response takes itself out once the collection has items.
        first = c => { if (c.Count > 0) watcher.RemoveResponse(first); };
        watcher.AddResponse(first);
        watcher.AddResponse(c => later = c.Count);

        items.Add(1);

        Assert.Equal(1, later);
    }
}
