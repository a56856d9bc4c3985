/*
 * Prepares a print-studio scene from a finished export and hands it either to the in-app printing
 * mode or to an external CAM application. StartPrintingAsync first resolves the output folder, the
 * project file and the project folder. It then either reuses the scene folder and start file
 * cached by an earlier call, or builds new ones. A build copies each exported mesh into a working
 * folder with a merged side-info cache file, writes the step sequence, the zipped core state and
 * the history list, and creates a start file in the project folder. A later call with lastConfig
 * reuses the cached pair in _lastSceneFolder and _lastStartFile instead of rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;

using OxyPlot.Series;
using SkiaSharp;
using CommunityToolkit.WinUI;
using Windows.Foundation;
using Microsoft.UI.Dispatching;
using Microsoft.Windows.AppLifecycle;
using Microsoft.UI.Xaml.Media;
using System.Security.Cryptography;

using Dental.CAD.History;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.CAD.Tools;
using Dental.CAD.XMLUtils;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.XMLUtils;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Logic;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.ViewModels
{
    public partial class BalticExportViewModel:ExportViewModelBase
    {
        /* ---------- SUB BALTIC / OTHER ACT ---------- */

        public async Task StartPrintingAsync(Dental.CAD.Tools.Tools.ExportContext ctx, Dental.Utils.MVVM.AsyncButtonHelper helper, bool launchCAM, bool lastConfig)
        {
            // The target mode sets the history directory name, the step sequence loaded from XML,
            // the start file's extension (the lowercased enum name) and the mode switched to for
            // internal printing.
            var targetMode = EAppMode.PRS;
            // The raw project folder takes priority, and the projects folder is awaited only when
            // it is null. Later code uses only this folder's Name, as the start file's base name.
            var targetFolder = DataStorage.GetRawProjectFolder() ?? await DataStorage.GetProjectsFolder();
            if (targetFolder == null)
            {
                helper.State.Set(EState.Error);
                helper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback6"));
                return;
            }
            // Each precondition check before the try block reports the generic broken-export
            // message and returns without touching the cached last export.
            var prjFile = App.Current.ProjectFile.Value;
            if (prjFile == null)
            {
                helper.State.Set(EState.Error);
                helper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback6"));
                return;
            }

            var projName = ProjectName.Value;
            var projFolder = DataStorage.ProjectFolder.Value;
            if (projFolder == null)
            {
                helper.State.Set(EState.Error);
                helper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback6"));
                return;
            }
            // success stays false on every return inside the try and on any exception before the
            // launch stage, and the finally block keys off it.
            bool success = false;
            // Declared outside the try so that the finally block can delete the scene folder on
            // failure.
            LTSFolder? newFolder = null;
            try
            {
                LTSFile? startFile = null;
                // On the reuse path nothing is written and the helper state is not changed here.
                // The folder and file cached by the last completed build are launched again.
                if (lastConfig)
                {
                    newFolder = this._lastSceneFolder;
                    startFile = this._lastStartFile;
                }
                else
                {
                    // OpenIfExists lets repeated exports share one history directory per mode, and
                    // GenerateNewSceneFolderAsync supplies this export's own folder inside it.
                    var historyFolder = await projFolder.CreateFolderAsync(Resources.CustomHistoryDir(targetMode), CreationCollisionOption.OpenIfExists);
                    if (historyFolder == null)
                    {
                        helper.State.Set(EState.Error);
                        helper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback6"));
                        return;
                    }
                    newFolder = await HistorySelectionModel.GenerateNewSceneFolderAsync(historyFolder);
                    var workingFolder = await newFolder.CreateFolderAsync(Resources.GetStringOrDefault("WorkingFolder", "Working Folder"));
                    // A bare return here still counts as failure: the finally block reports the
                    // error and deletes newFolder.
                    if (workingFolder == null)
                        return;
                    string constrInfoCfgExt = Constants.CONSTRUCTION_INFO_FILEEXTENSION;
                    var dstFolderData = ctx.DstFolder;
                    if (dstFolderData == null)
                        return;
                    // Only the first construction-info file found in the export destination is
                    // used as the side-info source for every exported file.
                    var cachedFile = (await dstFolderData.GetFilesAsync($"*{constrInfoCfgExt}"))?.FirstOrDefault();
                    if (cachedFile == null)
                        return;
                    var cacheExt = Constants.PRECOMPUTED_EXTENSION;
                    // Paths that cannot be opened are skipped. A failed copy or a failed
                    // cache-file creation aborts the whole build.
                    foreach (var item in ctx.ExportedFiles)
                    {
                        var name = Legacy.GetFileName(item);
                        var src = await LTSFile.TryGetFileFromPathAsync(item);
                        if (src == null)
                            continue;
                        var cachedLoaded = await PrintStudioItem.LoadSideInfoAsync(src, [cachedFile], name, src.UtcDateTime);
                        var cached = new PrintStudioItem.CacheData();
                        // Parts Item5 and Item6 of the loaded result are merged into one fresh
                        // CacheData, which is what gets written beside the copy.
                        cached.Merge(cachedLoaded.Item5);
                        cached.Merge(cachedLoaded.Item6);
                        // GenerateUniqueName can give the copy a new name on a collision, so the
                        // cache file is named from stlCopy.Name rather than name. The cache then
                        // always matches the mesh it describes.
                        var stlCopy = await src.CopyAsync(workingFolder, name, NameCollisionOption.GenerateUniqueName);
                        if (stlCopy == null)
                            return;
                        var cacheFile = await workingFolder.CreateFileAsync($"{stlCopy.Name}{cacheExt}", CreationCollisionOption.ReplaceExisting);
                        if (cacheFile == null)
                            return;
                        await DataStorage.WriteFileAsync(cacheFile, cached.Write());
                    }
                    var prSt = App.Current.ProjectFile.Value;
                    var printStudio = PrintStudioCore.Instance;
                    // PrintStudio is put into preselected mode and linked to the current project,
                    // falling back to Guid.Empty when there is no project file. This happens
                    // before the setup tool runs and its presets are saved.
                    printStudio.PreselectedEntities.Set(true);
                    printStudio.ParentProjectID.Set(prSt?.Id.Value ?? Guid.Empty);
                    await SetupControl.ExecuteAsync();
                    await SetupControl.SavePresetsAsync();
                    // The scene folder is filled with three history artefacts: the step sequence
                    // XML for the target mode, the zipped core state as history file 1, and the
                    // JSON history list.
                    await DataStorage.SerializeXMLData(newFolder, Resources.GetString("HistoryStepSequenceXmlFile"), XMLModuleReader.LoadFromXml<Int32>(targetMode));
                    // The augmented parameter string becomes the PSSetup interaction's Data, and
                    // the serialized PrintStudio state is packed under its ID.
                    var augmentedParams = new Dictionary<string, Object?> { { "entrancehistory", "yes" } };
                    var parametersData = new DataStorage.PackedHistoryData<HistoryInteraction>(new(ETools.PSSetup) { Data = AugmentOptionalParametersString(augmentedParams) }, //PS checks whether this key was passed with value "yes", otherwise step by step history won't take the last step into account
                                                null, Tools.Tools.GetEmptyState(), StateMachine.Instance.GetEmpty(),
                                                new() { { printStudio.ID(), printStudio.Serialize() } }, null);
                    await DataStorage.ZipHistoryDataAsync(parametersData, newFolder, HistoryManager.GetHistoryFileName(1, "CoreState"));
                    // The history list has two entries. The Setup step points at file index 0, and
                    // the finishing item points at index 1, the index the core state was just
                    // zipped under. Both are stamped with the current UTC time.
                    await DataStorage.SerializeJsonDataAsync(newFolder, Resources.GetString("HistoryDataFileName"),
                                new HistoryList(Dental.CAD.History.Migration.HistoryMigrator.CURRENT_VERSION)
                                {
                                    HistoryObjects = [new HistoryObject { StepDisplayInformation = "PSSetup", BreadcrumbDisplayInformation = "PSSetup", isStep = true, Title = "Setup", Id=null, FileIndex=0, IsSnapShot=false, TimestampUTC=DateTime.UtcNow }, new HistoryObject(){ Id = ToolHistoryItem.CreateTimeStamp(), FileIndex=1, BreadcrumbDisplayInformation = "PSSetup", StepDisplayInformation = "PSSetup", isStep = false, Title = "HistoryItem_PSSetup_Finish", TimestampUTC=DateTime.UtcNow, IsSnapShot=false }],
                                    Data = DataManager.Instance.SaveState(),
                                    Name = projName
                                },true);
                    //Configure PrintStudio for exporting : PrinterShortName must be null
                    printStudio.PreselectedEntities.Set(false);
                    // These resets run after the state was serialized, so the saved scene keeps
                    // the preselected configuration while the live PrintStudio is cleared.
                    await printStudio.PrinterShortName.SetAsync(null);
                    printStudio.PrintingMaterialShortName.Set(null);
                    printStudio.PrintingMaterialID.Set(0);
                    printStudio.SelectedProfileID.Set(0);
                    printStudio.Parameters.Clear();

                    helper.State.Set(EState.InProgress);
                    helper.Message.Set(Resources.GetString("WizardContent_ExportFeedback"));

                    // For example, an output folder named Case12 yields Case12.prs in the project
                    // folder. ReplaceExisting overwrites a start file left by an earlier export.
                    startFile = await projFolder.CreateFileAsync($"{targetFolder.Name}.{targetMode.ToString().ToLower()}", CreationCollisionOption.ReplaceExisting);
                    // The pair is cached only after every build step has completed, so the
                    // lastConfig path never picks up a half-written scene.
                    this._lastSceneFolder = newFolder;
                    this._lastStartFile = startFile;
                }
                // success is set before launching, so failures below report their own message and
                // never delete the scene folder. Exceptions there still propagate.
                success = true;
                if (launchCAM)
                {
                    // The six export configurations of both jaws go into a set, so duplicates
                    // collapse. Skip entries and empty GUIDs are then removed, leaving only real
                    // targets.
                    var camSet = new HashSet<Guid> { ctx.U.ExportCfg1, ctx.L.ExportCfg1, ctx.U.ExportCfg2, ctx.L.ExportCfg2, ctx.U.ExportCfg3, ctx.L.ExportCfg3 };
                    camSet.Remove(ToSkip);
                    camSet.Remove(Guid.Empty);
                    camSet.Remove(default(Guid));
                    // Internal printing wins whenever any configuration selects it, even if other
                    // configurations name an external CAM. The step sequence advances, then the
                    // app switches to the target mode with the project file and scene folder.
                    if (camSet.Contains(ToInternalPrinting))
                    {
                        //we don't want to get human involved
                        await StepSequence.Instance.GotoNextStepAsync();
                        await App.Current.SwitchModeToAsync(targetMode, prjFile, newFolder);
                    }
                    else
                    {
                        if (startFile != null)
                        {
                            // The upper jaw's CAM application is preferred, with the lower jaw's
                            // as the fallback. If neither is found, camStr is null and is passed
                            // to the install check as is.
                            var camApp = GetCAM(ctx.U) ?? GetCAM(ctx.L);
                            var camStr = camApp?.PackageName;
                            if (await Dental.Utils.Core.StoreActivator.Instance.IsInstalledAsync(camStr))
                            {
                                // The start file is handed to the external application with the
                                // Open verb. A package that is not installed and a failed
                                // activation both report the same message.
                                if (!await Dental.Utils.Core.StoreActivator.Instance.ActivateAsync(camStr, startFile, "Open"))
                                {
                                    helper.State.Set(EState.Error);
                                    helper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback7"));
                                }
                            }
                            else{
                                helper.State.Set(EState.Error);
                                helper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback7"));
                            }
                        }
                    }
                }
            }
            finally
            {
                // This runs on every early return inside the try and on exceptions before the
                // launch stage. The cached export is cleared, the generic error replaces any
                // message set earlier, and a scene folder, if one was assigned, is permanently
                // deleted.
                if (!success)
                {
                    this.ResetLastExport();
                    helper.State.Set(EState.Error);
                    helper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback6"));
                    if (newFolder != null)
                    {
                        //delete the scene folder, something went wrong
                        await newFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                }
            }
        }
    }
}
