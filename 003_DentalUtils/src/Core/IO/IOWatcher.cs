/*
 * Turns files reported by the watcher base into typed content objects and keeps them in the
 * inherited Files map. IOWatcher<T> runs the onAdding callback for each new file, wraps the result
 * in an LTSContent<T>, stores it and marks it for initialization. In progressive mode it also
 * hands every stored content to onChanging. Files are handled one at a time when CtorArgs.Serial
 * is set and through WhenAllOptimizedAsync otherwise. The subclasses add path mirroring into a
 * string collection, delegates that reach secondary files and a synchronizer, and CopyTo as a
 * fixed updater.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.IO
{
	public class IOWatcher<T> : BaseWatcher<T> where T : class
	{
		private readonly Func<LTSFile, bool, Task<T>>			_onAddingAsync;
		private readonly Func<T[], Task>						_onChangingAsync;
		//
		public IOWatcher(
			BaseWatcherCtorArgs ctorArgs,
			Func<LTSFile, bool, Task<T>> onAdding,
			Func<string, Task> onRemoving,
			Func<T[],   Task> onChanging = null,
			Action<T, T> updater = null
		) : base(ctorArgs, onRemoving, Adapt(updater))
		{
			_onAddingAsync	= onAdding;
			_onChangingAsync= onChanging;
		}
		//
		protected override async Task AddAsync(IEnumerable<LTSFile> l) 
		{
			// Serial mode awaits the files in order, and a failure on one file is logged before
			// the loop moves on. With Progressive set, onChanging runs after every file, so it
			// sees the stored set grow one entry at a time.
			if (this.CtorArgs.Serial)
			{
				foreach (var to in l)
				{
					try
					{
						await AddCoreAsync(to);
						if (this.Progressive) await AfterCallAsync();
					}
					catch (Exception ex)
					{
						RunningLog.Instance.LogException(ex);
					}
				}
			}
			else
			{
				// Reuses the sequence when it is already an array. AfterCallAsync is passed only
				// in progressive mode; otherwise null is passed and no change callback is
				// supplied.
				await (l as LTSFile[] ?? l.ToArray()).WhenAllOptimizedAsync(this.AddCoreAsync, this.Progressive ? this.AfterCallAsync : null);
			}
		}

		private async Task AddCoreAsync(LTSFile to)
		{
			try
			{
				var a		= await _onAddingAsync(to, false);
				var newEntry= new LTSContent<T>(to, a);

				// The TryAdd result is not checked, so MarkToInitialize runs whether or not the
				// entry was stored under that key.
				Files
					.TryAdd(
						key:	GetKey<LTSFile>(to),
						value:	newEntry
					);

				this.MarkToInitialize(newEntry);
			}
			catch (Exception ex)
			{
				RunningLog.Instance.LogException(ex);
			}
		}
		//
		protected override async Task<LTSContent<T>[]> GetAsync(List<LTSFile> l, bool outdatedMode)
		{
			// Builds content without touching Files. In serial mode the result keeps one slot per
			// input, in the same order, with null where content could not be built: for three
			// files where the second throws, the result is [a, null, c].
			LTSContent<T>[] ret;

			if (this.CtorArgs.Serial)
			{
				ret	= new LTSContent<T>[l.Count];
				var i = 0;

				while (i < l.Count)
				{
					try
					{
						ret[i]	= await this.GenerateInstanceAsync(l[i], outdatedMode);
					}
					catch (Exception ex)
					{
						RunningLog.Instance.LogException(ex);
						ret[i]	= null;
					}

					i++;
				}
			}
			else
			{
				ret	= await l.WhenAllOptimizedAsync<LTSFile, LTSContent<T>>(
					func: async to => await this.GenerateInstanceAsync(to, outdatedMode)
				);
			}

			return ret;
		}

		/// <summary>
		/// Unlike AddCoreAsync, this neither stores the entry nor marks it for initialization, and
		/// it returns null instead of throwing when onAdding fails.
		/// </summary>
		private async Task<LTSContent<T>> GenerateInstanceAsync(LTSFile file, bool outdatedMode)
		{
			try
			{
				var lts		= file;
				var content	= await _onAddingAsync(file, outdatedMode);

				return new LTSContent<T>(
					from: lts,

					content: content
				);
			}
			catch (Exception ex)
			{
				RunningLog.Instance.LogException(ex);
				return null;
			}
		}
		//
		protected override async Task AfterCallAsync()
		{
			if (_onChangingAsync == null) return;

			try
			{
				await _onChangingAsync(this.Files.ToArray().Select(p => p.Value.Content).ToArray());
			}
			catch (Exception ex)
			{
				RunningLog.Instance.LogException(ex);
			}
		}
	}



	/// <summary>
	/// Uses each LTSFile as its own content. Adding appends its path to dst, and removing deletes
	/// the string passed to onRemoving. Updating replaces the entry that equals the path, ignoring
	/// case, with that same path. With no onChanging, AfterCallAsync returns at once.
	/// </summary>
	public class SimpleIOWatcher: IOWatcher<LTSFile>
	{
		public SimpleIOWatcher(BaseWatcherCtorArgs ctorArgs, ObservableCollection<string> dst) : base(
			ctorArgs:	ctorArgs,
			onAdding:	(file, _) => {
				dst.UIAdd(file.Path);
				return Task.FromResult(file);
			},
			onRemoving:	file => {
				dst.UIRemove(file);
				return Task.CompletedTask;
			},
			onChanging:	null,
			updater:	(file, _) => dst.UIReplace(check => string.Equals(check, file.Path, StringComparison.OrdinalIgnoreCase), file.Path)
		)
		{
		}
	}



	/// <summary>
	/// The two constructors differ only in which connector they keep. The other connector stays
	/// null, so at most one of GetHandle and GetHandleAsync can return a handle. HasSynchronizer
	/// records whether a synchronizer was given.
	/// </summary>
	public class ExtendedIOWatcher<T>: IOWatcher<T> where T:class
	{
		private readonly Func<T, ISyncPropertyByType<LTSFile>>	_connectorFile;
		private readonly Func<T, IAsyncPropertyByType<LTSFile>>	_connectorFileAsync;
		private readonly Action<T, Action<List<LTSFile>>>		_connectorFiles;
		private readonly Func<T, Task>							_synchronizer;

		public ExtendedIOWatcher(
			BaseWatcherCtorArgs					ctorArgs,
			Action<T, Action<List<LTSFile>>>	connectorFiles,
			Func<T, Task>						synchronizer,

			IEnumerable<string>					addExts,
			Func<LTSFile, bool, Task<T>>		onAdding,
			Func<string, Task>					onRemoving,
			Func<T[],	 Task>					onChanging	= null,
			Action<T, T>						updater		= null,
			Func<T, ISyncPropertyByType<LTSFile>>	connectorFile= null
		) : base(ctorArgs, onAdding, onRemoving, onChanging, updater)
		{
			_connectorFiles				= connectorFiles;
			_connectorFile				= connectorFile;
			_connectorFileAsync			= null;

			_synchronizer				= synchronizer;
			this.HasSynchronizer		= _synchronizer != null;

			this.AdditionalExts.AddRange(addExts);
		}

		public ExtendedIOWatcher(
			BaseWatcherCtorArgs					ctorArgs,
			Action<T, Action<List<LTSFile>>>	connectorFiles,
			Func<T, Task>						synchronizer,
			
			IEnumerable<string>					addExts,
			Func<LTSFile, bool, Task<T>>		onAdding,
			Func<string, Task>					onRemoving,
			Func<T[],	 Task>					onChanging	= null,
			Action<T, T>						updater		= null,
			Func<T, IAsyncPropertyByType<LTSFile>>	connectorFileAsync	= null
		) : base(ctorArgs, onAdding, onRemoving, onChanging, updater)
		{
			_connectorFiles				= connectorFiles;
			_connectorFile				= null;
			_connectorFileAsync			= connectorFileAsync;

			_synchronizer				= synchronizer;
			this.HasSynchronizer		= _synchronizer != null;

			this.AdditionalExts.AddRange(addExts);
		}

		protected override void SyncStorage(T item, Action<List<LTSFile>> sync)
		{
			if (item is T o)
			{
				_connectorFiles?.Invoke(o, sync);
			}
		}

		protected override ISyncPropertyByType<LTSFile> GetHandle(T o)
		{
			return (o != null) ? _connectorFile?.Invoke(o) : null;
		}

		protected override IAsyncPropertyByType<LTSFile> GetHandleAsync(T o)
		{
			return (o != null) ? _connectorFileAsync?.Invoke(o) : null;
		}

		protected override Task SecondaryFilesProcAsync(T item)
		{
			// Returns null rather than a completed task when the item is null or no synchronizer
			// was given.
			return (item is T o) ? _synchronizer?.Invoke(o) : null;
		}
	}



	public class ManagedExtendedIOWatcher<T>: ExtendedIOWatcher<T> where T:class, IPropertyChanged
	{
		public ManagedExtendedIOWatcher(
			BaseWatcherCtorArgs					ctorArgs,
			Action<T, Action<List<LTSFile>>>	connectorFiles,
			Func<T, Task>						synchronizer,
			
			IEnumerable<string>					addExts,
			Func<LTSFile, bool, Task<T>>		onAdding,
			Func<string, Task>					onRemoving,
			Func<T[],	 Task>					onChanging	= null,
			Func<T, ISyncPropertyByType<LTSFile>>	connectorFile= null
		) : base(ctorArgs, connectorFiles, synchronizer, addExts, onAdding, onRemoving, onChanging, (src, dst) => src.CopyTo(dst), connectorFile)
		{
		}

		public ManagedExtendedIOWatcher(
			BaseWatcherCtorArgs					ctorArgs,
			Action<T, Action<List<LTSFile>>>	connectorFiles,
			Func<T, Task>						synchronizer,
			
			IEnumerable<string>					addExts,
			Func<LTSFile, bool, Task<T>>		onAdding,
			Func<string, Task>					onRemoving,
			Func<T[],	 Task>					onChanging	= null,
			Func<T, IAsyncPropertyByType<LTSFile>>	connectorFileAsync	= null
		) : base(ctorArgs, connectorFiles, synchronizer, addExts, onAdding, onRemoving, onChanging, (src, dst) => src.CopyTo(dst), connectorFileAsync)
		{
		}

		/// <summary>
		/// Replaces the list the connector exposes with srcColl and runs the synchronizer, unless
		/// the lists already match. They match when they have the same count and every source entry
		/// has a destination entry with the same path, ignoring case, and the same UtcDateTime. For
		/// example, source a.stl at t1 against destination A.STL at t1 skips the sync, while
		/// destination a.stl at t2 is cleared, refilled and synced.
		/// </summary>
		public static async Task SyncSecondaryFilesAsync(T o, IReadOnlyList<LTSFile> srcColl, Action<T, Action<List<LTSFile>>> connectorFiles, Func<T, Task> synchronizer)
		{
			var mustSync	= true;
			// mustSync is read right after Invoke, so the comparison only counts if the connector
			// calls this lambda before returning. If the connector never calls it, or passes a
			// null list, the synchronizer still runs.
			connectorFiles?.Invoke(o, (List<LTSFile> dstColl) => {
				if (dstColl == null) return;

				if (
					srcColl.Count == dstColl.Count &&
					srcColl.All(srcEntry => dstColl.FindIndex(dstEntry => string.Equals(srcEntry.Path, dstEntry.Path, StringComparison.OrdinalIgnoreCase) && (srcEntry.UtcDateTime == dstEntry.UtcDateTime)) != -1)
				)
				{
					mustSync	= false;
					return;
				}

				dstColl.Clear();
				dstColl.AddRange(srcColl);
			});

			if (mustSync)
			{
				var t	= synchronizer?.Invoke(o);

				// A synchronizer that returns null is skipped, and a failing one is logged rather
				// than rethrown.
				if (t != null) try
				{
					await t;
				}
				catch (Exception ex)
				{
					RunningLog.Instance.LogException(ex);
				}
			}
		}
	}
}
