/*
 * Adds data-source waiting to a collection watcher driven by a LazyCodeEvent. Registered sources
 * are awaited in insertion order, and then the watcher's own event is run directly.
 */
using Dental.Utils.MVVM.LazyEvents;

namespace Dental.Utils.MVVM.ManagedCollections;

/// <summary>
/// Base class for collection help classes, such as CollectionUpdateEvents
/// </summary>
public abstract class CodeCollectionWatcherBase<TIn, TBinding> : CollectionWatcherBase<TIn, TBinding, LazyCodeEvent>, IAsyncWaitable
	where TIn : class
	where TBinding : class
{
	private readonly List<IAsyncWaitable> _dataSources = new();

	/// <summary>
	/// Every event built here gets Delay set to 200 before the base constructor receives it.
	/// </summary>
	protected static LazyCodeEvent ConstructEvent(Action<CancellationToken> proc) => new(proc) { Delay = 200 };
	protected CodeCollectionWatcherBase(Func<TIn, TBinding>[] itemProperties) : base(itemProperties, ConstructEvent) { }

	#region IAsyncWaitable

	public async Task WaitOperationsCompletionAsync()
	{
		foreach (var ds in _dataSources)
			await ds.WaitOperationsCompletionAsync();
		await Event.DirectExecuteAsync();
	}

	public void WaitOperationsCompletionNoWait()
	{
		foreach (var ds in _dataSources)
			ds.WaitOperationsCompletionNoWait();
		Event.DirectExecuteNoWait();
	}

	/// <summary>
	/// Sources are not deduplicated, so a source added twice is waited on twice.
	/// </summary>
	protected void AddDataSource(IAsyncWaitable s) => _dataSources.Add(s);

	#endregion
}
