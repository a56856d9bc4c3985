/*
 * Manages support-structure editing and the item files of the print studio. Support points and
 * curves are drawn in the `_preview` renderer. `SyncSS` copies them into each platform's
 * `UsedPoints` and `UsedCurves` in mesh-local coordinates and raises the overhang and stability
 * flags. The two deactivate methods end an editing session by clearing the editing mode and
 * swapping the saved `_viewNormal` back into the global view. Ending the support-structure session
 * also releases the renderer, and it runs `SyncSS` before that release. Import, delete and
 * validation code keeps the working, watched and storage folders matched to the items, side files
 * included.
 */
using System.Numerics;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Renderer;
using Dental.VisLib.UndoRedoProvider;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Dental.Utils.Core.UndoRedo;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Models;
using Dental.Utils.Popups;
using Dental.Utils.WorkTypes.Json;
using Vortice.Mathematics;
using Dental.Utils.WorkTypes;

#nullable enable

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioCore
    {
        #region EditableME-based code

        /// <summary>
        /// Does nothing when no preview renderer is active. The new curve takes the current curve
        /// preset and is attached to the first platform's mesh handle, or to null when there are no
        /// platforms.
        /// </summary>
        public async Task AddSupportCurveAsync(Vector3[] pts, bool closed)
        {
            var r = _preview;
            if (r == null) return;
            var info = CurvePresetToSet.Value;
            var c = await r.AddCurveAsync(pts, closed, info);
            await c.OnMeshAsync.SetAsync(Platforms.Source.FirstOrDefault()?.MeshHandle.Value, false, true, true);
        }

        public async Task DeactivateSupportStructuresAsync()
        {
            // The editing mode is cleared before any renderer state is torn down.
            await _target!.EditingMode.SetAsync(null, false, true, true);
            
            var r = _preview;
            if (r == null) return;
            // The contents-changed handlers are detached so that the cleanup below cannot trigger
            // them.
            r.BeforeContentsChanged -= BeforeContentsChanged;
            r.AfterContentsChanged -= AfterContentsChanged;
            // The shared undo/redo provider is emptied, taken off the main view model and stopped
            // from tracking. Its callbacks are cleared so nothing from this session stays
            // reachable through it.
            var urpInstance = EditableMeshRendererURP.Instance;
            urpInstance.CleanHistory();
            App.Current.MainViewModel.RemoveUndoRedoProvider(urpInstance);
            urpInstance.Track.Set(false, false, true, true);
            urpInstance.GetInfo = null;
            urpInstance.AddCurveAsync = null;
            urpInstance.AddPointAsync = null;
            // The final edits are synced into the platforms here, before
            // `SetPlatformPreviewRendererAsync(null)` releases the renderer.
            SyncSS(r);
            PrintStudioPlatform? anyPlatform = null;
            foreach (var pla in Platforms)
            {
                // `anyPlatform` keeps the first platform in iteration order. It is null when there
                // are none.
                anyPlatform ??= pla;
                await pla.RefreshToStyleAsync(true);
            }
            // The editing view is saved before `_viewNormal` is restored and cleared, so the next
            // editing session can return to it.
            _viewSupportStructuresEditing = _target!.GlobalView.Save();
            await SetPlatformPreviewRendererAsync(null);
            var view = _viewNormal;
            _viewNormal = null;
            _target!.GlobalView.LightRestore(view);
            await SetToCenterOverrideAsync(anyPlatform, null, null);
        }
        
        /// <summary>
        /// Same view swap as for support structures, but with no renderer to detach and no sync.
        /// </summary>
        public async Task DeactivateSupportPlatformsAsync()
        {
            await _target!.EditingMode.SetAsync(null, false, true, true);

            _viewSupportPlatformsEditing = _target!.GlobalView.Save();
            var view = _viewNormal;
            _viewNormal = null;
            _target!.GlobalView.LightRestore(view);
        }
        
        /// <summary>
        /// Does nothing when no preview renderer is active.
        /// </summary>
        public void SyncSS()
        {
            var r = _preview;
            if (r == null) return;
            SyncSS(r);
        }

        /// <summary>
        /// Rebuilds every platform's points and curves from the renderer, not incrementally. Only
        /// points listed under `PointsName` are used. Each platform takes only the points and
        /// curves that its `AcceptPoint` accepts.
        /// </summary>
        private void SyncSS(EditableMeshRenderer r)
        {
            var c = (from p in r.GetPointInfos(PointsName) select p).ToList();
            var l = r.GetCurveInfos();
            bool hasUnsupportedOverhangs = false;
            bool modifiedOverhangPointsSet = false;
            bool modifiedStabilityPointsSet = false;
            foreach (var pla in Platforms)
            {
                var cvl = pla.MeshBeforeSupports;
                // Renderer positions are in world space, so they are mapped into the mesh's local
                // frame with the inverse of its visible world matrix.
                var mW = cvl.VisibleWorld;
                var mVInv = mW.InvertM();
                // These snapshots are taken before `UsedPoints` is cleared, so the old and new
                // sets can be compared below.
                var uoA = pla.DisplayedOverhangs.ToList();
                var uoB = pla.UsedPoints.Where(p => !p.IsStability).ToArray();
                var uoC = pla.UsedPoints.Where(p => p.IsStability).ToArray();
                pla.UsedPoints.Clear();
                foreach (var i in from s in c where pla.AcceptPoint(s.Position) select new { s.Position, s.Info })
                {
                    pla.UsedPoints.Add(new(Vector3.Transform(i.Position, mVInv), Rectangular.Value, i.Info));
                }
                var uoD = pla.UsedPoints.ToArray();
                var uoE = pla.UsedPoints.Where(p => !p.IsStability).ToArray();
                var uoF = pla.UsedPoints.Where(p => p.IsStability).ToArray();
                // An overhang counts as unsupported when no new point has exactly its position.
                // Vector3 equality is exact, so a point moved by any amount leaves that overhang
                // unsupported.
                foreach (var p1 in uoA) if (uoD.All(p2 => p1 != p2.Position)) hasUnsupportedOverhangs = true;
                // A change is flagged when the counts differ. With equal counts, it is flagged
                // when some old point has no new point at the same position with the same preset,
                // ignoring case. For example, three old and three new overhang points, one of them
                // moved, sets the flag.
                if (uoB.Length != uoE.Length) modifiedOverhangPointsSet = true;
                else foreach (var p1 in uoB) if (!uoE.Any(p2 => p1.Position == p2.Position && string.Equals(p1.Preset, p2.Preset, StringComparison.OrdinalIgnoreCase))) modifiedOverhangPointsSet = true;
                if (uoC.Length != uoF.Length) modifiedStabilityPointsSet = true;
                else foreach (var p1 in uoC) if (!uoF.Any(p2 => p1.Position == p2.Position && string.Equals(p1.Preset, p2.Preset, StringComparison.OrdinalIgnoreCase))) modifiedStabilityPointsSet = true;
                pla.UsedCurves.Clear();
                // Curves with no points are skipped. A curve goes to the platform that accepts its
                // first point, and all of its points are transformed to local space.
                foreach (var a in l
                             .Where(c => c.Points.Any())
                             .Select(c => new { c, pt = c.Points.First() })
                             .Where(a => pla.AcceptPoint(a.pt))
                             .Select(a => a.c))
                {
                    pla.UsedCurves.Add(new(a.SamplingRate, a.Points.Select(s => Vector3.Transform(s, mVInv)),
                        a.Closed, a.Info));
                }
            }
            // `HasUnsupportedOverhangs` reflects only this run. The two modified flags are ORed
            // with their previous value, so once set they stay set until something else resets
            // them.
            HasUnsupportedOverhangs.Set(hasUnsupportedOverhangs, false, true, true);
            ModifiedOverhangPointsSet.Set(ModifiedOverhangPointsSet.Value || modifiedOverhangPointsSet, false, true, true);
            ModifiedStabilitiesPointsSet.Set(ModifiedStabilitiesPointsSet.Value || modifiedStabilityPointsSet, false, true, true);
        }

        /// <summary>
        /// Needs both a preview renderer and a selected item. The screen's Z axis is mapped into
        /// object space with `TransformNormal`, which ignores translation, and the result becomes
        /// the item's overridden insertion direction.
        /// </summary>
        public async Task DeriveInsertionDirectionAsync()
        {
            var r = _preview;
            if (r == null) return;
            var pi = SelectedItem.Value;
            if (pi == null) return;
            Vector3 v = Vector3.UnitZ;
            Matrix4x4 m = r.ExtFromScreenToObject;
            v = Vector3.TransformNormal(v, m);
            pi.OverriddenInsertionDirection.Set(v, false, true, true);
            await AfterSettingInsertionDirectionAsync(pi, r);
        }

        /// <summary>
        /// Clears the renderer and resets the direction factor. It then recomputes segmentation and
        /// connector detection for the new direction, and only after that hands the item back to
        /// the renderer.
        /// </summary>
        private async Task AfterSettingInsertionDirectionAsync(PrintStudioItem pi, EditableMeshRenderer r)
        {
            await r.ClearDataAsync();
            pi.InsertionDirectionFactor.Set(false, false, true, true);
            await pi.ComputeSegmentationAsync(true);
            await AutoDetectConnectorPointAsync(pi, true);
            await SetItemPreviewRendererAsync(r);
        }

        /// <summary>
        /// Re-discovers the external files of every item on every platform, one item at a time.
        /// </summary>
        public async Task RefreshItemsDataAsync()
        {
            foreach (var pla in Platforms)
            {
                foreach (var pi in pla.EnumItems(false))
                {
                    await pi.DiscoverExtFilesAsync(false);
                }
            }
        }
        
        /// <summary>
        /// Resets the printer name, removes all platforms, clears the parameters, and resets the
        /// layout and history flags.
        /// </summary>
        public async Task ClearAsync()
        {
            await PrinterShortName.SetAsync(null, false, true, true);
            await Platforms.UIRemoveAllAsync((pla, _, _) => true, true);
            Parameters.Clear();
            LayoutCreated.Set(false, false, true, true);
            HistoryVersion.Set(null, false, true, true);
        }

        #endregion

        /// <summary>
        /// Runs inside `InSafeSectionAsync`. The optional `matrices`, `materials` and
        /// `materialColors` lists are read by file index, so each must have an entry for every
        /// position in `files`.
        /// </summary>
        public async Task AddFilesAsync(IList<LTSFile> files, Func<PrintStudioItem, Task> itemResponseAsync,
            Func<List<PrintStudioItem>, Task> responseAsync, IList<Matrix4x4>? matrices = null,
            IList<string>? materials = null, IList<string>? materialColors = null)
        {
            await InSafeSectionAsync(async () =>
            {
                var exts = GeometryManager.EnumSupportedExtensions().ToArray();
                List<PrintStudioItem> newItems = new();
                using (var progress = new ProgressRegion(files.Count))
                {
                    // Files are imported into the working folder when `AfterImport` is set and
                    // into the watched folder otherwise.
                    var wf = AfterImport.Value ? await PrintStudioStatics.GetWorkingFolderAsync() : await PrintStudioStatics.GetWatchedFolderAsync();
                    var wfp = DataStorage.MakeFolderPath(wf!.Path);
                    int idx = 0;
                    foreach (var globalF in files)
                    {
                        // An unsupported file is skipped, but `idx` still advances so the
                        // index-based lists stay aligned with `files`.
                        if (exts.All(ext => !globalF.Path.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
                        {
                            idx++;
                            progress.Increment();
                            continue;
                        }
                        var localF = globalF;
                        // Whether a file is already in the target folder is tested by a
                        // case-insensitive substring match on the folder path.
                        bool mustCopy = !localF.Path.Contains(wfp, StringComparison.OrdinalIgnoreCase);
                        LTSFile ltsf;
                        if (mustCopy)
                        {
                            var globalFN = await wf.GetUniqueFileNameAsync(Constants.USER_IMPORTED_PREFIX + globalF.Name);
                            // The change is registered as ignored before the copy is made.
                            IgnoreChange(Legacy.CombinePaths(wf, globalFN), EFileChange.Moved | EFileChange.Renamed | EFileChange.Added);
                            localF = await globalF.CopyAsync(wf, globalFN, NameCollisionOption.ReplaceExisting);
                            ltsf = localF!;
                            var parentF = await globalF.GetParentAsync();
                            var filesF = await parentF.GetFilesAsync();
                            // Side info is read from the original file's folder, because the copy
                            // in the target folder has no side files yet.
                            var (_, _, _, _, ciData, pcData) = await PrintStudioItem.LoadSideInfoAsync(globalF, filesF, globalF.Name);
                            PrintStudioItem.CacheData mainData = new PrintStudioItem.CacheData();
                            // The given material and color come first, then the side data from
                            // `ciData` and then from `pcData` is merged in.
                            if (materials != null) mainData.Material = materials[idx];
                            if (materialColors != null) mainData.ToothColor = materialColors[idx];
                            mainData.Merge(ciData);
                            mainData.Merge(pcData);
                            if (matrices != null)
                            {
                                var m = matrices[idx];
                                // A given matrix is kept unless it is the identity and the side
                                // data already supplied one. For example, an identity matrix with
                                // `pcData` carrying M keeps the matrix from `pcData`. With no
                                // `matrices` list, M is cleared.
                                if (!m.IsIdentity || !mainData.M.HasValue) mainData.M = m;
                            }
                            else mainData.M = null;
                            // The precomputed side file is written next to the copy as UTF-8, with
                            // its change ignored as well.
                            IgnoreChange(localF.Path + Constants.PRECOMPUTED_EXTENSION, EFileChange.Moved | EFileChange.Renamed | EFileChange.Added);
                            await DataStorage.WriteFileAsync(wf, localF.Name + Constants.PRECOMPUTED_EXTENSION, mainData.Write(), UnicodeEncoding.Utf8);
                        }
                        else ltsf = localF;
                        // A file that already belongs to an item reuses that item. Otherwise a new
                        // user item is created after its external files are discovered.
                        var pi = FindItemWithFile(localF);
                        if (pi == null)
                        {
                            pi = new(ltsf);
                            await pi.DiscoverExtFilesAsync(true);
                            await AddUserItemAsync(ltsf, pi);
                        }
                        pi.OverriddenSkipItem.Set(true, false, true, true);
                        await itemResponseAsync(pi);
                        newItems.Add(pi);
                        idx++;
                        progress.Increment();
                    }
                }
                // `responseAsync` is called once, with all imported items, and only if there are
                // any.
                if (newItems.Any()) await responseAsync(newItems);
            });
        }
        
        /// <summary>
        /// Asks for confirmation unless `automatic` is set. A refusal returns before any change is
        /// made.
        /// </summary>
        public async Task DeleteItemAsync(PrintStudioItem item, bool automatic)
        {
            if (!automatic)
            {
                var result = await MainViewModel.ConfirmationDialog(Resources.GetString("PrintStudio_Title_RemoveItemCompletely"), Resources.GetString("PrintStudio_Text_RemoveItemCompletely"));
                if (!result) return;
            }
            await UnassignItemAsync(item, true);
            try
            {
                if (!string.IsNullOrWhiteSpace(item.FullSourcePath))
                {
                    var folder = await PrintStudioStatics.GetWatchedFolderAsync();
                    // The file name relative to the watched folder is made by removing the folder
                    // path from the item's full path.
                    var file = item.FullSourcePath.Replace(DataStorage.MakeFolderPath(folder!.Path), string.Empty, StringComparison.OrdinalIgnoreCase);
                    await folder.DeleteFileAsync(file);
                    // The printed, precomputed and `.png` side files share the source file's name
                    // plus their own suffix.
                    await folder.DeleteFileAsync(file + Constants.PRINTED_EXTENSION);
                    await folder.DeleteFileAsync(file + Constants.PRECOMPUTED_EXTENSION);
                    await folder.DeleteFileAsync(file + ".png");
                    await WatcherItems.Source.UIRemoveAllAsync((o, _, _) => o == item);
                }
            }
            finally
            {
                // The item is disposed in `finally`, so it is disposed even when its path is blank
                // or a deletion throws.
                item.Dispose();
            }
        }

        public IRelayCommand AddPlatformCmd { get; }
        /// <summary>
        /// Returns false without changes once `MaxPlatforms` is reached. Each new platform starts
        /// with one plunger. When `automatic` is set, the configuration sync and change
        /// notifications are skipped.
        /// </summary>
        public async Task<bool> AddPlatformImplAsync(bool automatic = false)
        {
            var count = Platforms.ToArray().Length;
            if (count >= MaxPlatforms.Value) return false;
            PrintStudioPlatform platform = new(this);
            await Platforms.UIAddAsync(platform);
            PrintStudioPlunger plunger = new(platform);
            await platform.Plungers.UIAddAsync(plunger);
            if(!automatic)
            {
                await SyncConfigurationAsync(true);
                await AfterSetupManipulationAsync();
                await OnPlatformsChangedAsync(true);
            }
            return true;
        }

        /// <summary>
        /// Returns early when there is no root or working folder. Only the paths of items without a
        /// balancing mass count as in use.
        /// </summary>
        public async Task ValidateUsageAsync()
        {
            var rootFolder = DataStorage.RootFolder.Value;
            if (rootFolder == null) return;
            var workingFolder = await PrintStudioStatics.GetWorkingFolderAsync();
            if (workingFolder == null) return;
            List<string> items = new();
            foreach (var pla in Platforms)
            {
                items.AddRange(pla.EnumItems(false)
                    .Where(pi => !pi.BalancingMass.Value.HasValue)
                    .Select(pi => pi.FullSourcePath));
            }
            var fsCompare = StringComparison.OrdinalIgnoreCase;
            string[] allExts = PrimaryFileExtensions.Union(SecondaryFileExtensions).ToArray();
            List<LTSFile> remains = new();
            foreach (var f in await workingFolder.GetFilesAsync())
            {
                var path = f.Path;
                if (allExts.All(ext => !path.EndsWith(ext, fsCompare))) continue;
                // A file is kept when its path contains an in-use item path or a path from
                // `_deletedFiles`, compared case-insensitively.
                if (items.Any(i => path.Contains(i, fsCompare))) continue;
                if (_deletedFiles.Any(df => path.Contains(df, fsCompare))) continue;
                remains.Add(f);
            }
            var uiExts = PrimaryFileExtensions.ToArray();
            var remainsMain = remains.Where(f => uiExts.Any(ext => f.Path.EndsWith(ext, fsCompare))).ToArray();
            // Leftovers with no primary-extension file among them are only side files, so they are
            // deleted rather than moved.
            if (remains.Any() && !remainsMain.Any())
            {
                foreach (var f in remains) await DataStorage.TryDeleteAsync(f, StorageDeleteOption.Default);
                remains.Clear();
            }
            if (!remains.Any()) return;
            var wf = await PrintStudioStatics.GetStorageFolderAsync();
            // Each remaining leftover is moved to the storage folder. A failed move is logged and
            // the user is shown a message, once for each file that fails.
            foreach (var f in remains)
            {
                try
                {
                    await f.MoveAsync(wf!);
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                    await MessageBox.ShowOkAsync(Resources.GetString("ValidateModelFilesUsage_Title"), Resources.GetString("ValidateModelFilesUsage_Message"));
                }
            }
        }
    }
}
