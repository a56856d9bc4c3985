/*
 * Keeps the undo history of a design session as one ordered observable list in which each step
 * entry is followed by its tool entries, and each tool entry owns a numbered core-state or
 * tool-state zip file in a history folder. Saving captures the 3D core state, state-machine data,
 * provider sections and renderer data, then queues a dispatcher job that prunes future entries,
 * assigns the next file index, zips the data and finally writes the list as JSON. Restoring
 * expects ShouldReloadCoreAsync first, which decides whether the 3D core must be rebuilt;
 * RestoreCoreStateAsync then replays start and snapshot core files, and RestoreToolStateAsync
 * hands tool data to registered view models. Undo, redo, captions and their availability are
 * derived from the current step's entry and the current tool item. One shared instance holds all
 * state, and CurrentHistoryFileIndex is read and written under a lock and only grows except when a
 * history is loaded or started empty.
 */
#region File Info

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Dental.CAD.Logic.CuTr;
using Dental.CAD.History.Migration;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Logic.Encode;
using Dental.CAD.Logic.LibEd;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Dispatching;
using Dental.Utils.Core.IO;
using Dental.Utils.Core.Regions;
using Dental.Utils.History;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;

#endregion

#nullable enable

namespace Dental.CAD.History
{
	/// <summary>
	///     The History Manager.
	/// </summary>
	[Singleton]
	public class HistoryManager : IUndoRedoProvider
	{
		/// <summary>
		/// Pairs the tool interaction read from a history zip with its optional binary payload;
		/// RestoreToolStateAsync forwards CPP as the binary part of the restore message.
		/// </summary>
		private class HistoryData
		{
			public readonly HistoryInteraction? CS;
			public readonly byte[]? CPP;

			public HistoryData(HistoryInteraction? cs, byte[]? cpp)
			{
				CS = cs;
				CPP = cpp;
			}
		}

		#region IUndoRedoProvider implementation

		/// <summary>
		/// Direction used to pick the neighbouring tool item within a step: Undo looks at index
		/// minus one, Redo at index plus one.
		/// </summary>
		public enum EHistoryAction
		{
			Undo,
			Redo
		}

		/// <summary>
		/// Recomputed from CurrentStep, CurrentStepHistory and CurrentHistoryItem through
		/// HasAdjacentItem, and also refreshed by the History collection watcher set up in the
		/// constructor.
		/// </summary>
		public Property<bool> CanUndo { get; }
		public Property<bool> CanRedo { get; }

		/// <summary>
		/// Holds the hex ticks of the undo target's timestamp, the separator "#SEP#" and the
		/// localized caption; with no undo target the timestamp is DateTime.MinValue, whose ticks
		/// are 0, so the text starts with "0#SEP#".
		/// </summary>
		public Property<string?> UndoCaption { get; }

		public Property<string?> RedoCaption { get; }

		/// <summary>
		/// Reports history awareness for every caller; the value is constant.
		/// </summary>
		public bool IsHistoryAware => true;

		public Property<bool> NoHistoryEvents { get; }

		/// <summary>
		/// Has no body; redo entries are dropped instead when a new item is saved, through
		/// CleanFutureForStepAsync inside IOSaveCoreAndToolStatesAsync.
		/// </summary>
		public void CleanRedo()
		{
		}

		/// <summary>
		/// Returns false for any stamp, so callers never see unsaved history from this provider.
		/// </summary>
		public bool HasUnsavedHistory(DateTime stampUtc) => false;

		#endregion

		#region File addresses

		/// <summary>
		/// Builds a file name from a resource format chosen by the suffix, with the file id
		/// inserted; core, tool and dirty-marker files of one history item share the same id and
		/// differ only by suffix.
		/// </summary>
		public static string GetHistoryFileName(int fileId, string suffix) => Resources.GetString(
				$"UndoFileFormat_{suffix}",
				fileId);

		/// <summary>
		/// Finds the highest index not greater than <paramref name="fileId"/> that carries no dirty marker
		/// and creates the dirty marker for it.
		/// </summary>
		/// <param name="fileId">This parameter must be one of the item ids in the History</param>
		/// <returns></returns>
		public async Task<int> GetAndSetDirtyAsync(int fileId)
		{
			// Walks downward from fileId and skips every index that already has a marker; for
			// example, with markers at 7 and 6 a call with 7 creates the marker at 5 and returns
			// 5. If every index down to 1 is marked, the loop ends and 0 is returned without
			// creating anything.
			while (fileId > 0)
			{
				// Any exception from checking or creating the marker is replaced by an
				// ArgumentException, and the original exception is not attached.
				try
				{
					var fName = GetHistoryFileName(fileId, DirtySuffix);
					if (await DataStorage.CheckFile(HistoryFolder, fName))
					{
						fileId--;
						continue;
					}

					// An empty file serves as the marker; its presence is what the downward search
					// tests.
					await DataStorage.ZeroFileAsync(HistoryFolder, fName);
					return fileId;
				}
				catch
				{
					throw new ArgumentException("Clean History State File not found");
				}
			}

			return fileId;
		}

		public async Task UnsetDirtyAsync(int fileId)
		{
			// Deletes the marker of exactly this index without searching, so the caller must pass
			// the index that GetAndSetDirtyAsync returned, not the index it was called with.
			try
			{
				var fName = GetHistoryFileName(fileId, DirtySuffix);
				await HistoryFolder.DeleteFileAsync(fName);
			}
			catch
			{
				throw new ArgumentException("Clean History State File not found");
			}
		}

		/// <summary>
		/// Finds the highest index not above fileId whose core-state file exists and is non-empty,
		/// which is the core snapshot the item builds on; tool-only items resolve to an earlier
		/// index. With core files at 3 and 6, fileId 8 yields 6 and fileId 5 yields 3; with none
		/// the result is 0.
		/// </summary>
		private async Task<int> GetMinCoreIndexAsync(int fileId)
		{
			while (fileId > 0)
			{
				try
				{
					if (await DataStorage.CheckNonZeroFile(
						    HistoryFolder,
						    GetHistoryFileName(fileId, CoreSuffix)))
					{
						return fileId;
					}

					fileId--;
				}
				catch
				{
					throw new ArgumentException("History State File not found");
				}
			}

			return fileId;
		}

		/// <summary>
		/// Sets _isStateLessCoreRestore, which later decides whether RestoreCoreStateAsync rebuilds
		/// the 3D core and whether ReadToolDataAsync restores the state machine itself, so this
		/// must run before those two methods.
		/// </summary>
		public async Task ShouldReloadCoreAsync(int fileId)
		{
			var minFileIDWanted = await GetMinCoreIndexAsync(fileId);
			var minFileIDCurrent = -1;

			var currentItem = CurrentHistoryItem.Value;
			if (currentItem is {})
			{
				// Restoring the item that is already current always forces a full core reload.
				if (fileId == currentItem.HistoryFileIndex)
				{
					_isStateLessCoreRestore = false;
					StateMachine.Instance.OperationChangesCoreState = !_isStateLessCoreRestore;
					return;
				}

				minFileIDCurrent = await GetMinCoreIndexAsync(currentItem.HistoryFileIndex);
			}


			// A restore is stateless only when both items rest on the same core file and the
			// wanted item is not that core file itself: core at 6, current 8, wanted 7 gives 6 and
			// 6 with 7 not equal to 6, so stateless; wanted 6 reloads the core. With no current
			// item, -1 never matches an index found by the search, so the core is reloaded.
			_isStateLessCoreRestore = minFileIDCurrent == minFileIDWanted && fileId != minFileIDWanted;
			// The state machine is told whether this operation changes core state, which is always
			// the inverse of the stateless flag.
			StateMachine.Instance.OperationChangesCoreState = !_isStateLessCoreRestore;
		}

		public async Task<bool> RestoreCoreStateAsync(Step step, int fileId, bool isStart)
		{
			// Runs first so the rest of the restore starts from a cleaned main view model state.
			App.Current.MainViewModel.CleanHistory(true);
			var success = true;

			// The current tool is reset only when the core is rebuilt; in a stateless restore the
			// objects stay as they are.
			if (!_isStateLessCoreRestore)
			{
				// Before we reconstruct the objects, we inform the
				// current tool that it is not going to be valid, anymore.
				await Dental.VisLib.Core.Tools.Init(true);
			}

			// Becomes null when no tool item in History carries this file index.
			CurrentHistoryItem.Set(findToolHistoryItem(fileId));

			App.Current.MainViewModel.BalanceByTimeUTC();

			if (!_isStateLessCoreRestore)
			{
				var restoreSmState = true;
				var restoredSmState = false;
				// coreID is the nearest index not above fileId that holds non-empty core bytes, or
				// 0 when there is none.
				var coreID = await GetCoreIDAsync(fileId);

				// The chain lists file indices of start items up to the step, latest first, cut
				// before the first snapshot.
				var keyChain = getChainFor(step).ToList();
				// When the wanted item or its core file is already covered by the chain or by the
				// last snapshot, it is treated as a start so that no separate first restore is
				// done.
				if (keyChain.Contains(fileId)) isStart = true;
				if (keyChain.Contains(coreID)) isStart = true;
	
				var toolItem = FindLastSnapshotToolItem(step);
				if (toolItem is {} && toolItem.HistoryFileIndex == fileId) isStart = true;
				if (toolItem is {} && toolItem.HistoryFileIndex == coreID) isStart = true;

				if (!isStart)
				{
					// In the non-start case the wanted item's core is reconstructed first without
					// cleaning; restoreSmState is cleared after the call so only this first
					// restore may load the state machine.
					var result = await IORestoreCoreStateAsync(fileId, false, restoreSmState);
					restoreSmState = false;
					if (!result.CPP)
					{
						success = false;
					}
					if(result.CS) restoredSmState = true;
				}
				else
				{
					// In the start case the chain entry for coreID is replaced by fileId, so the
					// later replay still finds the same core file by the downward search but takes
					// provider entries from the wanted item's own tool file.
					var index = keyChain.IndexOf(coreID);
					if (-1 != index) keyChain[index] = fileId;
				}

				// Each chain entry is reconstructed with cleaning enabled, in the order
				// getChainFor returns them; any failed core reconstruction marks the whole restore
				// as failed but does not stop the replay.
				foreach (var key in keyChain)
				{
					var result = await IORestoreCoreStateAsync(key, true, restoreSmState);
					restoreSmState = false;
					if (!result.CPP)
					{
						success = false;
					}
					if(result.CS) restoredSmState = true;
				}

				// Restore the state of the last snapshot taken up to this step
				if (toolItem is {})
				{
					var result = await IORestoreCoreStateAsync(toolItem.HistoryFileIndex, true, restoreSmState);
					if (!result.CPP)
					{
						success = false;
					}
					if(result.CS) restoredSmState = true;
				}
				
				// When no restore step loaded a state machine, it is deserialized from null so it
				// does not keep state from before the restore.
				if (!restoredSmState)
				{
					await StateMachine.Instance.DeserializeAsync(null, true, true);
				}

				// A true result from CheckForSynchronicity turns the overall result into failure.
				if (StateMachine.Instance.CheckForSynchronicity()) success = false;
			}

			return success;
		}

		public async Task<bool> RestoreToolStateAsync(Step step, int fileId, bool isStart)
		{
			// The tool data is read after ShouldReloadCoreAsync has set the stateless flag,
			// because ReadToolDataAsync uses it to decide whether to restore the state machine and
			// providers itself.
			App.Current.MainViewModel.CleanHistory(true);
			var status = true;

			var historyData = await ReadToolDataAsync(fileId);
			// Missing data falls back to an empty interaction for the default tool id, which is
			// then sent like any other message.
			var historyObject = historyData?.CS ?? new HistoryInteraction(default(ETools));

			// Parameters stored as text are split into a key-value dictionary; absent parameters
			// give null.
			Dictionary<string, string>? paramData =
					historyObject.ParametersData?.SplitIntoParameterArray()?.AsDictionary();

			// With the history feature switched off no view model is informed and the method
			// reports success.
			if (FeatureManager.HistoryFeature.Value)
			{
				if (!await SendRestoreToolStateMessageAsync(new(
						    historyObject.ToolId,
						    historyObject.Data,
						    historyData?.CPP,
						    _isStateLessCoreRestore,
						    paramData,
						    isStart)))
				{
					status = false;
				}
			}

			return status;
		}

		private async Task<HistoryData> ReadToolDataAsync(int fileId)
		{
			// Tries the core-state zip first and the tool-state zip second, returning the first
			// one that yields an interaction; in a stateless restore the same file also supplies
			// the state machine and provider sections, because the core replay that would load
			// them is skipped.
			var providers = EnumHistoryProviders();
			var key = GetHistoryFileName(fileId, CoreSuffix);
			try
			{
				var data = await DataStorage.UnzipJsonDataAsync<HistoryInteraction>(
					HistoryFolder,
					key,
					providers);

				// A zip without an interaction falls through to the next file rather than being
				// returned.
				if (data.CS != null)
				{
					if (_isStateLessCoreRestore)
					{
						await StateMachine.Instance.DeserializeAsync(data.State, true, false);
						await RestoreAdditionalProvidersAsync(
							data.Entries,
							providers,
							data.BinaryRenderers);
					}

					return new(data.CS, data.BinaryCS);
				}
			}
			catch (Exception e)
			{
				// A read failure is only logged, so a damaged core file still lets the tool file
				// be tried.
				RunningLog.Instance.WriteLine("HistoryManager *** Cannot open history zip:\r\n{0}", e);
			}


			key = GetHistoryFileName(fileId, ToolSuffix);
			try
			{
				var data = await DataStorage.UnzipJsonDataAsync<HistoryInteraction>(
					HistoryFolder,
					key,
					providers);

				if (data.CS != null)
				{
					if (_isStateLessCoreRestore)
					{
						await StateMachine.Instance.DeserializeAsync(data.State, true, false);
						await RestoreAdditionalProvidersAsync(
							data.Entries,
							providers,
							data.BinaryRenderers);
					}

					return new(data.CS, data.BinaryCS);
				}
			}
			catch (Exception e)
			{
				RunningLog.Instance.WriteLine(
					"HistoryManager *** Cannot open history zip:\r\n{0}",
					e);
			}

			// When neither zip worked, a stateless restore still resets the state machine from
			// null.
			if (_isStateLessCoreRestore)
			{
				await StateMachine.Instance.DeserializeAsync(null, true, false);
			}

			// Last resort reads the tool-state file as plain JSON, with no binary payload.
			return new(
				await DataStorage.DeserializeJsonData<HistoryInteraction>(HistoryFolder, key, true),
				null);
		}

		private List<IHistoryProvider> EnumHistoryProviders()
		{
			// Copies the provider list under the lock so callers can await provider calls without
			// holding it while registrations change.
			List<IHistoryProvider> result;
			lock (_historyProviders)
			{
				result = _historyProviders.ToList();
			}

			return result;
		}

		/// <summary>
		/// Asks all registered history providers to rewrite their future.
		/// </summary>
		public void RewriteFuture()
		{
			// Works on a copy of the providers, so providers registered during the loop are not
			// asked.
			var providers = EnumHistoryProviders();

			foreach (var provider in providers)
				provider.RewriteFuture();
		}

		/// <summary>
		/// CPP tells whether the core reconstruction succeeded, CS whether the state machine was
		/// restored.
		/// </summary>
		private struct RestorationStatus
		{
			public bool CPP;
			public bool CS;
		}

		private async Task<RestorationStatus> IORestoreCoreStateAsync(
			int fileId,
			bool cleanReconstructedObjects,
			bool restoreSmState)
		{
			// Walks downward from fileId to the nearest file with non-empty core bytes,
			// reconstructs the 3D core from it and, when asked, restores the state machine and
			// provider sections.
			var providers = EnumHistoryProviders();
			var originalId = fileId;
			// The requested item's tool-state data is read up front; its provider entries take
			// priority when the core itself comes from an earlier file.
			var originalData = await DataStorage.UnzipJsonDataAsync<HistoryInteraction>(
				HistoryFolder,
				GetHistoryFileName(originalId, ToolSuffix),
				providers);

			while (fileId > 0)
			{
				try
				{
					var key = GetHistoryFileName(fileId, CoreSuffix);
					var data = await DataStorage.UnzipJsonDataAsync<HistoryInteraction>(
						HistoryFolder,
						key,
						providers);

					// Core bytes come from the zip's binary part, then from a raw binary entry,
					// then from the whole file's bytes.
					var coreState = data.BinaryCPP
							?? await DataStorage.UnzipBinaryDataAsync(HistoryFolder, key)
							?? await DataStorage.LoadBytes(HistoryFolder, key);

					// Missing or empty core bytes mark a tool-only file, so the search continues
					// one index lower.
					if (null != coreState && 0 != coreState.Length)
					{
						var status = await Tools.Tools.ReconstructState(coreState, cleanReconstructedObjects)
								.WaitUntilFinishedAndReportStatus();

						var restoredSmState = false;
						if (status && restoreSmState)
						{
							restoredSmState = await StateMachine.Instance.DeserializeAsync(data.State, false, true);
							
							// For example, a request for 8 whose core is found at 6 restores
							// providers from 8's tool data, when that has any, combined with the
							// renderers stored in file 6.
							if(!originalData.IsEmpty() && fileId != originalId)
							{
								await RestoreAdditionalProvidersAsync(
									originalData.Entries,
									providers,
									data.BinaryRenderers);
							}
							else
							{
								await RestoreAdditionalProvidersAsync(
									data.Entries,
									providers,
									data.BinaryRenderers);
							}
						}

						return new() { CPP = status, CS = restoredSmState };
					}
				}
				catch
				{
					throw new ArgumentException("History State File not found");
				}

				fileId--;
			}

			// Reached when no index down to 1 held core bytes.
			return new() { CPP = false, CS = false };
		}

		private async Task<int> GetCoreIDAsync(int fileId)
		{
			// Uses the same downward search as IORestoreCoreStateAsync but only reports the index;
			// read errors are swallowed and treated as no core data, so the search simply
			// continues lower. Returns 0 when nothing is found.
			while (fileId > 0)
			{
				try
				{
					var key = GetHistoryFileName(fileId, CoreSuffix);
					var data = await DataStorage.UnzipJsonDataAsync<HistoryInteraction>(
						HistoryFolder,
						key,
						Array.Empty<IHistoryProvider>());

					var coreState = data.BinaryCPP
							?? await DataStorage.UnzipBinaryDataAsync(HistoryFolder, key)
							?? await DataStorage.LoadBytes(HistoryFolder, key);

					if (null != coreState && 0 != coreState.Length)
					{
						return fileId; 
					}
				}
				catch
				{
				}

				fileId--;
			}

			return fileId;
		}

		private static async Task RestoreAdditionalProvidersAsync(
			Dictionary<string, string> entries,
			List<IHistoryProvider> ps,
			Dictionary<string, byte[]>? renderers)
		{
			// Null entries return before renderer data is set, so nothing needs clearing.
			if (entries == null) return;

			// Renderer data is made available for the whole loop so providers can read it while
			// deserializing, and it is cleared once all sections are done.
			ExternalHistoryStorage.Instance.SetLoadedData(renderers);

			foreach (var entry in entries)
			{
				var found = false;
				var key = entry.Key;
				foreach (var p in ps)
				{
					// Sections are matched to providers by case-insensitive ID;
					// RegisterHistoryProvider keeps IDs unique, so normally one provider matches.
					if (!p.ID().Equals(key, StringComparison.OrdinalIgnoreCase)) continue;

					found = true;
					try
					{
						await p.DeserializeAsync(entry.Value);
					}
					catch (Exception e)
					{
						// A failing provider is logged and the remaining sections are still
						// restored.
						RunningLog.Instance.LogException(e, $"Restoring section '{key}'");
					}
				}

				if (!found)
				{
					// Sections without a matching provider, for example from another app mode, are
					// logged and skipped.
					RunningLog.Instance.WriteLine(
						"{0} *** Did not find the history provider to restore section '{1}'",
						nameof(RestoreAdditionalProvidersAsync),
						key);
				}
			}

			ExternalHistoryStorage.Instance.ClearLoadedData();
		}

		#endregion

		#region IO

		/// <summary>
		/// Re-reads the stored history list only to restore the DataManager settings; the History
		/// collection and file index are left untouched.
		/// </summary>
		[ObsoleteAttribute("Users of this method are subject to BLI #32141")]
		public async Task ReloadSettingsAsync()
		{
			var storedData = await DataStorage.DeserializeJsonData<HistoryList?>(
				HistoryFolder,
				Resources.GetString("HistoryDataFileName"),
				true);

			if (storedData?.HistoryObjects != null)
			{
				try
				{
					DataManager.Instance.Restore(storedData.Data);
				}
				catch (Exception e)
				{
					RunningLog.Instance.LogException(e);
				}
			}
		}

		public async Task<bool> LoadHistoryAsync()
		{
			// The UI list is cleared and the file index reset before reading, so a missing or
			// unreadable list leaves an empty history starting at index 0.
			await History.UIClearAsync();

			lock (_lock)
			{
				CurrentHistoryFileIndex = 0;
			}

			var storedData = await DataStorage.DeserializeJsonData<HistoryList?>(
					HistoryFolder,
					Resources.GetString("HistoryDataFileName"),
					true);

			if (storedData?.HistoryObjects != null)
			{
				try
				{
					await History.SyncCollectionAsync(DeserializeHistory(storedData.HistoryObjects));
					lock (_lock)
					{
						if (storedData.HistoryObjects.Any())
						{
							// The highest stored index becomes the counter, so the next
							// AddToolItem uses a fresh number; stored indices 1 to 12 make the
							// next item 13.
							CurrentHistoryFileIndex = storedData.
								HistoryObjects.
								Max(o => o.FileIndex);
						}
						else
						{
							CurrentHistoryFileIndex = 0;
						}
					}

					// A failed DataManager restore is shown to the user, switches the app to the
					// demo licence and empties the restored list again.
					if (!DataManager.Instance.Restore(storedData.Data))
					{
						await informUserAboutErrorAndSwitchToDemo(
							Resources.GetString("ErrorHistoryDataManagerCorrupted"),
							Resources.GetString("HistoryCorruptedTitle"));
						await History.UIClearAsync();
					}
				}
				catch (Exception e)
				{
					RunningLog.Instance.LogException(e);
				}
			}

			// Returns true even when the list file was missing or its loading failed and was only
			// logged.
			if (0 == History.Count) return true;
			
			// The last tool item with either of its files present becomes current; it is set
			// before the cleaning below, because CleanFutureForStepAsync deletes relative to
			// CurrentHistoryItem.
			var lastValidStep = await checkIfAllStepsHaveCoreAndWizardState();
			CurrentHistoryItem.Set(lastValidStep);

			// Nothing is trimmed when no item is valid or when the valid item is already the final
			// list entry.
			if (lastValidStep == null ||
			    lastValidStep.IsSame((History.Last() as ToolHistoryItem)!)) return true;

			// Everything from the next step entry onward is dropped, then the items after the
			// current one in its own step.
			var nextStep = findNextHistoryItem(lastValidStep.Parent.Step);
			await CleanAllFutureInclAsync(nextStep);
			await CleanFutureForStepAsync(lastValidStep.Parent.Step);
			return true;
		}

		private async Task<ToolHistoryItem?> checkIfAllStepsHaveCoreAndWizardState()
		{
			// Scans tool items in list order and stops at the first one that has neither a core
			// nor a tool file, so later items are not considered even if their files exist.
			ToolHistoryItem? lastValidStep = null;
			foreach (var item in History.ToList())
			{
				if (item is StepHistoryItem) continue;

				if (!(item is ToolHistoryItem historyItem)) continue;

				// Both file checks run together; index 0 is the core file and index 1 the tool
				// file.
				var ret = await new[]
				{
					CheckCoreFileAsync(historyItem), CheckToolFileAsync(historyItem)
				}.WhenAllNonNull();

				if (!ret[0] && !ret[1]) break;

				lastValidStep = historyItem;
			}

			return lastValidStep;
		}

		private async Task informUserAboutErrorAndSwitchToDemo(string m, string title)
		{
			// The message resource receives the opened folder's path, or the relative folder name
			// when no folder is open yet.
			m = string.Format(m, HistoryFolder?.Path ?? _historyFolder);
			await MainViewModel.InformationDialog(title, m, new DialogID(0));
			// After informing the user, the licence is switched to demo and the main view model
			// refreshed.
			await App.Current.SetLicenseAsync(ELicense.Demo);
			await App.Current.MainViewModel.UpdateAsync();
		}

		[Obsolete("Consider to remove!")]
		public void AfterRestore()
		{
			// Only refreshes CurrentHistoryItem and its dependents when an item is current.
			if (CurrentHistoryItem.Value is {} ) 
			{
				CurrentHistoryItem.UpdateSelfAndDependent();
			}
		}

		#endregion

		/// <summary>
		///     Restores the history item before the current one in the current step.
		/// </summary>
		public async Task UndoAsync()
		{
			// Works within the current step only; UndoRedoAsync returns without action when no
			// step or step entry is current.
			await UndoRedoAsync(CurrentStep.Value, CurrentStepHistory.Value, EHistoryAction.Undo);
		}

		/// <summary>
		///     Restores the history item after the current one in the current step.
		/// </summary>
		public async Task RedoAsync()
		{
			await UndoRedoAsync(CurrentStep.Value, CurrentStepHistory.Value, EHistoryAction.Redo);
		}

		public void CleanHistory()
		{
			
		}

		public void BalanceByTimeUTC(DateTime start, DateTime end)
		{
		
		}

		/// <summary>
		/// Timestamps come from GetUndoRedoTime, which falls back to DateTime.MinValue for undo and
		/// DateTime.MaxValue for redo when there is no target.
		/// </summary>
		public DateTime UndoTimestampUTC() => GetUndoRedoTime(EHistoryAction.Undo);

		public DateTime RedoTimestampUTC() => GetUndoRedoTime(EHistoryAction.Redo);

		#region Singleton

		public static HistoryManager Instance => Nested.SingletonInstance;

		#endregion

		#region Visualization Tool Registry

		/// <summary>
		/// Maps each tool id to all view models registered for it; the dictionary itself is used as
		/// the lock for every access.
		/// </summary>
		private static readonly Dictionary<ETools, List<ToolViewModelBase>> RegisteredReceivers = new();

		/// <summary>
		///     Associate a Visualization Tool with the creation control
		/// </summary>
		/// <param name="id">The id of the VisualisationTool</param>
		/// <param name="instance">The Visualisation tool control that created the instance.</param>
		public static void RegisterToolViewModel(ETools id, ToolViewModelBase instance)
		{
			// Registering the same view model twice adds it twice, and it then receives each
			// restore message twice.
			lock (RegisteredReceivers)
			{
				if (false == RegisteredReceivers.ContainsKey(id))
				{
					RegisteredReceivers.Add(id, new List<ToolViewModelBase>());
				}

				RegisteredReceivers[id].Add(instance);
			}
		}

		public static void ClearListeners()
		{
			lock (RegisteredReceivers)
			{
				// Each registered entry is disposed before the map is emptied; the values are
				// copied to an array first.
				foreach (var d in RegisteredReceivers.Values.SelectMany(v => v).ToArray())
				{
					d.Dispose();
				}

				RegisteredReceivers.Clear();
			}
		}

		private static async Task<bool> SendRestoreToolStateMessageAsync(RestoreToolStateMessage e)
		{
			ToolViewModelBase[] receivers;
			// Receivers are copied under the lock and then awaited outside it, so a restore never
			// holds the registry lock during a view-model call.
			lock (RegisteredReceivers)
			{
				if (false == RegisteredReceivers.ContainsKey(e.Id))
				{
					//For this core setting, we have absolutely no reactions in the history.
					return true;
				}

				var registeredReceiver = RegisteredReceivers[e.Id];
				if (null == registeredReceiver) return true;
				receivers = registeredReceiver.ToArray();
			}

			var status = true;
			foreach (var vm in receivers)
			{
				// Optional view models are toggled before the visibility test, so a toggled-on
				// optional tool can pass that test.
				if (vm.IsOptional)
				{
					await App.Current.MainViewModel.ToggleOptionalToolAsync(vm);
				}

				if (!vm.ExtIsVisible.Value) continue;

				// When the message carries a reference, receivers with a different non-null
				// reference are skipped.
				if (!e.Reference.IsNull() && vm.GetReference() is { } refO && refO != e.Reference) continue;

				// Each receiver gets a message filtered by StripTags with its lowercase id and a
				// colon as prefix, so one message can carry data for several tools.
				if (!await vm.CallRestoreToolStateAsync(e.StripTags(vm.Id.ToString().ToLowerInvariant() + ":", e.IsStart)))
				{
					status = false;
				}
			}

			if (status) //restore optionals and force history for those only when main guys were OK
				foreach (var vm in StepSequence.Instance.GetActiveOptionalVMs())
				{
					if (!vm.SupportsOptionalHistory) continue;

					// Don't call RestoreToolState in two tools, when one is subset of the other
					if (-1 != receivers.IndexOf(vm)) continue;

					if (!await vm.CallRestoreToolStateAsync(e.StripTags(vm.Id.ToString().ToLowerInvariant() + ":", e.IsStart)))
					{
						status = false;
					}
				}

			return status;
		}

		#endregion

		#region Singleton Nested

		private class Nested
		{
			/// <summary>
			/// Created by the nested class's static initializer and exposed through Instance.
			/// </summary>
			internal static readonly HistoryManager SingletonInstance = new HistoryManager();
		}

		#endregion

		#region Constants

		/// <summary>
		/// These suffixes select the file name format; IOSaveCoreAndToolStatesAsync writes
		/// CoreSuffix when core data is non-empty and ToolSuffix otherwise, and the core searches
		/// rely on that split.
		/// </summary>
		public const string CoreSuffix = "CoreState";
		public const string ToolSuffix = "ToolState";

		private const string DirtySuffix = "DirtyState"; // EMPTY

		#endregion

		#region Fields

		/// <summary>
		/// Changing the current step runs CleanHistory(false) on the main view model through the
		/// property's change action.
		/// </summary>
		public readonly Property<Step?> CurrentStep;
		/// <summary>
		/// Derived from CurrentStep through FindCurrentHistoryItem; null when the step has no entry
		/// in History.
		/// </summary>
		public readonly Property<StepHistoryItem?> CurrentStepHistory;

		/// <summary>
		/// The tool item the scene currently reflects; undo, redo, captions and future-item checks
		/// all measure positions relative to it.
		/// </summary>
		public readonly Property<ToolHistoryItem?> CurrentHistoryItem;
		public readonly CollectionWatcher<HistoryItem> HistoryCW;

		#endregion

		#region Properties

		public readonly ObservableCollection<HistoryItem> History = new();

		public bool FailedInitialization { get; private set; }

		public bool Initialize { get; set; }

		/// <summary>
		/// Custom providers that add their own sections to every saved history item; IDs are unique
		/// ignoring case.
		/// </summary>
		private readonly List<IHistoryProvider> _historyProviders = new();
		private readonly List<Step> _steps = new();
		private readonly object _lock = new object();
		/// <summary>
		/// Last assigned history file index; AddToolItem increments it under _lock, and loading
		/// sets it to the highest stored index or 0.
		/// </summary>
		internal int CurrentHistoryFileIndex;
		private int _popupID;
		/// <summary>
		/// Relative folder name under the history directory; _historyFolder1 holds the opened
		/// folder.
		/// </summary>
		private string? _historyFolder;
		/// <summary>
		/// Queues save jobs; its progress callback shows a saving popup and soft-locks the screen
		/// while work is pending.
		/// </summary>
		private readonly AsyncTaskDispatcher _dispatcher;
		/// <summary>
		/// Keeps writes of the history list JSON from overlapping.
		/// </summary>
		private readonly AsyncLock _jsonSaveLock = new();

		/// <summary>
		/// Upper bound on non-start tool items kept per step before the oldest are pruned.
		/// </summary>
		private const int MaxHistoryStepsToKeep = 10;

		/// <summary>
		/// 2,000 MB; HasEnoughFreeSpace checks the same amount as 2,000 × 1024 × 1024 =
		/// 2,097,152,000 bytes.
		/// </summary>
		public const long MinDiskSpaceRequired = 2_000L; // In MB

		#endregion

		private HistoryManager()
		{
			NoHistoryEvents = new(null);
			CurrentHistoryItem = new(null);
			HistoryCW = new(History, null);

			// CurrentStep is built before the computed properties below, because they take it as
			// an input.
			CurrentStep = new(new PropertyCA<Step?>(static () => App.Current.MainViewModel.CleanHistory(false), null, null));
			CurrentStepHistory = new(
				AutoCompute.Get(
					CurrentStep,
					FindCurrentHistoryItem));

			CanUndo = new(
				AutoCompute.Get(
					CurrentStep,
					CurrentStepHistory,
					CurrentHistoryItem,
					static (s, h, i) => HasAdjacentItem(s, h, i, EHistoryAction.Undo)));

			UndoCaption = new(
				AutoCompute.Get(
					CurrentStep,
					CurrentStepHistory,
					CurrentHistoryItem,
					App.Current.MainViewModel.NoHistoryEventsInURPs,
					(s, h, _, _) => GetUndoRedoTime(EHistoryAction.Undo).Ticks.ToString("X") + "#SEP#"
					                                                                         + GetUndoRedoCaption(
						                                                                       s,
						                                                                       h,
						                                                                       EHistoryAction.
							                                                                       Undo)));

			CanRedo = new(
				AutoCompute.Get(
					CurrentStep,
					CurrentStepHistory,
					CurrentHistoryItem,
					static (s, h, i) => HasAdjacentItem(s, h, i, EHistoryAction.Redo)));
			RedoCaption = new(
				AutoCompute.Get(
					CurrentStep,
					CurrentStepHistory,
					CurrentHistoryItem,
					App.Current.MainViewModel.NoHistoryEventsInURPs,
					(s, h, _, _) => GetUndoRedoTime(EHistoryAction.Redo).Ticks.ToString("X") + "#SEP#"
					                                                                         + GetUndoRedoCaption(
						                                                                       s,
						                                                                       h,
						                                                                       EHistoryAction.Redo)));

			// Any change to History refreshes the current step entry and the undo and redo flags,
			// because adding or removing items moves the neighbours.
			HistoryCW.AddResponse(
				_ =>
				{
					CurrentStepHistory.UpdateSelfAndDependent();
					CanUndo.UpdateSelfAndDependent();
					CanRedo.UpdateSelfAndDependent();
				});

			// The relative folder path combines the history directory with the app's history
			// version, or with an empty string when that version is null.
			_historyFolder = Legacy.CombinePaths(Resources.HistoryDir, App.Current.HistoryVersion ?? string.Empty);
			_dispatcher    = new(
				(soft, _, t) =>
				{
					// A null progress value means the queue is idle and the popup is removed; a
					// positive value shows the extended message with that number, anything else
					// the plain message, and the old popup is always removed before a new one is
					// added.
					var progress = t.Value;
					var inProgress = null != progress;
					BusyMessage.SoftLockScreen = inProgress;
					if (inProgress)
					{
						D3DApp.RemovePopup(ref _popupID);
						_popupID = D3DApp.AddPopup(
							progress > 0 ? Resources.GetString("HistorySavingMessageExtended", progress) :
							Resources.GetString("HistorySavingMessage"));
					}
					else
					{
						D3DApp.RemovePopup(ref _popupID);
					}
				});
		}

		public void RegisterHistoryProvider(IHistoryProvider p)
		{
			// The first provider registered with an ID wins; later ones with the same ID, ignoring
			// case, are only logged with a stack trace.
			lock (_historyProviders)
			{
				if (_historyProviders.FindIndex(prov => String.Equals(prov.ID(), p.ID(), StringComparison.OrdinalIgnoreCase)) == -1)
				{
					_historyProviders.Add(p);
				}
				else
				{
					RunningLog.Instance.LogStacktrace($"Attempted to duplicate the custom history provider '{p.ID()}'"); 
				}
			}
		}

		public async Task ClearHistoryProvidersAsync()
		{
			// Providers are cleared only when the app mode differs from the one last enabled, so
			// this must be called before EnableCustomHistoryProviders: once that has stored the
			// new mode, this method returns without clearing.
			if (_lastMode == Resources.AppModeProperty.Value) return;

			IHistoryProvider[] providers;
			lock (_historyProviders)
			{
				providers = _historyProviders.ToArray();
				_historyProviders.Clear();
			}

			// Clean-up runs outside the lock on a copy, after the list has been emptied.
			foreach (var provider in providers)
			{
				await provider.CleanUpAsync();
			}
		}

		private EAppMode? _lastMode;

		public void EnableCustomHistoryProviders()
		{
			// Registers the providers for the current app mode once per mode change; SMA and modes
			// not listed register none.
			var m = Resources.AppModeProperty.Value;

			if (_lastMode == m) return;
			_lastMode = m;

			switch (m)
			{
				case EAppMode.PRS:
				case EAppMode.T4A:
					RegisterHistoryProvider(PrintStudioCore.Instance);
					break;
				case EAppMode.BDS:
					RegisterHistoryProvider(BalticCore.Instance);
					break;
				case EAppMode.CUT:
					RegisterHistoryProvider(BalticCore.Instance);
					RegisterHistoryProvider(CustomTrayCore.Instance);
					break;
				case EAppMode.ENC:
					RegisterHistoryProvider(AbutmentCollection.Instance);
					break;
				case EAppMode.SMA:
				{
					break;
				}
				case EAppMode.LibraryEditor:
				case EAppMode.ToothEditor:
				case EAppMode.SetupEditor:
					RegisterHistoryProvider(LibraryEditorCore.Instance);
					break;
			}
		}
		#region Init & Startup - called once

		/// <summary>
		/// Reads the folder with history and initializes the StepSequence constituent.
		/// </summary>
		/// <param name="currentModule"></param>
		/// <param name="cleanFirst"></param>
		/// <returns>true in case of success, false otherwise</returns>
		public async Task<bool> InitAsync(XMLModule currentModule, bool cleanFirst = false)
		{
			// With cleanFirst the UI list is cleared and the folder path recomputed, for example
			// after the history version changed.
			if(cleanFirst)
			{
				await History.UIClearAsync();
				_historyFolder = Legacy.CombinePaths(Resources.HistoryDir, App.Current.HistoryVersion ?? string.Empty);
			}

			#region Empty history when disabled
			// With history disabled, providers, tools and state machine are reset and false is
			// returned; CreateInstance does not count this as a failed initialization.
			if (!FeatureManager.HistoryFeature.Value)
			{
				foreach (IHistoryProvider p in EnumHistoryProviders())
				{
					await p.CleanUpAsync();
				}
				await Dental.VisLib.Core.Tools.Init(true);
				StateMachine.Instance.Reset();
				return false;
			}
			#endregion

			// Without an opened folder, or with less than the required free space, the user is
			// informed and the app switches to demo mode.
			if (!await setupHistoryFolder()) return false;

			//We can also lack the space, to create the history. Possibley 2GB should be always available 
			
			if (!await HasEnoughFreeSpace(HistoryFolder))
			{
				await informUserAboutErrorAndSwitchToDemo(
					Resources.GetString("HistoryDiskSpaceMessage"),
					Resources.GetString("HistoryDiskSpaceTitle"));
				return false;
			}

			// A non-empty folder is loaded; an empty one starts a fresh history at index 0 with
			// providers, tools and state machine reset and project information read.
			if (!await DataStorage.IsEmptyAsync(HistoryFolder))
			{
				await LoadHistoryAsync();
			}
			else
			{
				#region Empty history where no history exists

				lock (_lock)
				{
					CurrentHistoryFileIndex = 0;
				}

				foreach (IHistoryProvider p in EnumHistoryProviders())
				{
					await p.CleanUpAsync();
				}

				await Dental.VisLib.Core.Tools.Init(true);
				StateMachine.Instance.Reset();
				await App.Current.ReadProjectInfoAsync();

				#endregion
			}

			#region Step Sequence Initialisation

			// Every new or loaded history gets the current step sequence XML; any failure writing
			// it is reported as denied access.
			try
			{
				await SaveStepSequenceAsync(currentModule);
			}
			catch
			{
				await informUserAboutErrorAndSwitchToDemo(
					Resources.GetString("HistoryAccessDeniedMessage"),
					Resources.GetString("HistoryAccessDeniedTitle"));
				return false;
			}

			#endregion

			return true;
		}

		/// <summary>
		/// Creates or opens the history folder.
		/// </summary>
		/// <returns></returns>
		private async Task<bool> setupHistoryFolder()
		{
			try
			{
				// SilentHistory places the history under the overridden history folder, otherwise
				// under the project folder.
				HistoryFolder = App.Current.XMLModule.SilentHistory == true
					? await DataStorage.CreateOrOpenExistingFolder(
						DataStorage.OverriddenHistoryFolder.Value,
						_historyFolder!)
					: await DataStorage.CreateOrOpenExistingFolder(
						DataStorage.ProjectFolder.Value,
						_historyFolder!);
			}
			catch
			{
				await informUserAboutErrorAndSwitchToDemo(
					Resources.GetString("HistoryFolderNotLoadable"),
					Resources.GetString("HistoryCorruptedTitle"));

				return false;
			}

			return true;
		}

		/// <summary>
		/// Compares against a fixed 2,000 MB on the drive of the given folder.
		/// </summary>
		private async Task<bool> HasEnoughFreeSpace(LTSFolder local)
		{
			return await DataStorage.IsSpaceAvailableAsync(local.Path, 2_000L * 1024 * 1024);
		}

		/// <summary>
		/// Must be called to init the input.
		/// </summary>
		/// <param name="currentModule">The step sequence XML module that should be read and embedded</param>
		/// <param name="steps">The steps of the step sequence</param>
		internal static async Task CreateInstance(XMLModule currentModule, IReadOnlyList<Step> steps)
		{
			// Steps are synced before initialization because loading maps stored step entries onto
			// these steps through GetStepFrom.
			Instance.SyncSteps(steps);
			var success = await Instance.InitAsync(currentModule);
			// Initialization counts as failed only while the history feature is on; that flag then
			// makes ReturnIf block every AddHistoryItemAsync call.
			Instance.FailedInitialization = !success && FeatureManager.HistoryFeature.Value;
		}

		public void SyncSteps(IReadOnlyList<Step> steps)
		{
			_steps.Clear();
			_steps.AddRange(steps);
		}

		#endregion
		#region My operations in history

		private ToolHistoryItem? FindLastSnapshotToolItem(Step step)
		{
			// Scans tool items in list order up to and including the first item of the given step,
			// which is its start item, and returns the last snapshot seen, or null.
			List<ToolHistoryItem> sxpCollection = new();
			foreach (var item in History.ToList())
			{
				if (!(item is ToolHistoryItem tool)) continue;

				if (tool.IsSnapShot) sxpCollection.Add(tool);

				if (tool.Parent.Step.Equals(step)) break;
			}

			return sxpCollection.LastOrDefault();
		}

		internal ToolHistoryItem? GetHistoryStoreInformationFrom(Step currentStep, bool getFirst = false)
		{
			// Returns the first or last tool item of the step's entry; First and Last throw when
			// that entry has no tool items.
			StepHistoryItem? shi = null;
			foreach (var item in History.ToList())
			{
				if (!(item is StepHistoryItem)) continue;

				var shi2 = (StepHistoryItem)item;
				if (!shi2.Step.Equals(currentStep)) continue;

				shi = shi2;
				break;
			}

			if (shi == null) return null;

			var tool = getFirst ? shi.ToolItems.First() : shi.ToolItems.Last();
			return tool;
		}

		private async Task ResolveToolCoreDependencies(
			StepHistoryItem stepHistoryItem,
			List<ToolHistoryItem> items2Delete)
		{
			// Only the first surviving non-start item is checked; if it depends on an earlier core
			// file, that core item is kept. For example, deleting 5 (core) and 6 (tool) while 7
			// (tool) survives finds core index 5 for 7 and removes 5 from the delete list.
			var futureItems = stepHistoryItem.
				ToolItems.
				Except(items2Delete). // We discard the doomed
				Where(item => !item.IsStart). // We only care about the future!
				Take(1). // Then evaluate only one item in the future!
				ToList(); // (each time we modify a collection in the  loop, it's enumerator does so too..

			foreach (var i in futureItems)
			{
				// A tool-state file means the item stored no core bytes of its own and needs an
				// earlier core file.
				if (!await CheckToolFileAsync(i)) continue; // No core dependency in tool (yet), end.

				var coreIndexToKeep = await GetMinCoreIndexAsync(i.HistoryFileIndex);
				items2Delete.RemoveAll(item => item.HistoryFileIndex == coreIndexToKeep);
			}
		}

		private ToolHistoryItem? findToolHistoryItem(int fileId)
		{
			foreach (var item in History.ToList())
			{
				if (!(item is ToolHistoryItem)) continue;

				var tool = (ToolHistoryItem)item;
				if (tool.HistoryFileIndex.Equals(fileId)) return tool;
			}

			return null;
		}

		private IEnumerable<int> getChainFor(Step step)
		{
			// Collects start items up to the first item of the given step, reverses them and stops
			// before the first snapshot. With starts 1 (snapshot), 4 and 9 for the third step the
			// chain is 9, 4; the snapshot at 1 is restored separately through
			// FindLastSnapshotToolItem.
			List<ToolHistoryItem> items = new();
			foreach (var item in History.ToList())
			{
				if (!(item is ToolHistoryItem)) continue;

				var tool = (ToolHistoryItem)item;
				if (tool.IsStart) items.Add(tool);

				if (tool.Parent.Step.Equals(step)) break;
			}

			items.Reverse();
			IEnumerable<int> rs = items.TakeWhile(item => !item.IsSnapShot).Select(item => item.HistoryFileIndex). ToList();
			return rs;
		}

		internal bool HasBeenExecuted(Step step)
		{
			// True when History holds an entry for the step, whatever its tool items.
			foreach (var item in History.ToList())
			{
				if (!(item is StepHistoryItem)) continue;

				var shItem = (StepHistoryItem)item;
				if (shItem.Step.Equals(step)) return true;
			}

			return false;
		}
		private ToolHistoryItem? AddStepItemToHistory(Step step)
		{
			// Runs on the UI thread; a step already present is logged and null returned, otherwise
			// the step entry and its start tool item are added and the start item becomes current.
			return AsyncTasks.RunInUI(
				() =>
				{
					StepHistoryItem current = new(step);
					if (History.Contains(current))
					{
						RunningLog.Instance.WriteLine(
							"{0} *** There is a problem of stepping to the next step {1}",
							nameof(AddStepItemToHistory),
							step);
						return null;
					}

					History.Add(current);

					// Start items are recognized by this "-Start" suffix on a timestamp id.
					var id = ToolHistoryItem.CreateTimeStamp() + "-Start";
					var edge = AddToolItem(current, "HistoryStart", id);
					CurrentHistoryItem.Set(edge);

					return edge;
				});
		}

		private StepHistoryItem? FindCurrentHistoryItem(Step currentStep)
		{
			if (currentStep == null) return null;

			foreach (var item in History.ToList())
			{
				// Skips tool items and returns the first step entry whose step equals the given
				// one.
				if (item is ToolHistoryItem) continue;

				if (!(item is StepHistoryItem)) continue;

				var h = (StepHistoryItem)item;
				if (h.Step.Equals(currentStep)) return h;
			}

			return null;
		}

		private Step? findNextHistoryItem(Step step)
		{
			// Returns the step of the entry following the given step's entry, or null when it is
			// last or absent.
			var found = false;

			foreach (var item in History.ToList())
			{
				if (item is ToolHistoryItem) continue;

				if (!(item is StepHistoryItem)) continue;

				var shItem = (StepHistoryItem)item;
				if (found) return shItem.Step;

				if (shItem.Step.Equals(step)) found = true;
			}

			return null;
		}

		#endregion
		#region Undo and Redo

		private async Task UndoRedoAsync(
			Step? s,
			StepHistoryItem? h,
			EHistoryAction action)
		{
			// Nothing happens without a current step and its entry.
			if (s == null || h == null) return;
			var delta = action == EHistoryAction.Undo ? -1 : 1;
			var currentItem = CurrentHistoryItem.Value;
			// When the current item is not in this step, the index is -1: undo then fails the
			// bound check, while redo moves to the first item.
			var currentToolItemIndex = h.ToolItems.FindIndex(o => o == currentItem);
			
			// With three items and the current at index 1, undo restores index 0 and redo index 2;
			// at index 2 redo does nothing.
			if
				(
					action == EHistoryAction.Undo && currentToolItemIndex + delta >= 0
					||
					action == EHistoryAction.Redo && currentToolItemIndex + delta < h.ToolItems.Count
				)
			{
				var tool = h.ToolItems[currentToolItemIndex + delta];
				// The restore is delegated to StepSequence with the target's file index and start
				// flag.
				await StepSequence.Instance.RestoreAsync(tool.HistoryFileIndex, tool.IsStart, s);
			}
		}

		private DateTime GetUndoRedoTime(EHistoryAction action)
		{
			// Undo uses offset 0 while NoHistoryEventsInURPs is set, otherwise -1; redo always
			// uses +1.
			var index = action == EHistoryAction.Undo
					? App.Current.MainViewModel.NoHistoryEventsInURPs.Value ? 0 : -1
					: 1;
			return GetStepTimestampUTC(action, index);
		}

		public DateTime GetStepTimestampUTC(EHistoryAction action, int stepDelta)
		{
			// Missing neighbours fall back to the extreme time for their direction, so an absent
			// undo target is earlier and an absent redo target later than any real item.
			var substitute = (action == EHistoryAction.Redo) ? DateTime.MaxValue : DateTime.MinValue;
			var s = CurrentStep.Value;
			var h = CurrentStepHistory.Value;
			if (s == null || h == null) return substitute;
			var currentItem = CurrentHistoryItem.Value;
			var index = h.ToolItems.FindIndex(o => o == currentItem);

			// An out-of-range index such as -1 gives null from ElementAtOrDefault and so the
			// substitute time.
			return h.ToolItems.ElementAtOrDefault(index + stepDelta)?.TimestampUTC.Value ?? substitute;
		}

		internal string GetUndoRedoCaption(Step? s, StepHistoryItem? h, EHistoryAction action)
		{
			if (s == null || h == null) return string.Empty;
			var delta = action == EHistoryAction.Undo ? -1 : 1;
			var currentItem = CurrentHistoryItem.Value;
			var index = h.ToolItems.FindIndex(o => currentItem == o);
			
			
			// The resource key ends in Redo or Undo and receives the neighbour's title, or null
			// when there is no neighbour.
			return Resources.GetString(
					$"UndoRedo_{(action == EHistoryAction.Redo ? nameof(EHistoryAction.Redo) : nameof(EHistoryAction.Undo))}",
					h.ToolItems.ElementAtOrDefault(index + delta)?.Title.Value);
		}

		internal static bool HasAdjacentItem(Step? s, StepHistoryItem? h, ToolHistoryItem? t, EHistoryAction action)
		{
			if (s == null || h == null) return false;
			// If t is not in the step the index is -1, so undo tests -2 and reports false while
			// redo tests 0 and reports true whenever the step has any item.
			var index = h.ToolItems.FindIndex(o => t == o);
			return h.ToolItems.ElementAtOrDefault(index + (action == EHistoryAction.Undo ? -1 : 1)) != null;
		}

		private ToolHistoryItem AddToolItem(StepHistoryItem step, string title, string id)
		{
			int index;
			// The file index is reserved synchronously under the lock, so concurrent callers never
			// share an index even though insertion happens later.
			lock (_lock)
			{
				index = ++CurrentHistoryFileIndex;
			}

			var entry = new ToolHistoryItem(
				title, 
				id,
				index,
				step);

			// Insertion is posted to the UI thread without waiting, so the returned item may not
			// be in History yet when the caller continues.
			AsyncTasks.RunInUINoWait(
				() =>
				{
					// The item goes after the step's last tool item, before the next step entry;
					// adding to S1 in S1, T1, T2, S2, T3 inserts at position 3.
					var pos = History.IndexOf(step);
					var insPos = pos + 1;
					for (; insPos < History.Count; insPos++)
					{
						if (History[insPos] is StepHistoryItem) break;
					}

					History.Insert(insPos, entry);
				});

			return entry;
		}
		#endregion

		#region Folder / Archival

		private LTSFolder? _historyFolder1;

		/// <summary>
		/// Setting the folder refreshes HasHistoryFolderProperty, which also depends on
		/// FailedInitialization.
		/// </summary>
		private LTSFolder? HistoryFolder
		{
			get => _historyFolder1;
			set
			{
				_historyFolder1 = value;
				HasHistoryFolderProperty.UpdateSelfAndDependent();
			}
		}

		public static readonly Property<bool> HasHistoryFolderProperty = new(AutoCompute.Get(() => !Instance.FailedInitialization && null != Instance._historyFolder1));
		public bool HasHistoryFolder => null != HistoryFolder;

		/// <summary>
		/// A folder counts as archived when its name contains the archive marker text.
		/// </summary>
		public bool IsArchived => HasHistoryFolder && HistoryFolder!.Name.Contains(Resources.GetString("ArchivedHistoryMarker"));

		#endregion

		internal bool HasFutureSteps(Step currentStep)
		{
			// Counts list entries up to and including the step entry, adds its tool items and
			// reports whether anything remains. For S1 in S1, T1, T2, S2, T3: 1 + 2 = 3 < 5, so
			// true; for S2: 4 + 1 = 5, so false.
			if (!FeatureManager.HistoryFeature.Value) return false;

			var count = 0;
			StepHistoryItem? stepItem = null;
			var items = History.ToList();
			foreach (var item in items)
			{
				count++;
				if (item is ToolHistoryItem) continue;

				stepItem = (StepHistoryItem)item;
				if (stepItem.Step.Equals(currentStep)) break;
			}

			return items.Count > count + (stepItem?.ToolItems?.Count ?? 0);
		}

		public bool HasFutureSteps() => HasFutureSteps(StepSequence.Instance.CurrentStep);

		public async Task CleanActionsWhenGoingNextFor(Step step, bool justReduce = false)
		{
			// Unless justReduce is set, all later steps are dropped first; then the step is cut
			// down to its start and current items.
			if (null == step) return;

			if (!justReduce)
			{
				var nextStep = findNextHistoryItem(step);
				await CleanAllFutureInclAsync(nextStep);
			}

			await ReduceHistoryToStartAndEndAsync(step);
		}

		public async Task MarkAsArchived()
		{
			// Pending saves finish before renaming, so no queued write targets the old folder
			// name; an already archived folder is left alone.
			await _dispatcher.WaitUntilCompletedAsync();
			if (!HasHistoryFolder || IsArchived) return;

			await _historyFolder1!.RenameAsync(_historyFolder1.Name + Resources.GetString("ArchivedHistoryMarker"));
		}

		public async Task Unmark()
		{
			if (IsArchived)
			{
				// Removes every occurrence of the archive marker from the folder name.
				await _historyFolder1!.RenameAsync(_historyFolder1.Name.Replace(Resources.GetString("ArchivedHistoryMarker"), ""));
			}
		}

		private StepHistoryItem? GetHistoryItemFor(Step step)
		{
			// Returns the first step entry for the step, or null.
			StepHistoryItem? shi = null;
			foreach (var item in History.ToList())
			{
				if (item is ToolHistoryItem)
				{
					continue;
				}

				var shItem = (StepHistoryItem)item;
				if (!step.Equals(shItem.Step)) continue;


				shi = (StepHistoryItem)item;
				break;
			}

			return shi;
		}

		private bool CheckIfForwardStepsExist(Step step)
		{
			// True only when at least one tool item follows the current item in the step; if the
			// current item is not in the step, nothing counts as future.
			var futureItemsExist = new List<HistoryItem>();
			var shi = GetHistoryItemFor(step);
			if (null == shi) return false;

			var future = false;

			var currentItem = CurrentHistoryItem.Value;
			foreach (var item in shi.ToolItems)
			{
				if (future)
				{
					futureItemsExist.Add(item);
				}

				if (item.IsSame(currentItem))
				{
					future = true;
				}
			}

			return futureItemsExist.Any();
		}
		
		/// <summary>
		/// Falls back to the default tool id when the step has no main view model.
		/// </summary>
		private static ETools GetIDOf(Step step) => step.MainVM?.Id ?? default;

		#region Save and Load

		/// <summary>
		/// While set, ReturnIfInst makes SaveCoreStateAsync ignore save requests; it is read and
		/// written under _restoringLock.
		/// </summary>
		private bool _isRestoring;

		private readonly object _restoringLock = new();
		public  bool IsRestoring
		{
			get
			{
				lock (_restoringLock)
				{
					return _isRestoring;
				}
			}
		}

		public void SetRestoring()
		{
			lock (_restoringLock)
			{
				// HoldOffFeature is turned off during a restore and back on when ResetRestoring
				// runs.
				AdvancedControlBase.HoldOffFeature = false;
				_isRestoring = true;
			}
		}

		public void ResetRestoring()
		{
			lock (_restoringLock)
			{
				AdvancedControlBase.HoldOffFeature = true;
				// Ending a restore also clears the stateless flag, so the next operation is again
				// treated as changing core state.
				_isStateLessCoreRestore = false;
				StateMachine.Instance.OperationChangesCoreState = !_isStateLessCoreRestore;
				_isRestoring = false;
			}
		}

		private bool _isStateLessCoreRestore;
		public bool IsStateLessCoreRestore => _isStateLessCoreRestore;

		internal async Task RemoveHistoryItemFilesAsync(ToolHistoryItem item)
		{
			// Deletes both possible files of the item, since only one of them is written per item.
			if (item == null) return;
			await HistoryFolder.DeleteFileAsync(GetHistoryFileName(item.HistoryFileIndex, CoreSuffix));
			await HistoryFolder.DeleteFileAsync(GetHistoryFileName(item.HistoryFileIndex, ToolSuffix));
		}

		private async Task RemoveHistoryItemUIandFilesAsync(ToolHistoryItem item)
		{
			if (null == item) return;

			var currentItem = CurrentHistoryItem.Value;
			// The current item is never removed; the call silently returns for it.
			if (currentItem is {} && item.Id.Equals(currentItem.Id)) return;

			await RemoveHistoryItemFilesAsync(item);
			item.Parent.RemoveItem(item);
			History?.UIRemove(item);
		}

		private async Task RemoveHistoryItemsUIandFilesAsync(IEnumerable<HistoryItem> items2Delete)
		{
			// Tool items lose their files and UI entry, step entries only their UI entry; the list
			// JSON is written once after all removals.
			foreach (var item in items2Delete)
			{
				if (item is ToolHistoryItem toolItem)
				{
					await RemoveHistoryItemUIandFilesAsync(toolItem);
					continue;
				}

				if (item is StepHistoryItem)
				{
					History?.UIRemove(item);
				}
			}

			await IOSaveHistoryAsync();
		}

		#region Check if respective files exist

		private static async Task<bool> CheckToolFileAsync(ToolHistoryItem i)
		{
			// Looks for the item's tool-state file in the shared instance's folder.
			return await DataStorage.IsFilePresent(
				Instance.HistoryFolder,
				GetHistoryFileName(i.HistoryFileIndex, ToolSuffix));
		}

		private static async Task<bool> CheckCoreFileAsync(ToolHistoryItem i)
		{
			return await DataStorage.IsFilePresent(
				Instance.HistoryFolder,
				GetHistoryFileName(i.HistoryFileIndex, CoreSuffix));
		}

		#endregion

		#region Authoring of History Items 

		private HistoryItem? ConvertToHistoryItem(HistoryObject item, ObservableCollection<HistoryItem> list)
		{
			// Stored step entries become step items; stored tool entries attach to the last step
			// item restored so far, so a tool entry before any step entry throws
			// ArgumentNullException.
			if (item.isStep)
			{
				var shi = new StepHistoryItem(GetStepFrom(item));
				shi.TimestampUTC.Set(item.TimestampUTC);
				return shi;
			}

			var step = list.OfType<StepHistoryItem>().LastOrDefault();
			if (step == null) throw new ArgumentNullException(nameof(list));

			var thi = new ToolHistoryItem(
					item.Title,
					item.Id,
					item.FileIndex,
					step)
					{ IsSnapShot = item.IsSnapShot };
			thi.TimestampUTC.Set(item.TimestampUTC);
			return thi;
		}

		private ObservableCollection<HistoryItem> DeserializeHistory(List<HistoryObject> list)
		{
			ObservableCollection<HistoryItem> restored = new();
			// A null list yields an empty collection.
			if (list == null) return restored;

			foreach (var item in list)
			{
				var hi = ConvertToHistoryItem(item, restored);
				if (null == hi)
				{
					break;
				}
				restored.Add(hi);
			}

			return restored;
		}

		private List<HistoryObject> SerializeHistory()
		{
			// Converts every non-null entry in list order, which ConvertToHistoryItem relies on
			// when loading.
			return History.ToList().Where(item => item != null).Select(item => item.ConvertToHistoryObject()). ToList();
		}

		/// <summary>
		/// Finds the step whose display information matches the stored history object.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		private Step? GetStepFrom(HistoryObject item)
		{
			// Matches a stored entry to a step by both the step's and its breadcrumb's display
			// information; a changed step sequence can give null.
			return _steps.FirstOrDefault(
				step =>
					string.Equals(step.DisplayInformation.Value, item.StepDisplayInformation) &&
					string.Equals(
						step.Breadcrumb.DisplayInformation.Value,
						item.BreadcrumbDisplayInformation));
		}

		private async Task ReduceHistoryToMaxAsync(StepHistoryItem step)
		{
			// Counts only non-start items; with 13 of them the 3 oldest are chosen, minus any core
			// item still needed by the first survivor, and the current item is skipped by the
			// removal.
			var numToDelete = step.ToolItems.Count(i => !i.IsStart) - MaxHistoryStepsToKeep;

			if (!(numToDelete > 0)) return;

			var items2Delete = step.ToolItems.
				Where(i => !i.IsStart).
				Take(numToDelete).ToList();

			await ResolveToolCoreDependencies(step, items2Delete);
			await RemoveHistoryItemsUIandFilesAsync(items2Delete);
		}

		private async Task ReduceHistoryToStartAndEndAsync(Step step)
		{
			// Keeps the step's start item and the current item and removes all others, except a
			// core item needed by the first surviving item.
			var shi = GetHistoryItemFor(step);
			if (null == shi) return;

			var currentItem = CurrentHistoryItem.Value;
			var items2Delete = shi.ToolItems.
				Where(item => !(item.IsStart || item.IsSame(currentItem))).
				ToList();

			await ResolveToolCoreDependencies(shi, items2Delete);
			await RemoveHistoryItemsUIandFilesAsync(items2Delete);
		}

		private async Task CleanFutureForStepAsync(Step step)
		{
			// Deletes every item after the current one in the step; when the current item is not
			// in the step, SkipWhile passes over all items and nothing is deleted.
			var shi = GetHistoryItemFor(step);
			if (null == shi) return;

			var currentItem = CurrentHistoryItem.Value;
			var items2Delete = shi.ToolItems.
				SkipWhile(item => !item.IsSame(currentItem)).
				Skip(1).
				ToList();

			await RemoveHistoryItemsUIandFilesAsync(items2Delete);
		}

		private async Task CleanAllFutureInclAsync(Step? step)
		{
			// Deletes the given step's entry and every entry after it, of any step; when the step
			// has no entry, nothing is deleted.
			if (null == step) return;

			var operateList = History.ToList();
			var match = operateList.OfType<StepHistoryItem>().FirstOrDefault(item => item.Step.Equals(step));
			var items2Delete = operateList.SkipWhile(item => item != match).ToList();

			await RemoveHistoryItemsUIandFilesAsync(items2Delete);
		}

		#endregion

		#endregion
	#region Internal History Action Processing

	/// <summary>
	/// Construction captures provider data and clears the external storage's saved data, so it
	/// marks the moment of capture; WaitUntilFinishedAsync must complete before queuing so
	/// RenderersData is filled.
	/// </summary>
	private class HistorySavingArgs<T> where T : struct
	{
		public readonly ETools                    ID;
		public readonly string?                   TextData;
		public readonly string?                   ParamData;
		public readonly IList<T>?                 BinaryData;
		public readonly byte[]                    CoreData;
		public readonly string                    SMData;
		public readonly Dictionary<string, string>?              ProvidersData;
		public          Dictionary<string, byte[]>?              RenderersData { get; private set; }
		public readonly StepHistoryItem?          StepHistoryItem;
		public readonly Step?                     NextStepInHistory;
		public readonly string?                   ItemDescription;
		public readonly ToolHistoryItem?          ToolHistoryItem;

		public HistorySavingArgs(
			ETools id,
			string? textData,
			string? paramData,
			IList<T>? binaryData,
			byte[] coreData,
			StepHistoryItem? stepHistoryItem,
			Step? nextStepInHistory,
			string? itemDescription,
			ToolHistoryItem? toolHistoryItem,
			string smData)
		{
			ExternalHistoryStorage.Instance.ClearSavedData();
			ID = id;
			TextData = textData;
			ParamData = paramData;
			BinaryData = binaryData;
			CoreData = coreData;
			StepHistoryItem = stepHistoryItem;
			NextStepInHistory = nextStepInHistory;
			ItemDescription = itemDescription;
			ToolHistoryItem = toolHistoryItem;
			ProvidersData = HistoryManager.Instance.SerializeHistoryProviders();
			this.SMData = smData;
		}

		/// <summary>
		/// Waits for the external storage to finish saving and then takes its saved renderer data.
		/// </summary>
		public async Task WaitUntilFinishedAsync()
		{
			await ExternalHistoryStorage.Instance.WaitUntilSavedAsync();
			RenderersData = ExternalHistoryStorage.Instance.GetSavedData();
		}
	}

	private static bool ReturnIf()
	{
		// Guard for AddHistoryItemAsync: blocks saving after failed initialization or with history
		// disabled; unlike ReturnIfInst it does not check _isRestoring.
		return Instance.FailedInitialization
		    || !FeatureManager.HistoryFeature.Value;
	}

	private bool ReturnIfInst()
	{
		// Guard for SaveCoreStateAsync: a save requested during a restore is logged and ignored.
		if (_isRestoring)
		{
			RunningLog.Instance.WriteLine(
				"History saving is requested while restoring the history. The call is ignored.");
			return true;
		}

		if (!FeatureManager.HistoryFeature.Value) return true;

		return false;
	}

	/// <summary>
	/// Waits until all queued history saving operations have completed.
	/// </summary>
	public static async Task WaitUntilSavingCompletedAsync()
	{
		// Returns at once with history disabled; otherwise waits for the dispatcher queue to
		// drain.
		if (!FeatureManager.HistoryFeature.Value) return;
		await Instance._dispatcher.WaitUntilCompletedAsync();
	}

	private void QueueSaving<T>(HistorySavingArgs<T>? args, string? name = null) where T: struct
	{
		// Null arguments, for example after the user declined a confirmation, and a missing folder
		// queue nothing.
		if (args == null) return;
		if (!HasHistoryFolder) return;

		_dispatcher.Add(
			async (isLastOne, isLastInstanceOf) =>
				await IOSaveCoreAndToolStatesAsync(args, isLastOne, isLastInstanceOf),
			name);
	}

	private async Task<HistorySavingArgs<T2>?> GetArgsAsync<T1,T2>(
		ETools toolId,
		string itemDescription,
		T1? textData,
		IList<T2>? binaryData,
		string? paramData,
		bool saveCoreState,
		bool warnOfUpgrade = false) where T2: struct
	{
		// Collects everything a tool save needs, may ask the user about discarding future items,
		// and returns null whenever the save must not happen.
		if (!HasHistoryFolder) return null;

		// Tool state is saved without a snapshot; Item1 is the core data, empty when no core state
		// was requested, and Item2 the state-machine data.
		var state = await Tools.Tools.SaveState(saveCoreState, false, false).WaitUntilFinishedAndGetResult();
		if (null == state) return null;

		var stepHistoryItem = FindCurrentHistoryItem(App.Current.MainViewModel.CurrentStep.Value);
		if (null == stepHistoryItem) return null;

		var nextStepInHistory = findNextHistoryItem(
			stepHistoryItem
				.Step);

		// Future items exist when a later step has an entry or when items follow the current one
		// in this step.
		if (nextStepInHistory is not null || CheckIfForwardStepsExist(stepHistoryItem.Step))
		{
			// With warnOfUpgrade, declining the confirmation cancels the save; accepting continues
			// without the delete dialog and without RewriteFuture.
			var mustRestore = warnOfUpgrade;
			if (mustRestore) mustRestore = !await MainViewModel.ConfirmationDialog(Resources.GetString("HistoryUpgradeTitle"), Resources.GetString("HistoryUpgradeDescription"), new DialogID(1));

			if (mustRestore)
			{
				return null;
			}

			if (!warnOfUpgrade)
			{
				// Declining the delete restores the current item so the scene matches the history
				// again, and the save is cancelled.
				if (!await MainViewModel.ConfirmationDialog(Resources.GetString("HistoryDeleteTitle"), Resources.GetString("HistoryDeleteDescription"), new DialogID(2)))
				{
					var tool = CurrentHistoryItem.Value;
					await StepSequence.Instance.RestoreAsync(tool.HistoryFileIndex, tool.IsStart, stepHistoryItem.Step);
					return null;
				}

				// Accepting lets every provider rewrite its future before the provider data is
				// captured.
				RewriteFuture();
			}
		}

		if (!await HasEnoughFreeSpace(HistoryFolder))
		{
			await informUserAboutErrorAndSwitchToDemo(
				Resources.GetString("HistoryDiskSpaceMessage"),
				Resources.GetString("HistoryDiskSpaceTitle"));
			return null;
		}

		// A string is used as is, any other object is JSON-serialized, and null stays null.
		var serialized = textData is not null ? textData as string ?? JsonConvert.SerializeObject(textData) : null;

		await SaveExpandsAsync();

		var args = new HistorySavingArgs<T2>(
			toolId,
			serialized,
			paramData,
			binaryData,
			state.Item1,
			stepHistoryItem,
			nextStepInHistory,
			itemDescription,
			null,
			state.Item2);
		// Renderer data is only available after this wait.
		await args.WaitUntilFinishedAsync();

		return args;
	}

	/// <summary>
	/// Add a history item that is serialized as JSON. Tools are identified by their <see cref="ToolViewModelBase"/>
	/// </summary>
	/// <param name="vm">A tool view model instance</param>
	/// <param name="itemDescription">A human readable description of the state that this history item restores</param>
	/// <param name="dict">A map of serialized additional parameters that bypass the tool parameter</param>
	/// <param name="saveCoreState">Whether the 3D data manager and state machine get stored</param>
	/// <param name="name">For debugging purposes only</param>
	public static async Task AddHistoryItemAsync(
		ToolViewModelBase vm,
		string itemDescription,
		Dictionary<string, object?>? dict = null,
		bool saveCoreState = true,
		string? name = null)
	{
		// The optional-parameters string travels as the text data and the full parameter set as
		// the parameter data; nothing is queued when GetArgsAsync returns null.
		if (ReturnIf()) return;

		App.Current.MainViewModel.CleanHistory(true);

		var instance = Instance;
		instance.QueueSaving(await instance.GetArgsAsync<string, bool>(
				vm.Id,
				itemDescription,
				vm.GetOptionalParametersString(dict),
				null,
				vm.SaveAllParameters(),
				saveCoreState),
			name);
	}

	/// <summary>
	/// Add a history item. Tools are identified by their <see cref="ToolViewModelBase"/>
	/// </summary>
	/// <param name="vm">A tool view model instance</param>
	/// <param name="itemDescription">A human readable description of the state that this history item restores</param>
	/// <param name="binaryData">Legacy support: a blackbox that can be used arbitrarily if not JSON format is a requirement for serialization.</param>
	/// <param name="dict">A map of serialized additional parameters that bypass the tool parameter</param>
	/// <param name="saveCoreState">Whether the 3D data manager and state machine get stored</param>
	/// <param name="name">For debugging purposes only</param>
	public static async Task AddHistoryItemAsync<T>(
		ToolViewModelBase vm,
		string itemDescription,
		IList<T> binaryData,
		Dictionary<string, object?>? dict = null,
		bool saveCoreState = true,
		string? name = null) where T: struct
	{
		// Same as the JSON overload, but the binary list is stored as the binary part of the
		// history zip.
		if (ReturnIf()) return;

		App.Current.MainViewModel.CleanHistory(true);

		var instance = Instance;
		instance.QueueSaving(await instance.GetArgsAsync(
				vm.Id,
				itemDescription,
				vm.GetOptionalParametersString(dict),
				binaryData,
				vm.SaveAllParameters(),
				saveCoreState),
			name);
	}

	public async Task SaveCoreStateAsync(
		Step step,
		bool takeSnapShot,
		bool isEntranceHistory,
		string? name = null)
	{
		// Saves a step's entrance: a new step entry with a start item whose file receives the core
		// state, optionally as a snapshot.
		if (ReturnIfInst()) return;

		App.Current.MainViewModel.CleanHistory(true);

		var state = await Tools.Tools.SaveState(true, takeSnapShot, true).WaitUntilFinishedAndGetResult();

		if (null == state) return;

		// A step that is already in History yields null, and nothing is saved.
		var toolItem = AddStepItemToHistory(step);
		if (toolItem == null) return;

		toolItem.IsSnapShot = takeSnapShot;

		var tId = GetIDOf(step);
		Dictionary<string,object?> dict = new ();
		// Marks the saved parameters as coming from an entrance save.
		if(isEntranceHistory) dict.Add("entrancehistory", "yes");
		var paramString = step.MainVM?.GetOptionalParametersString(dict) ?? string.Empty;
		
		
		await SaveExpandsAsync();
		// No step entry is passed, so the queued job writes into the start item's index without
		// pruning or adding another item.
		HistorySavingArgs<bool> args = new(
				tId,
				paramString,
				null,
				null,
				state.Item1,
				null,
				null,
				null,
				toolItem,
				state.Item2);
		await args.WaitUntilFinishedAsync();

		QueueSaving(args, name);
	}

	private static async Task SaveExpandsAsync()
	{
		// Every expand tab saves its settings before the history data is captured.
		var expands = (await App.Current.MainViewModel.AvailableTabs.Result.ToListAsync()).OfType<ExpandTabVM>();
		foreach (var expand in expands)
		{
			expand.Expand.Value.SaveSettings();
		}
	}
	private async Task IOSaveCoreAndToolStatesAsync<T>(
		HistorySavingArgs<T> args,
		Func<bool> isLastOne,
		Func<bool> isLastInstanceOf) where T: struct
	{
		// Runs inside a critical region and does nothing unless isLastInstanceOf returns true.
		using (new CriticalRegion())
		{
			try
			{
				if (isLastInstanceOf())
				{
					int index;
					// For a tool save the future is pruned, the step is capped and only then the
					// new item is added, so it is not counted by ReduceHistoryToMaxAsync nor
					// removed as future.
					if(null != args.StepHistoryItem)
					{
						var id = ToolHistoryItem.CreateTimeStamp();
					
						// CleanFutureForStepAsync first!
						await CleanFutureForStepAsync(args.StepHistoryItem.Step);
						// CleanFutureForStepAsync goes first because it deletes relative to
						// CurrentHistoryItem, which is replaced by the new item below.
						await CleanAllFutureInclAsync(args.NextStepInHistory);
						StepSequence.Instance.UpdateBreadCrumb(args.StepHistoryItem.Step);
						await ReduceHistoryToMaxAsync(args.StepHistoryItem);
						var step = AddToolItem(args.StepHistoryItem, args.ItemDescription, id); // IO: Add an history item for the current operation!
						CurrentHistoryItem.Set(step);

						index = step.HistoryFileIndex;
					}
					else
					{
						// For an entrance save the start item created by SaveCoreStateAsync
						// already owns the index.
						index = args.ToolHistoryItem!.HistoryFileIndex;
					}


					var hd = new DataStorage.PackedHistoryData<HistoryInteraction>(
					new HistoryInteraction(args.ID)
					{
						Data = args.TextData,
						ParametersData = args.ParamData
					},
					DataStorage.SaveBinary(args.BinaryData),
					args.CoreData,
					args.SMData,
					args.ProvidersData,
					args.RenderersData);

					// Core data decides the suffix, which later core searches and
					// CheckToolFileAsync depend on.
					await DataStorage.ZipHistoryDataAsync(
						hd, 
						HistoryFolder, 
						GetHistoryFileName(index, args.CoreData.Length != 0 ? CoreSuffix : ToolSuffix));

					// The list JSON and the screenshots are written only by the last queued job.
					if (isLastOne())
					{
						await IOSaveHistoryAsync();
						await SaveScreenshotAsync();
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and rethrown to the dispatcher.
				RunningLog.Instance.WriteLine(
					"*** {0} *** Encountered an exception: {1}",
					nameof(IOSaveCoreAndToolStatesAsync),
					ex);
				throw;
			}
		}
	}

	private Dictionary<string, string>? SerializeHistoryProviders()
	{
		Dictionary<string, string> result;
		lock (_historyProviders)
		{
			// Returns null when no provider is registered.
			var state = _historyProviders.Any();
			if (!state) return null;

			result = new();
			foreach (var provider in _historyProviders)
			{
				result.Add(provider.ID(), provider.Serialize());
			}
		}

		return result;
	}

	public async Task IOSaveHistoryAsync()
	{
		// Nothing is written with history disabled or no folder open; the breadcrumb of the
		// current step is updated first.
		if (!FeatureManager.HistoryFeature.Value) return;
		if (!HasHistoryFolder) return;

		StepSequence.Instance.UpdateBreadCrumb(StepSequence.Instance.CurrentStep);

		using (await _jsonSaveLock.LockAsync())
		{
			try
			{
				// Writes the version, all entries, DataManager state and the display name;
				// failures are logged and not rethrown.
				await DataStorage.SerializeJsonDataAsync(
					HistoryFolder,
					Resources.GetString("HistoryDataFileName"),
					new HistoryList(HistoryMigrator.CURRENT_VERSION)
					{
						HistoryObjects = SerializeHistory(),
						Data = DataManager.Instance.SaveState(),
						Name = Resources.CurrentHistoryDisplayName.Value
					},
					true);
			}
			catch (Exception ex)
			{
				RunningLog.Instance.LogException(ex);
			}
		}
	}

	private async Task SaveStepSequenceAsync(XMLModule sequence)
	{
		// Writes the step sequence module as XML into the history folder when history is enabled
		// and a folder is open.
		if (!FeatureManager.HistoryFeature.Value) return;

		if (!HasHistoryFolder) return;

		await DataStorage.SerializeXMLData(
			HistoryFolder,
			Resources.GetString("HistoryStepSequenceXmlFile"),
			sequence);
	}

	public async Task<bool> SaveScreenshotAsync()
	{
		// Without a folder it reports success; otherwise the same thumbnail is requested for the
		// project folder and the history folder, and the result of saving both is returned.
		if (HistoryFolder == null) return true;

		var screenshotSettings = new D3DApp.ScreenshotSettings
		{
			FileName    = Constants.DEFAULT_THUMBNAIL_FILE,
			Destination = DataStorage.ProjectFolder.Value,
			Fast        = true
		};

		var historyScreenshotSettings = new D3DApp.ScreenshotSettings
		{
			FileName    = Constants.DEFAULT_THUMBNAIL_FILE,
			Destination = HistoryFolder,
			Fast        = true
		};


		var target = App.Current.D3DMain;
		target.RequestScreenshot(screenshotSettings);
		target.RequestScreenshot(historyScreenshotSettings);
		return await target.SaveScreenshotsAsync();
	}
	#endregion
	}
}
