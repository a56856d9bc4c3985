/*
 * Manages folder watchers keyed by string ids. IOWatchersControl owns the RawIOWatcherImpl
 * instances and answers add, remove, sync, pause and resume with IOResult values. Each watcher it
 * creates reports to IOWatchersState.Instance.InProcessMessage. IOWatchersState is the caller
 * side: it hands out ids, sends each operation through DataStorage and keeps one IOWatcherEvent
 * per id, to which change arrays are forwarded.
 */
using System.Collections.Concurrent;
using System.Linq;

using Newtonsoft.Json;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.IO
{
	[Singleton]
	public class IOWatchersControl
	{
		public static IOWatchersControl Instance { get; } = new IOWatchersControl();

		public IOWatchersControl() { }

		private readonly ConcurrentDictionary<string, RawIOWatcherImpl>			_watchers = new ConcurrentDictionary<string, RawIOWatcherImpl>();

		/// <summary>
		/// A duplicate id leaves the existing watcher in place, disposes the new one and returns
		/// Failed. On success, the initial changes are returned with true, which AddIOWatchRPCAsync
		/// uses as the event's inProcess flag.
		/// </summary>
		public IOResult<System.Tuple<FileEntryChange[], bool>> AddIOWatch(string path, string exts, bool recursive, string id, string content, bool fullDifference)
		{
			var watcher	= new RawIOWatcherImpl(
				path:	path,
				exts:	exts,
				recursive:	recursive,
				id:		id,		
				callback:	IOWatchersState.Instance.InProcessMessage,
				content:	content,
				fullDifference:	fullDifference
			);

			if (_watchers.TryAdd(id, watcher))
			{
				return new IOResult<System.Tuple<FileEntryChange[], bool>>(new System.Tuple<FileEntryChange[], bool>(watcher.GetChanges(), true));
			}
			else
			{
				watcher.Dispose();
				return IOResult<System.Tuple<FileEntryChange[], bool>>.Failed;
			}
		}

		/// <summary>
		/// Returns false for an unknown id; a watcher is disposed only after it has left the map.
		/// </summary>
		public bool RemoveIOWatch(string id)
		{
			if (_watchers.TryRemove(id, out var e))
			{
				e.Dispose();
				return true;
			}

			return false;
		}

		public IOResult<FileEntryChange[]> SyncIOWatcher(string id)
		{
			if (_watchers.TryGetValue(id, out var e))
			{
				return new IOResult<FileEntryChange[]>(e.GetDifferences());
			}

			return IOResult<FileEntryChange[]>.Failed;
		}

		public bool PauseIOWatch(string id)
		{
			return (_watchers.TryGetValue(id, out var e) && e.Pause());
		}

		public IOResult<FileEntryChange[]> ResumeIOWatch(string id)
		{
			if (!_watchers.TryGetValue(id, out var e))
			{
				return IOResult<FileEntryChange[]>.Failed;
			}

			return new IOResult<FileEntryChange[]>(e.Resume());
		}
	}



	[Singleton]
	public class IOWatchersState
	{
		public static IOWatchersState Instance { get; } = new IOWatchersState();

		/// <summary>
		/// Incremented with Interlocked, so concurrent callers get distinct ids: the first call
		/// yields w1 and the next w2.
		/// </summary>
		private int _ioWatcherCount;

		private readonly ConcurrentDictionary<string, IOWatcherEvent>	IOWatcherCallback	= new ConcurrentDictionary<string, IOWatcherEvent>();

		public IOWatchersState() { }

		public static FileEntryChange[] ConvertToFECs(string @in)
		{
			return JsonConvert.DeserializeObject<FileEntryChange[]>(@in);
		}

		/// <summary>
		/// An unprocessed result gives Failed, a processed but negative one gives NegativeResult,
		/// and only a positive result is deserialized.
		/// </summary>
		public static IOResult<FileEntryChange[]> ConvertToFECs(IOResult<string> @in)
		{
			if (@in.Processed)
			{
				if (@in.IsNegative)
				{
					return IOResult<FileEntryChange[]>.NegativeResult;
				}

				return new IOResult<FileEntryChange[]>(ConvertToFECs(@in.Result));
			}

			return IOResult<FileEntryChange[]>.Failed;
		}

		public string GetNewID()
		{
			var val = System.Threading.Interlocked.Increment(ref _ioWatcherCount);
			return "w" + val;
		}

		public System.Threading.Tasks.Task RestoreOutOfProcessAsync()
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		/// <summary>
		/// Changes for an id with no registered event are dropped, including any that arrive before
		/// AddIOWatchRPCAsync registers it. Notification runs on the thread pool and its task is
		/// discarded, so the watcher does not wait for delivery.
		/// </summary>
		internal void InProcessMessage(string id, FileEntryChange[] changes)
		{
			if (IOWatcherCallback.TryGetValue(id, out var callbackEvent))
			{
				_ = System.Threading.Tasks.Task.Run(() => callbackEvent.NotifyAsync(changes));
			}
		}

		public System.Threading.Tasks.Task ProcessMessageAsync(string name, string arg0, string arg1)
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		public async System.Threading.Tasks.Task<IOWatcherEvent> AddIOWatchRPCAsync(string path, string[] exts, bool recursive, bool fullDifference, IPropertyByType<bool> paused)
		{
			path			= path.ToLowerInvariant();
			// Each extension gets a leading semicolon and the whole string is lowercased, so
			// ["STL", "ply"] gives ";stl;ply". An empty array gives an empty string, which is
			// replaced below by a lone ";".
			var actualExts	= exts.Aggregate(string.Empty, (a, b) => a + ";" + b).ToLowerInvariant();

			if (string.IsNullOrEmpty(actualExts))
			{
				actualExts	= ";";
			}
			
			var id			= GetNewID();

			var result	= await DataStorage.AddIOWatchAsync(path, actualExts, recursive, id, string.Empty, fullDifference);

			if (result.Processed)
			{
				var evt	= new IOWatcherEvent(
					path:	path,
					exts:	actualExts,
					recursive:	recursive,
					id:		id,
					fullDifference:	fullDifference,
					paused:	paused,
					inProcess: result.Result.Item2
				);

				// The initial changes from the add are delivered only once the event is
				// registered.
				var ret	= IOWatcherCallback.TryAdd(id, evt);

				if (ret)
				{
					await evt.NotifyAsync(result.Result.Item1);
				}

				return (ret) ? evt : null;
			}

			return null;
		}

		public async System.Threading.Tasks.Task<bool> RemoveIOWatchRPCAsync(IOWatcherEvent evt)
		{
			var id	= evt.ID;

			// An id with no registered event counts as already removed. The entry leaves the map
			// only after storage confirms removal, so a failed removal keeps the event registered.
			if (!IOWatcherCallback.TryGetValue(id, out var evtResolver))
			{
				return true;
			}

			bool ret;

			ret	= await DataStorage.RemoveIOWatchAsync(id);

			if (ret)
			{
				ret &= IOWatcherCallback.TryRemove(id, out evtResolver);
			}

			return ret;
		}

		/// <summary>
		/// Paused events and unregistered ids report success without contacting storage.
		/// </summary>
		private async System.Threading.Tasks.Task<bool> SyncIOWatcherAsync(IOWatcherEvent evt)
		{
			if (evt.IsPaused)
			{
				return true;
			}

			var id	= evt.ID;

			if (!IOWatcherCallback.TryGetValue(id, out var evtResolver))
			{
				return true;
			}

			var result	= await DataStorage.SyncIOWatcherAsync(id);

			if (result.Processed)
			{
				await evt.NotifyAsync(result.Result);
			}

			return result.Processed;
		}

		public async System.Threading.Tasks.Task SyncIOWatchersAsync()
		{
			// Iterates a snapshot of the events one at a time and does not collect the individual
			// results.
			var events	= IOWatcherCallback.Values.ToList();

			foreach (var evt in events)
			{
				await SyncIOWatcherAsync(evt);
			}
		}

		public async System.Threading.Tasks.Task<bool> PauseIOWatchRPCAsync(IOWatcherEvent evt)
		{
			var id	= evt?.ID ?? string.Empty;
			var ret		= await DataStorage.PauseIOWatchAsync(id);
			
			// The event's local paused state changes only after storage confirms the pause.
			if (ret)
			{
				evt.Pause();
			}

			return ret;
		}

		public async System.Threading.Tasks.Task<bool> ResumeIOWatchRPCAsync(IOWatcherEvent evt)
		{
			var id	= evt?.ID ?? string.Empty;
			var ret	= await DataStorage.ResumeIOWatchAsync(id);
			
			// Changes returned by the resume are passed to PutChanges rather than NotifyAsync.
			if (ret.Processed)
			{
				evt.Resume();
				evt.PutChanges(ret.Result);
			}

			return ret.Processed;
		}
	}
}
