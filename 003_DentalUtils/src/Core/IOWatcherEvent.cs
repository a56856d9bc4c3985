/*
 * Keeps the state of one watched folder: each batch of file changes is queued for consumers and
 * folded into a snapshot keyed by path, and then subscribers are notified asynchronously.
 * NotifyAsync calls PutChanges before it invokes ContentsChangedAsync, so handlers already see the
 * new queue items and the updated snapshot. Paths get a folder prefix unless InProcess is set, and
 * GetContent serializes the snapshot to JSON. Pausing combines a nested counter with an optional
 * external property.
 */
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Immutable;
using Newtonsoft.Json;

namespace Dental.Utils.Core
{
	public class IOWatcherEvent
	{
		public readonly AsyncEventHandler ContentsChangedAsync = new();
		public readonly ConcurrentQueue<LTSFileChange> Changes = new();

		public readonly string Exts;
		public readonly string ID;
		public readonly string Path;
		public readonly bool Recursive;
		public readonly bool FullDifference;

		/// <summary>
		/// Nesting counter: each Pause should be matched by a Resume, and any nonzero value makes
		/// IsPaused true.
		/// </summary>
		private int _pause;

		public bool InProcess;

		public readonly IPropertyByType<bool> Paused;

		private readonly ConcurrentDictionary<string, FileEntry> _content = new();

		public IOWatcherEvent(string path, string exts, bool recursive, string id, bool fullDifference, IPropertyByType<bool> paused, bool inProcess)
		{
			Path = path;
			Exts = exts;
			Recursive = recursive;
			ID = id;
			FullDifference = fullDifference;
			Paused = paused;
			InProcess = inProcess;
		}

		public void Pause() => Interlocked.Increment(ref _pause);

		public void Resume() => Interlocked.Decrement(ref _pause);

		public bool IsPaused
		{
			get
			{
				// Adding zero reads the counter atomically; the external Paused property is
				// consulted only when the counter is zero.
				if (Interlocked.Add(ref _pause, 0) != 0) return true;
				return Paused?.ReadonlyValue ?? false;
			}
		}

		internal Task NotifyAsync(FileEntryChange[] json)
		{
			PutChanges(json);
			return ContentsChangedAsync.InvokeAsync();
		}

		#region misc

		internal void PutChanges(FileEntryChange[] changes)
		{
			var prefix = Prefix;
			var emptyPrefix = string.IsNullOrEmpty(prefix);

			foreach (var f in changes)
			{
				var fullPath = emptyPrefix ? f.Path : prefix + f.Path;

				Changes.Enqueue(new LTSFileChange(fullPath, f.CreationTime, f.ModificationTime, f.IsAvailable, f.ChangeType));

				switch (f.ChangeType)
				{
					case EFileChange.Added:
					case EFileChange.Changed:
					{
						var newEntry = new FileEntry { Path = fullPath, CreationTime = f.CreationTime, ModificationTime = f.ModificationTime, IsAvailable = f.IsAvailable };

						// The lowercased key makes paths that differ only in case share one entry,
						// while the stored entry keeps the original casing.
						_content.AddOrUpdate(fullPath.ToLower(), newEntry, (_, _) => newEntry);
						break;
					}

					case EFileChange.Removed:
						_content.TryRemove(fullPath.ToLower(), out var _);
						break;
				}
			}
		}

		public string GetContent()
		{
			var prefix = Prefix; 

			// With a prefix, each entry goes through Shrink with that prefix before serializing;
			// without one, the entries are serialized as stored.
			return JsonConvert.SerializeObject(string.IsNullOrEmpty(prefix) ? _content.Values.ToArray() : _content.Values.Select(fe => fe.Shrink(prefix)).ToArray());
		}

		private string Prefix => InProcess ? string.Empty : DataStorage.MakeFolderPath(Path);

		#endregion
	}
}
