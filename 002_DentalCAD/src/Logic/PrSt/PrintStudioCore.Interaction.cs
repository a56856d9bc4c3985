/*
 * Checks, switches and previews what the print studio is working on. CheckDemoConsistencyAsync
 * loads each item's STP source from the scene's working folder and requires it to match exactly
 * one connected component of its platform's united mesh. The preview methods swap the single
 * renderer held in _preview and center the view on it. UpdatePIDataAsync writes preview points
 * back to the selected item. InteractWithPlatformPlungerAsync switches the active platform and
 * plunger: it first disables and unhooks the old items, then enables the new ones, re-registers
 * the manipulation handlers on _target, and recomputes collisions.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Themes;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using WinRT;
using static System.Math;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
    {
        #region Interface

        /// <summary>
        /// Returns false only when every platform passes the full check; every early exit, failed
        /// native call and exception returns true. A Demo license, a non-rectangular layout, or
        /// brand config without PRS demo mode enabled all return true before any file is read.
        /// </summary>
        public async Task<bool> CheckDemoConsistencyAsync()
        {
            // Demo licenses skip the check and return true at once.
            switch (Resources.AppLicense) { case ELicense.Demo: return true; default: break; }
            if (!Rectangular.Value) return true;
            if (!BrandConfig.GetBrandConfigBooleanValue("Enable" + EAppMode.PRS.ToString() + "DemoMode")) return true;
            using (new BusyMessage.Region(Resources.GetString("Process_DemoMode_ConsistencyCheck")))
            {
                try
                {
                    bool failed = true;
                    // A missing scene folder or working-folder subfolder leaves failed at true, so
                    // the check returns true without inspecting any platform.
                    var rFolder = DataStorage.SceneFolder.Value;
                    if (rFolder != null)
                        rFolder = await rFolder.TryGetFolderAsync(Resources.GetStringOrDefault("WorkingFolder", "Working Folder"));
                    if (rFolder != null)
                    {
                        // Only .stp files directly in the working folder are listed; each item's
                        // source path must appear here, compared case-insensitively.
                        var files = await rFolder.GetFilesAsync("*.stp");
                        var target = App.Current.D3DMain;
                        var scale = ScalingXY.Value;
                        // Each platform is checked on its own with three fresh scratch mesh
                        // objects, destroyed in the finally block. Object 0 holds the united mesh,
                        // object 1 the transformed item geometry, and object 2 the copied
                        // candidate component.
                        foreach (var pla in Platforms)
                        {
                            var unitedMesh = pla.UnitedMesh.Value;
                            if (unitedMesh == null) return true;
                            var tempDO0 = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.Mesh);
                            if (tempDO0.IsNull()) return true;
                            var tempDO1 = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.Mesh);
                            if (tempDO1.IsNull()) return true;
                            var tempDO2 = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.Mesh);
                            if (tempDO2.IsNull()) return true;
                            try
                            {
                                var code = await VisLib.Core.Tools.SetMesh(tempDO0, unitedMesh.ExtVertices.CombineUniformIntoArray(i => i.Position.ToArray()), unitedMesh.ExtIndices).WaitUntilFinishedAndReportStatusEx();
                                if (!code) return true;
                                // Each entry of ccs is an array of vertex indices into the united
                                // mesh, one entry per connected component.
                                var ccs = await VisLib.Core.Tools.GetMeshComponents(tempDO0).WaitUntilFinishedAndGetResultEx();
                                if (ccs == null) return true;
                                // Records which components were claimed by items, so that
                                // components belonging to no item can be detected after the loop.
                                var takenComponents = new HashSet<int>();
                                foreach (var pi in pla.EnumItems(false))
                                {
                                    var path = pi.FullSourcePath;
                                    if (string.IsNullOrEmpty(path)) return true;
                                    if (!path.EndsWith(".stp", StringComparison.OrdinalIgnoreCase)) return true;
                                    if (!files.Any(f => string.Equals(f.Path, path, StringComparison.OrdinalIgnoreCase))) return true;
                                    var geo = await target.GeometryManager.GetGeometryAsync(path, target);
                                    if (geo == null) return true;
                                    pi.ScaleGeometry(geo);
                                    // Applies the renderer world, then the post-world matrix, then
                                    // the XY-only scaling. This places the source geometry in the
                                    // same space as the united mesh, so the bounding boxes and
                                    // distances below are comparable.
                                    var matrix = pi.MeshRendererWorld.Value.Cvt() * pi.MeshRendererPostWorld.Value.Cvt() * Matrix4x4.CreateScale(scale, scale, 1);
                                    geo.Transform(matrix);
                                    bool found = false;
                                    for (int i = 0; i < ccs.Count; i++)
                                    {
                                        var cc = ccs[i];
                                        // A cheap filter runs first: the candidate component must
                                        // have exactly as many vertices as the source geometry
                                        // before its bounds are compared.
                                        if (cc.Length == geo.Vertices.Count)
                                        {
                                            var vertices = unitedMesh.ExtVertices;
                                            var bb1 = new QuickBoundingBox(cc.Select(idx => vertices[idx].Position));
                                            var bb2 = new QuickBoundingBox(geo.Vertices.Select(v => v.Position));
                                            // Both corners must lie within 0.001 of each other.
                                            // For example, minima differing by (0.0005, 0, 0) give
                                            // a length of 0.0005 and pass, while a difference of
                                            // 0.002 skips this component.
                                            float diff1 = (bb1.Min - bb2.Min).Length();
                                            if (diff1 > 0.001f) continue;
                                            float diff2 = (bb1.Max - bb2.Max).Length();
                                            if (diff2 > 0.001f) continue;
                                            // Only components that pass the vertex-count and
                                            // bounding-box filters reach the costly native
                                            // comparison.
                                            code = await VisLib.Core.Tools.SetMesh(tempDO1, [.. geo.ExportVerticesToCore()], [.. geo.ExportIndicesToCore()]).WaitUntilFinishedAndReportStatusEx();
                                            if (!code) return true;
                                            // Copies just this component's vertices out of the
                                            // united mesh into object 2, so it can be compared
                                            // against the item geometry alone.
                                            code = await VisLib.Core.Tools.CopySegment(tempDO0, tempDO2, cc, true).WaitUntilFinishedAndReportStatusEx();
                                            if (!code) return true;
                                            // The native comparison runs as a dispatched task over
                                            // objects 1 and 2. It succeeds only when every
                                            // reported distance is below 0.1 in magnitude.
                                            var t = new DispatchedParallelTaskS<bool>(k =>
                                            {
                                                if (k.FailTaskIf(API.compareMeshesFast((ulong)tempDO1, (ulong)tempDO2, 0.05f, out var distances), "compareMeshesFast", tempDO1))
                                                    return;
                                                k.SetTaskResult(distances.ToList().All(d => Abs(d) < 0.1));
                                            }, [tempDO1, tempDO2]);
                                            var areSame = await t.WaitUntilFinishedAndGetResultEx();
                                            if (areSame == null) return true;
                                            // A component that passes the bounding-box filter but
                                            // fails the distance test ends the whole check with
                                            // true; later components are not tried.
                                            if (!areSame.Value) return true;
                                            found = true;
                                            takenComponents.Add(i);
                                        }
                                    }
                                    if (!found) return true;
                                }
                                // Every component must have been claimed by some item, so extra
                                // geometry in the united mesh also yields true.
                                if (takenComponents.Count != ccs.Count) return true;
                            }
                            finally
                            {
                                // The three scratch objects are destroyed even when the loop exits
                                // early through one of its return statements.
                                await VisLib.Core.Tools.Destroy([tempDO0, tempDO1, tempDO2]).WaitUntilFinishedAndReportStatusEx();
                            }
                        }
                        // Reached only after every platform passed, and only if the working folder
                        // was found.
                        failed = false;
                    }
#pragma warning disable CA1031 // 不要捕获常规异常类型
                    return failed;
                }
                catch { return true; }
            }
#pragma warning restore CA1031 // 不要捕获常规异常类型
        }
        public D3DApp Target => _target;
        /// <summary>
        /// Replaces the single preview renderer shared with SetPlatformPreviewRendererAsync; both
        /// write _preview, so setting one replaces the other. Passing null removes the preview and
        /// clears the centering override.
        /// </summary>
        public async Task SetItemPreviewRendererAsync(EditableMeshRenderer set)
        {
            // The atomic swap returns the previous preview. Passing the same instance again
            // returns immediately, so the current renderer is never disposed while still in use.
            var unset = Interlocked.Exchange(ref _preview, set);
            if (set == unset) return;
            Vector3? focus = null;
            if (unset != null)
                await unset.DisposeAsync();
            if (set != null)
            {
                _target.VList.Add(set);
                set.SelectByClick.Set(false);

                await set.IsInteractive.SetAsync(true);
                await set.IsHovered.SetAsync(true);
                await set.DisplayContent.SetAsync(true);
                await set.Pinned.SetAsync(true);

                await set.RefreshToStyle(new()
                {
                    CanGrab = false,
                    CanGrabAsWhole = false,
                    Opacity = TransparencyForPreview(PreviewIsTransparent.Value),
                });

                await set.IsEditable.SetAsync(PreviewIsEditable.Value);

                // Editable previews draw curves with the connector radius, and read-only ones with
                // a thin 0.5 line.
                set.CurveThickness.Set(set.IsEditable.Value ? ConnectorR : 0.5f);
                await set.CurveTickDistance.SetAsync(PreviewCurveTickDistance.Value);
                set.PointInfoToSet.Set(PointPresetToSet.Value);

                // The view is centered at the negated middle Z of the preview's vertices. For
                // example, vertices spanning Z 2 to 10 give a middle of 6 and a focus of (0, 0,
                // -6), assuming ComputeZMiddle takes the midpoint.
                focus = new(0, 0, -RendererBase.ComputeZMiddle(set.ExtVertices.Select(v => v.Position)));
            }
            _target.ToCenterOverride = focus;
        }
        /// <summary>
        /// Same sequence as SetItemPreviewRendererAsync and shares the same _preview slot; only the
        /// name differs.
        /// </summary>
        public async Task SetPlatformPreviewRendererAsync(EditableMeshRenderer set)
        {
            var unset = Interlocked.Exchange(ref _preview, set);
            if (set == unset) return;
            Vector3? focus = null;
            if (unset != null)
                await unset.DisposeAsync();
            if (set != null)
            {
                _target.VList.Add(set);
                set.SelectByClick.Set(false);

                await set.IsInteractive.SetAsync(true);
                await set.IsHovered.SetAsync(true);
                await set.DisplayContent.SetAsync(true);
                await set.Pinned.SetAsync(true);

                await set.RefreshToStyle(new()
                {
                    CanGrab = false,
                    CanGrabAsWhole = false,
                    Opacity = TransparencyForPreview(PreviewIsTransparent.Value),
                });

                await set.IsEditable.SetAsync(PreviewIsEditable.Value);

                set.CurveThickness.Set(set.IsEditable.Value ? ConnectorR : 0.5f);
                await set.CurveTickDistance.SetAsync(PreviewCurveTickDistance.Value);
                set.PointInfoToSet.Set(PointPresetToSet.Value);

                focus = new(0, 0, -RendererBase.ComputeZMiddle(set.ExtVertices.Select(v => v.Position)));
            }
            _target.ToCenterOverride = focus;
        }

        /// <summary>
        /// Uses the same Z-middle centering as the preview setters for any renderer, without
        /// touching _preview; null clears the override.
        /// </summary>
        public void SetCenteringOn(RendererBase? r)
        {
            Vector3? focus = null;
            if (r != null)
            {
                focus = new(0, 0, -RendererBase.ComputeZMiddle(r.ExtVertices.Select(v => v.Position)));
            }
            _target.ToCenterOverride = focus;
        }

        #endregion

        #region Methods
        /// <summary>
        /// The preview shows the selected item with its connector point, axis point and multiple
        /// connector points under their requirement names; their positions are written back to
        /// the item in the forms PrintStudioItem stores them.
        /// </summary>
        Task UpdatePIDataAsync(EditableMeshRenderer.MeshContentEA args)
        {
            var pi = SelectedItem.Value;
            if (pi == null)
                return Task.CompletedTask;
            // A point missing from the preview clears both the position and its XML on the item,
            // since each is set from a null match.
            var cp = MatchByKey(args, ConnectorPointRequirement);
            pi.ConnectorPoint.Set(cp?.SpherePosition);
            // The connector point is serialized with index -1 through GenerateXML, while the axis
            // point below uses GenerateXMLOf with index 0.
            pi.ConnectorPointXML.Set(cp == null ? null : PointRenderer.GenerateXML(cp.SpherePosition, -1, ConnectorPointRequirement).ToString());
            var ap = MatchByKey(args, AxisPointRequirement);
            pi.AxisPoint.Set(ap?.SpherePosition);
            pi.AxisPointXML.Set(ap == null ? null : PointRenderer.GenerateXMLOf(ap.SpherePosition, 0, AxisPointRequirement).ToString());
            // Multiple connector points are written only for multi-teeth items; for other items
            // the stored array and its XML keep their previous values.
            if (pi.MultiTeeth.Value)
            {
                var cps = MatchMultiByKey(args, ConnectorPointsName).Select(p => p.SpherePosition).ToArray();
                pi.ConnectorPoints.Set(cps);
                pi.ConnectorPointsXML.Set(PointRenderer.GenerateXML(cps, -1, ConnectorPointsName, ConnectorPointsName).ToString());
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// When the manipulation of the preview ends, the connector channel helper and the point
        /// backups follow (UpdateGeometryAsync); induced updates record no undo step.
        /// </summary>
        Task AfterPIDataUpdateAsync(bool induced) => UpdateGeometryAsync(induced);
        /// <summary>
        /// The lookup finds the first entry whose key matches case-insensitively, and returns null
        /// when the dictionary's own ContainsKey reports the key absent.
        /// </summary>
        static PointRenderer? MatchByKey(EditableMeshRenderer.MeshContentEA args, string k)
        {
            return args.Points.ContainsKey(k) ? args.Points.Where(pair => string.Equals(pair.Key, k, StringComparison.OrdinalIgnoreCase)).First().Value : null;
        }
        /// <summary>
        /// Reads AllPoints, which can hold several points under one name, and returns all of them
        /// in order; the result is an empty array when none match.
        /// </summary>
        static PointRenderer[] MatchMultiByKey(EditableMeshRenderer.MeshContentEA args, string k)
        {
            return args.AllPoints.Where(pair => string.Equals(pair.Item1, k, StringComparison.OrdinalIgnoreCase)).Select(pair => pair.Item2).ToArray();
        }

        /// <summary>
        /// Returns every nonzero mesh handle of each platform that contains an item whose handle
        /// equals the renderer's object. A null renderer looks for handle 0 instead.
        /// </summary>
        public eDentalObject[] EnumHandlesFromPlunger(RendererBase? r)
        {
            var list = new List<eDentalObject>();
            var plug = r?.CurrentDentalObject ?? 0;
            foreach (var pla in Platforms)
                if (pla.EnumItems(false).Any(i => i.MeshHandle.Value == plug))
                    list.AddRange(pla.EnumItems(false).Select(i => i.MeshHandle.Value).Where(h => h != 0));
            return list.ToArray();
        }
        /// <summary>
        /// Resolves the handles to renderers and drops those the target cannot find. Rectangular
        /// layouts and a null renderer always give an empty array.
        /// </summary>
        public RendererBase[] EnumRenderersFromPlunger(RendererBase? r)
        {
            if (r == null) return [];
            if (Rectangular.Value) return [];
            return EnumHandlesFromPlunger(r).Select(h => r.Target.GetRenderer<RendererBase>(h)).Where(rr => rr != null).ToArray();
        }
        /// <summary>
        /// Tears down the connector and then the mesh renderer of every item on every platform, one
        /// item at a time.
        /// </summary>
        public async Task EndInteractionAsync()
        {
            foreach (var pla in Platforms)
            {
                foreach (var pi in pla.EnumItems(false))
                {
                    await pi.DestroyConnectorAsync();
                    await pi.DestroyMeshRendererAsync();
                }
            }
        }
        /// <summary>
        /// ElementAtOrDefault yields null for any out-of-range index, including -1. So (-1, -1)
        /// gives no platform and no plunger, and (k, -1) gives platform k with no plunger.
        /// </summary>
        public Tuple<PrintStudioPlatform?, PrintStudioPlunger?> GetConfiguration(int plaIdx, int pluIdx)
        {
            var platform = Platforms.ElementAtOrDefault(plaIdx);
            var plunger = platform?.Plungers.ElementAtOrDefault(pluIdx);
            return new(platform, plunger);
        }
        /// <summary>
        /// A null index pair is treated as (-1, -1).
        /// </summary>
        public Tuple<PrintStudioPlatform?, PrintStudioPlunger?> GetConfiguration(Tuple<int, int>? idx) => GetConfiguration(idx?.Item1 ?? -1, idx?.Item2 ?? -1);
        public void ControlWidget(bool isVisible)
        {
            // Only the first platform drives the 2D widget.
            var platform = Platforms.Source.ToList().FirstOrDefault();
            if (platform != null && isVisible)
            {
                var scale = ScalingXY.Value;
                _platform2d.Radius = platform.Radius.Value;
                _platform2d.Height = platform.Height.Value;
                // Width and depth are shown unscaled. For example, a width of 102 with ScalingXY
                // 1.02 is drawn as 100.
                _platform2d.Width = platform.Width.Value / scale;
                _platform2d.Depth = platform.Depth.Value / scale;
                _platform2d.Rectangular = platform.Rectangular.Value;
                _platform2d.World = Matrix4x4.CreateTranslation(platform.Shift.Value ?? Vector3.Zero);
                _platform2d.IsVisible = true;
            }
            else
            {
                // Hiding sets all four dimensions to -1 and resets the transform.
                _platform2d.Radius = _platform2d.Height = _platform2d.Width = _platform2d.Depth = -1;
                _platform2d.World = Matrix4x4.Identity;
                _platform2d.IsVisible = false;
            }
        }
        /// <summary>
        /// The old items are read from _platformItems and _plungerItems and fully unhooked before
        /// the new platform and plunger items are enabled. This keeps validators and interactivity
        /// attached only to the current selection.
        /// </summary>
        public async Task InteractWithPlatformPlungerAsync(int plaIdx, int pluIdx)
        {
            await Target.ClearSelectionAsync();
            PlatformIdx.Set(plaIdx);
            PlungerIdx.Set(pluIdx);
            PrintStudioItem[]? newPlatformItems = null;
            PrintStudioItem[]? newPlungerItems = null;
            PrintStudioPlatform? platform = null;
            PrintStudioPlunger? plunger = null;
            // The item lists are snapshotted on the UI thread, so the loops below work on fixed
            // arrays.
            await AsyncTasks.RunInUIAsync(() =>
            {
                (platform, plunger) = GetConfiguration(plaIdx, pluIdx);
                newPlatformItems = platform == null ? [] : [.. platform.Items];
                newPlungerItems = platform == null || plunger == null ? [] : [.. plunger.Items];
            });
            SelectedPlatformProperty.Set(platform);
            SelectedPlungerProperty.Set(plunger);

            // Only multi-teeth platform items are reset here, matching the final loop, which adds
            // validators only to those items.
            var oldPlatformItems = _platformItems.ToArray();
            foreach (var oldPlatformItem in oldPlatformItems)
            {
                if (!oldPlatformItem.MultiTeeth.Value)
                    continue;
                var srcR = oldPlatformItem.MeshRenderer;
                if (srcR is null)
                    continue;
                await srcR.IsInteractive.SetAsync(false);
                await srcR.RefreshToStyle(GetBaseStyle(false));
                srcR.RemoveValidator(InteractionValidator); // fin validators on platform-/plunger relation for gen pi
            }
            // Compares the item sets regardless of order. For example, old {A, B} and new {B, C}
            // differ, so colliders are rebuilt, while the same items in another order change
            // nothing.
            var updateCollisions = oldPlatformItems.Except(newPlatformItems).Any() || newPlatformItems.Except(oldPlatformItems).Any();
            if (updateCollisions)
            {
                foreach (var pi in oldPlatformItems)
                {
                    await RemoveColliderAsync(pi.MeshHandle.Value);
                    pi.UpdateRenderer(true);
                    var srcR = pi.MeshRenderer;
                    if (srcR is null)
                        continue;
                    // During an interaction step the colliding flag is left as it is.
                    if (!InInteractionStep)
                        await srcR.Colliding.SetAsync(false);
                    await srcR.RefreshToStyle(GetBaseStyle(false));
                }
            }
            var oldPlungerItems = _plungerItems.ToArray();
            foreach (var oldPlungerItem in oldPlungerItems)
            {
                var srcR = oldPlungerItem.MeshRenderer;
                if (srcR is null)
                    continue;
                await srcR.IsInteractive.SetAsync(false);
                await srcR.RefreshToStyle(GetBaseStyle(false));
                srcR.RemoveValidator(InteractionValidator); // fin validators on platform-/plunger relation for gen pi
            }
            // Only radius and height are reset here; width, depth and visibility of the widget
            // keep their values.
            _platform2d.Radius = _platform2d.Height = -1;
            _platform2d.World = Matrix4x4.Identity;
            // The four handlers are removed here and added back below. Three of them return only
            // when some new item exists; PlungersMovedAsync is always added back.
            _target.AfterManipulationMadeAsync.Remove(CollideItemsAsync);
            _target.AfterManipulationStoppedAsync.Remove(ReanalyzeSceneFrequentlyAsync);
            _target.AfterManipulationStoppedAsync.Remove(PlungersMovedAsync);
            _target.AfterInteractionMadeAsync.Remove(ReanalyzeSceneRarelyAsync);
            if (oldPlungerItems.Any())
                await ForceHeightEqualization.DirectExecuteAsync(); // because removed PlungerItems are normalized heights
            platform?.SelectedPlungerIndex.Set(pluIdx);
            // Passing -1 as the platform index styles every platform as active; otherwise only the
            // chosen platform is.
            foreach (var p in Platforms)
                await p.RefreshToStyleAsync(-1 == plaIdx || p == platform);

            PrintStudioPlatform? anyPlatform = null;
            await AsyncTasks.RunInUIAsync(() =>
            {
                anyPlatform = Platforms.ElementAtOrDefault(0);
            });
            await SetToCenterOverrideAsync(anyPlatform, platform, plunger);

            // Item interaction is off while connector interaction mode is on.
            var itemInteractionMode = !ConnectorInteractionMode.Value;
            foreach (var pi in newPlatformItems)
            {
                // Platform items are interactive only when no plunger is chosen, and then only for
                // rectangular layouts or multi-teeth items.
                await pi.SetInteractionAsync(itemInteractionMode && pluIdx == -1 && (Rectangular.Value || pi.MultiTeeth.Value));
            }
            foreach (var pi in newPlungerItems)
            {
                await pi.SetInteractionAsync(itemInteractionMode);
            }
            if (newPlatformItems.Any() || newPlungerItems.Any())
            {
                _target.AfterManipulationMadeAsync.Add(CollideItemsAsync);
                _target.AfterManipulationStoppedAsync.Add(ReanalyzeSceneFrequentlyAsync);
                _target.AfterInteractionMadeAsync.Add(ReanalyzeSceneRarelyAsync);
            }
            _target.AfterManipulationStoppedAsync.Add(PlungersMovedAsync);

            // Collisions are recomputed after the new items' interactivity is set.
            await CollideAsync();
            // Plunger items are selected only when both a platform and a plunger index are given.
            if (pluIdx != -1 && plaIdx != -1) {

                foreach (var pi in newPlungerItems) await Target.AddToSelectionAsync(pi.MeshRenderer);

            }
            // Validators go on all plunger items and on multi-teeth platform items, the same sets
            // the removal loops above clear on the next call.
            foreach (var pi in newPlungerItems)
            {
                pi.MeshRenderer?.AddValidator(InteractionValidator);
            }
            foreach (var pi in newPlatformItems)
            {
                if (!pi.MultiTeeth.Value)
                    continue;
                pi.MeshRenderer?.AddValidator(InteractionValidator); // validators on platform-/plunger relation for gen pi
            }
        }
        #endregion
    }
}
