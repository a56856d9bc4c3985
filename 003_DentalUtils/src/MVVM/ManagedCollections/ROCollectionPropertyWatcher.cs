/*
 * Runs the base watcher's binders over a fixed read-only collection given at construction,
 * starting the first pass immediately.
 */
namespace Dental.Utils.MVVM.ManagedCollections;

public sealed class ROCollectionPropertyWatcher<TItem>: CollectionPropertyWatcherBase<TItem>
{
	private readonly IReadOnlyCollection<TItem> _source;

	public ROCollectionPropertyWatcher(IReadOnlyCollection<TItem> source, CollectionPropertyWatcherBase<TItem>.IBinder[] binders):
			base(binders) {
		_source = source;
		Event.DirectExecuteNoWait();
	}
	protected override IReadOnlyCollection<TItem> GetSource() => _source;
}
