/*
 * Brings a saved history folder up to the current layout. The source folder is copied into a
 * destination folder, backup files are dropped from the copy, and staged rewrites then run in
 * order: V0 to V1, V1 to V2, then V2 or V3 to V4. Each stage reads the version from disk again, so
 * a folder at an older version passes through every later stage. A stage runs only while the
 * earlier ones succeeded. Every read and write after the copy goes to the destination folder.
 */
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils;
using Newtonsoft.Json;
using Dental.VisLib.XMLUtils;
using Dental.Utils.History;
using System.Collections.Generic;
using System;
using System.Text;
using static Dental.VisLib.Core.Tools;
using Dental.VisLib.Core;
using Core3D_WinRT;
using Dental.Utils.MVVM;

namespace Dental.CAD.History.Migration
{
	//*****************************************************************
	/// <summary>
	/// Migrates serialized data from older version 
	/// </summary>
	public class HistoryMigrator
	{
		/// <summary>
		/// Version that history reaches once Migrate has run all stages; Migrate itself compares
		/// against literal numbers, not this field.
		/// </summary>
		public static int CURRENT_VERSION = 4;

		#region OldV0
		// V0
		private static string HistoryObjectListFilePath_V0 = "BDS.History..undo";
		/// <summary>
		/// Step-sequence undo file of V0; the V0 to V1 stage deletes it and writes the module as
		/// XML under the name below instead.
		/// </summary>
		private static string HistoryXMLModuleUndoFilePath_V0 = "BDS.StepSequence..undo";
		/// <summary>
		/// Data manager file; its name stays the same in later versions and only its JSON shape
		/// changes, a bare string in V0 and a wrapped object from V1.
		/// </summary>
		private static string HistoryDataManagerFilePath_V0 = "BDS.History.DataManager.undo";
		private static string HistoryXMLModuleXmlFilePath_V0 = "BDS.StepSequence.xml";
		/// <summary>
		/// Name ending that marks per-tool interaction files among the .undo files.
		/// </summary>
		private static string HistoryInteractionSuffix_V0 = "ToolState..undo";
		// Pre V0 helper class
		private class HistoryInteractionV0
		{
			/// <summary>
			/// Shape of a V0 interaction file, used only to read such files; Data moves into a
			/// version 1 HistoryInteraction and Settings is dropped.
			/// </summary>
			public ETools ToolId { get; set; }
			public string Data { get; set; }	// toolState
			public string Settings { get; set; }    // unused
		}
		#endregion  OldV0

		#region Common


		/// <summary>
		/// Reads the file as a bare JSON list of HistoryObject, which is the V0 layout; a non-null
		/// result means the file has that shape and the V0 stage can run.
		/// </summary>
		public static async Task<bool> CanMigrateHistory(LTSFolder folder, string filePath)
		{
			List<HistoryObject> result = await DataStorage.DeserializeJsonData<List<HistoryObject>>(folder, filePath, true);
			return result != null;
		}

		//*****************************************************************
		/// <returns>true if migration successful</returns>
		public static async Task<bool> Migrate(LTSFolder sourceFolder, LTSFolder dFolder, XMLModule module, EAppMode appMode)
		{
			// Starts true so that each stage runs only while all earlier stages succeeded.
			bool result = true;
			await CopyFolderAndRemoveBackupFiles(sourceFolder, dFolder);

			// Undo file name for the history of this app mode, built from the UndoFileFormat
			// resource.
			string file = string.Format(Resources.GetString("UndoFileFormat"), appMode, "History", "");
			HistoryList data = await DataStorage.DeserializeJsonData<HistoryList>(dFolder, file, true);
			// A V0 file holds a bare list, so data is null and the list form is checked; with a
			// missing or unreadable file, the stage is skipped.
			if (data?.Version < 1 || (data == null && await CanMigrateHistory(dFolder, file)))
				result = await Migration_V0_to_V1(module, result, dFolder);

			if (result)
            {
				// Read again because the V0 stage rewrote the file; a null result here, from a
				// missing or unreadable file, makes the comparison false and skips the stage.
				data = await DataStorage.DeserializeJsonData<HistoryList>(dFolder, file, true);
				if (data?.Version < 2)
					result = await Migration_V1_to_V2(data, module, result, dFolder, appMode);
			}

			if (result)
			{
				// The V4 stage reads a different file, named by the HistoryDataFileName resource,
				// and writes its result back under that name.
				file = Resources.GetString("HistoryDataFileName");
				data = await DataStorage.DeserializeJsonData<HistoryList>(dFolder, file, true);
				if (data?.Version < 4)
					result = await Migration_V2V3_to_V4(data, dFolder);
			}


			return result;
		}


		/// <summary>
		/// Runs the four V0 to V1 rewrites in order; &amp;&amp; stops at the first one that returns
		/// false, and the rest are not attempted.
		/// </summary>
		private static async Task<bool> Migration_V0_to_V1(XMLModule module, bool result, LTSFolder dFolder)
		{
			result = result && await UpdateHistoryListOfStepsFrom_V0_to_V1(dFolder);
			result = result && await UpdateBalticConfigurationFrom_V0_to_V1(dFolder, module);
			result = result && await UpdateHistoryInteractionFilesFrom_V0_to_V1(dFolder);
			result = result && await UpdateDataManagerFrom_V0_to_V1(dFolder);
			return result;
		}

		private static async Task<bool> UpdateHistoryListOfStepsFrom_V0_to_V1(LTSFolder dFolder)
		{
			// A V0 list is a bare JSON array; it is wrapped in a version 1 HistoryList and written
			// back under the same name, and a missing file fails the stage.
			List<HistoryObject> listOfOBjects = await DataStorage.DeserializeJsonData<List<HistoryObject>>(dFolder, HistoryObjectListFilePath_V0, true);

			if (listOfOBjects == null)
				return false;

			HistoryList list = new HistoryList(1) { HistoryObjects = listOfOBjects };
			await DataStorage.SerializeJsonDataAsync(dFolder, HistoryObjectListFilePath_V0, list, true);

			return true;
		}

		private static async Task<bool> UpdateBalticConfigurationFrom_V0_to_V1(LTSFolder dFolder, XMLModule module)
		{
			// Removes the V0 undo copy of the step sequence and stores the module passed to
			// Migrate as UTF-8 XML in its place; it reports true whenever nothing throws.
			LTSFile toDelete = await dFolder.GetFileAsync(HistoryXMLModuleUndoFilePath_V0);
			await toDelete.DeleteAsync();

			await DataStorage.SerializeXMLData(dFolder, HistoryXMLModuleXmlFilePath_V0, module, Dental.Utils.UnicodeEncoding.Utf8);

			return true;
		}

		private static async Task<bool> UpdateHistoryInteractionFilesFrom_V0_to_V1(LTSFolder folder)
		{
			// Only top-level .undo files are scanned, and of these only interaction files are
			// rewritten.
			List<LTSFile> toUpdate = await folder.GetFilesAsync(FolderDepth.Shallow, extensions: ".undo");
			bool result = true; // returns true if all files were successfully updated
			foreach (LTSFile item in toUpdate)
			{
				if (!item.Name.EndsWith(HistoryInteractionSuffix_V0)) 
					continue;

				byte[] bTmp = await DataStorage.LoadBytes(folder, item.Name);
				if (bTmp == null)
				{
					// An unreadable file marks the stage as failed, but the loop goes on, so the
					// remaining files are still converted.
					result = false;
					continue;
				}
				
				var strTmp = Encoding.UTF8.GetString(bTmp);
				HistoryInteractionV0 temp = JsonConvert.DeserializeObject<HistoryInteractionV0>(strTmp);
				HistoryInteraction updated = new HistoryInteraction(temp.ToolId, 1) { Data = temp.Data };
				
				await DataStorage.SerializeJsonDataAsync(folder, item.Name, updated, true);
			}

			return result;
		}

		private static async Task<bool> UpdateDataManagerFrom_V0_to_V1(LTSFolder folder)
		{
			// In V0 the data manager file held a bare JSON string, which becomes the Data of a
			// version 1 object.
			string hmData = await DataStorage.DeserializeJsonData<string>(folder, HistoryDataManagerFilePath_V0, true);
			if (hmData == null)
				return false;

			HistoryDataManagerObject hmUpdate = new HistoryDataManagerObject(1) { Data = hmData };
			await DataStorage.SerializeJsonDataAsync(folder, HistoryDataManagerFilePath_V0, hmUpdate, true);
			return true;
		}
		#endregion  V0

		#region V1

		/// <summary>
		/// Snapshot creation runs first and works on the list read in Migrate; the list rewrite
		/// after it removes the steps whose states it merges.
		/// </summary>
		private static async Task<bool> Migration_V1_to_V2(HistoryList hList, XMLModule module, bool result, LTSFolder dFolder, EAppMode appMode)
		{
			result = result && await CreateCoreSnapshotForDeletedSteps(hList, dFolder, appMode);
			result = result && await UpdateHistoryListOfStepsFrom_V1_to_V2(dFolder);
			result = result && await UpdateBalticConfigurationFrom_V1_to_V2(dFolder, module);
			result = result && await UpdateHistoryInteractionFilesFrom_V1_to_V2(dFolder);
			result = result && await UpdateDataManagerFrom_V1_to_V2(dFolder);
			return result;
		}

		// Labial & Raphe stores states for upper and lower jaw separately in undo files, 
		// step deletion afterwards removes correct items from the step-history.dat
		// (has all four steps - Labial and Raphe for both upper and lower jaw)
		// but the history-undo.dat files will remain in the v1 undo folder, 
		// causing the lower jaws states to not be loaded, screen and mouse events subsequent states to be void
		private static async Task<bool> CreateCoreSnapshotForDeletedSteps(HistoryList hList, LTSFolder dFolder, EAppMode appMode)
		{
			try
			{
				#region Upper
				// Find returns the first matching item; a missing start entry for either step, or
				// a null list, skips the upper-jaw merge.
				HistoryObject? startItemRapheUpper = hList?.HistoryObjects?.Find(h => h.StepDisplayInformation == "RapheMedianPlaneUpperJaw" && h.Id is not null && h.Id.Contains("Start"));
				HistoryObject? startItemLabialUpper = hList?.HistoryObjects?.Find(h => h.StepDisplayInformation == "LabialSurfaceLimitUpperJaw" && h.Id is not null && h.Id.Contains("Start"));
				if (startItemLabialUpper is not null && startItemRapheUpper is not null)
				{
					// coreState order is important
					await Init(true);
					// The labial start state is loaded, the raphe start state is applied on top,
					// and the result is saved over the labial key, so the labial start snapshot
					// also holds the raphe changes.
					var key1 = HistoryName(startItemLabialUpper);
					await LoadStateAsync(dFolder, appMode, key1);
					await LoadStateAsync(dFolder, appMode, HistoryName(startItemRapheUpper));
					await SaveStateAsync(dFolder, appMode, key1);
				}
				#endregion Upper

				#region Lower
				HistoryObject? startItemRapheLower = hList?.HistoryObjects?.Find(h => h.StepDisplayInformation == "RapheMedianPlaneLowerJaw" && h.Id is not null && h.Id.Contains("Start"));
				HistoryObject? startItemLabialLower = hList?.HistoryObjects?.Find(h => h.StepDisplayInformation == "LabialSurfaceLimitLowerJaw" && h.Id is not null && h.Id.Contains("Start"));
				HistoryObject? startItemCorrectionAreasUpper = hList?.HistoryObjects?.Find(h => h.StepDisplayInformation == "CorrectionAreasUpperJaw" && h.Id is not null && h.Id.Contains("Start"));
				// The lower labial and raphe start states are applied on top of the upper
				// correction-areas start state and saved under that step's key, which survives the
				// list rewrite.
				if (startItemCorrectionAreasUpper is not null && startItemLabialLower is not null && startItemRapheLower is not null)
				{
					// coreState order is important
					await Init(true);
					var key2 = HistoryName(startItemCorrectionAreasUpper);
					await LoadStateAsync(dFolder, appMode, key2);
					await LoadStateAsync(dFolder, appMode, HistoryName(startItemLabialLower));
					await LoadStateAsync(dFolder, appMode, HistoryName(startItemRapheLower));
					await SaveStateAsync(dFolder, appMode, key2);
				}
				#endregion Lower
			}
			catch (Exception ex)
			{
				// Any exception from loading or saving a state is logged and fails the V1 to V2
				// stage, so its later steps do not run.
				RunningLog.Instance.LogException(ex);
				return false;
			}

			return true;
		}

		private static string HistoryName(HistoryObject p)
		{
			// Builds the state key; for example, breadcrumb B and step LabialSurfaceLimitUpperJaw
			// give B.LabialSurfaceLimitUpperJaw_start_CoreState.
			return $"{p.BreadcrumbDisplayInformation + "." + p.StepDisplayInformation}_{"start"}_{"CoreState"}";
		}

		private static async Task LoadStateAsync(LTSFolder dFolder, EAppMode appMode, string key)
		{
			// A missing state file yields null and is skipped without error, leaving the current
			// core state as it was.
			byte[] state = await DataStorage.LoadBytes(dFolder, Resources.GetString("UndoFileFormat", appMode, key, string.Empty));
			if (state is not null)
			{
				// reconstructState runs through a DispatchedParallelTask and is awaited, so states
				// are applied one after another in call order.
				await new DispatchedParallelTask(t =>
				{
					t.FailTaskIf(API.reconstructState(state, false), nameof(API.reconstructState));
				}).WaitUntilFinished();
			}
		}

		private static async Task SaveStateAsync(LTSFolder dFolder, EAppMode appMode, string key)
		{
			byte[] state1 = await new DispatchedParallelTaskC<byte[]>(t =>
			{
				// On failure no result is set; the file below is written only for a non-null
				// result, so a failed save leaves the old state file in place.
				if (t.FailTaskIf(API.saveStateChanges(out byte[] _state, true), nameof(API.saveStateChanges)))
					return;

				t.SetTaskResult(_state);
			}).WaitUntilFinishedAndGetResult();

			if (state1 is not null)
				await DataStorage.SaveBinary(dFolder, Resources.GetString("UndoFileFormat", appMode, key, string.Empty), state1);
		}



		//*****************************************************************
		/// <summary>
		/// Updates data manager in version 2.
		/// For version 0 you can just deserialize string because every model was just an object.
		/// From v1+, every model will be an object.
		/// </summary>
		/// <param name="folder"></param>
		/// <returns></returns>
		private static async Task<bool> UpdateDataManagerFrom_V1_to_V2(LTSFolder folder)
		{
			// From V1 the data manager file is already an object, so only its version number
			// changes.
			HistoryDataManagerObject hmData = await DataStorage.DeserializeJsonData<HistoryDataManagerObject>(folder, HistoryDataManagerFilePath_V0, true);
			if (hmData == null)
				return false;
			hmData.Version = 2;

			await DataStorage.SerializeJsonDataAsync(folder, HistoryDataManagerFilePath_V0, hmData, true);
			return true;
		}

		/// <summary>
		/// Update and Serialize every HistoryInteraction object inside .undo file to latest version.
		/// </summary>
		private static async Task<bool> UpdateHistoryInteractionFilesFrom_V1_to_V2(LTSFolder folder)
		{
			List<LTSFile> toUpdate = await folder.GetFilesAsync(FolderDepth.Shallow, extensions: ".undo");
			bool result = true; // returns true if all files were successfully updated
			foreach (LTSFile item in toUpdate)
			{
				if (!item.Name.EndsWith(HistoryInteractionSuffix_V0)) 
					continue;

				// Interaction files are already in V1 shape here, so each is read as a
				// HistoryInteraction and only its version is raised.
				HistoryInteraction tempJason = await DataStorage.DeserializeJsonData<HistoryInteraction>(folder, item.Name, true);
				if (tempJason == null)
				{
					// A failed read marks the stage as failed, but other files are still updated.
					result = false;
					continue;
				}

				tempJason.Version = 2;
				await DataStorage.SerializeJsonDataAsync<HistoryInteraction>(folder, item.Name, tempJason, true);
			}

			return result;
		}

		/// <summary>
		/// Rewrites the BDS.StepSequence.xml module for version 2.
		/// </summary>
		private static async Task<bool> UpdateBalticConfigurationFrom_V1_to_V2(LTSFolder dFolder, XMLModule module)
		{
			// Replaces the XML written by the V0 stage with the module given to Migrate.
			LTSFile toDelete = await dFolder.GetFileAsync(HistoryXMLModuleXmlFilePath_V0);
			await toDelete.DeleteAsync();

			await DataStorage.SerializeXMLData(dFolder, HistoryXMLModuleXmlFilePath_V0, module, Dental.Utils.UnicodeEncoding.Utf8);

			return true;
		}
		#endregion V1

		private static async Task<bool> UpdateHistoryListOfStepsFrom_V1_to_V2(LTSFolder dFolder)
		{
			HistoryList listOfOBjects = await DataStorage.DeserializeJsonData<HistoryList>(dFolder, HistoryObjectListFilePath_V0, true);
			if (listOfOBjects == null)
				return false;

			// All entries of these three steps are removed, start entries included; their states
			// were merged earlier in this stage into the kept labial upper and correction-areas
			// upper starts.
			listOfOBjects.HistoryObjects.RemoveAll(p => p.StepDisplayInformation == "RapheMedianPlaneUpperJaw");
			listOfOBjects.HistoryObjects.RemoveAll(p => p.StepDisplayInformation == "RapheMedianPlaneLowerJaw");
			listOfOBjects.HistoryObjects.RemoveAll(p => p.StepDisplayInformation == "LabialSurfaceLimitLowerJaw");
			listOfOBjects.Version = 2;

			await DataStorage.SerializeJsonDataAsync(dFolder, HistoryObjectListFilePath_V0, listOfOBjects, true);
			return true;
		}

		//*****************************************************************
		/// <summary>
		/// Removes core state items from history for steps
		/// </summary>
		/// <param name="hList">History list</param>
		/// <param name="dFolder">History folder</param>
		private static async Task<bool> Migration_V2V3_to_V4(HistoryList hList, LTSFolder dFolder)
		{
			bool ok = true;

			// The new list starts empty at version 4 with Data and Name copied over, and items are
			// added to it one by one below.
			var migratedHistory = new HistoryList(4)
				{ Data = hList.Data, Name = hList.Name};

			foreach (var item in hList.HistoryObjects)
			{
				// Items with a FileIndex of zero or less have no core-state file to check and are
				// kept as they are.
				if (item.FileIndex > 0)
				{
                    try
                    {
						// For example, FileIndex 7 reads 7.CoreState from the history folder.
						var coreStateFileName = $"{item.FileIndex}.CoreState";
						DataStorage.PackedHistoryData<HistoryInteraction> data = await DataStorage
							.UnzipJsonDataAsync<HistoryInteraction>(dFolder, coreStateFileName, Array.Empty<IHistoryProvider>());

						// Only items whose core state belongs to the hole-repairing tool are dropped.
						if (data.CS != null && data.CS.ToolId == ETools.Repair)
						{
							// Skipping the Add drops this item from the migrated list.
							continue;
						}
					}
                    catch (Exception ex)
                    {
						// A file that fails to unzip or parse is logged, and the item is kept.
						RunningLog.Instance.WriteLine("{0}: Deserialization error at file index {1}: {2}",
							nameof(Migration_V2V3_to_V4), item.FileIndex, ex);
					}
				}


				migratedHistory.HistoryObjects.Add(item);
			}

			string newFile = Resources.GetString("HistoryDataFileName");
			try
			{
				// The result overwrites the HistoryDataFileName file it was read from.
				await DataStorage.SerializeJsonDataAsync(dFolder, newFile, migratedHistory, true);
			}
			catch (Exception ex)
			{
				// A write failure is logged and reported as false.
				ok = false;
				RunningLog.Instance.WriteLine("{0}: Serialization error for file '{1}' in folder '{2}': {3}",
					nameof(Migration_V2V3_to_V4), newFile, dFolder.Path, ex);
			}

			return ok;
		}


		//*****************************************************************
		/// <summary>
		/// Placeholder for migration
		/// </summary>
		private static async Task<bool> Migration_V2V3V4_to_V5(HistoryList hList, LTSFolder dFolder)
		{
			bool ok = true;

			// Sets version 5 on the given list itself and rewrites it under HistoryDataFileName
			// with no other change.
			hList.Version = 5;
			string newFile = Resources.GetString("HistoryDataFileName");
			try
			{
				await DataStorage.SerializeJsonDataAsync(dFolder, newFile, hList, true);
			}
			catch (Exception ex)
			{
				ok = false;
				RunningLog.Instance.WriteLine("{0}: Serialization error for file '{1}' in folder '{2}': {3}",
					nameof(Migration_V2V3V4_to_V5), newFile, dFolder.Path, ex);
			}

			return ok;
		}




		//*****************************************************************
		//*****************************************************************
		private static async Task CopyFolderAndRemoveBackupFiles(LTSFolder sourceFolder, LTSFolder dFolder)
		{
			// Copies into dFolder, then deletes the .bak files at its top level; files in
			// subfolders are left alone.
			await sourceFolder.FilteredCopyAsync(dFolder);

			List<LTSFile> toRemove = await dFolder.GetFilesAsync(FolderDepth.Shallow, extensions: ".bak");
			foreach (LTSFile item in toRemove)
				await item.DeleteAsync();
		}
	}
}
