/*
 * Adds item screenshot capture, shutdown of background tasks, collider removal, native
 * support-structure calls, connector-point detection, mesh normalization and height equalization
 * to PrintStudioCore. Native work runs through DispatchedParallelTask or DispatchedParallelTaskC
 * bound to the eDentalObject, and the request, build-parameter and release calls also share a
 * family lock key derived from the object's handle. Connector detection updates the heat-map
 * collection and the item's connector properties, then asks the item for a channel direction.
 * Normalization and height equalization each run under their own async lock, and height
 * equalization re-runs collision, platform and seam-line checks only when it has moved at least
 * one item.
 */
using Dental.VisLibPP;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Dispatching;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Widget;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dental.VisLibPP.Application3D;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
    {
        #region Generating Screenshot for item
        /// <summary>
        /// Items with a balancing mass get no bitmap path and no file. Otherwise a PNG is written
        /// next to the source path. BitmapFilePath is set only after a successful capture. A null
        /// renderer, a capture that returns false, or a capture that throws all leave a 1x1 image
        /// made of four zero bytes and a null path.
        /// </summary>
        public async Task CreateScreenshotAsync(PrintStudioItem src, RendererBase r)
        {
            if (src.BalancingMass.Value.HasValue)
            {
                src.BitmapFilePath.Set(null);
                return;
            }
            string filePath = src.Source.Value.Path + ".png";
            // The path is cleared before any write, so the item never points at a file that is
            // being replaced.
            src.BitmapFilePath.Set(null);
            // Changes and removals of this path are marked for the file-change handling to ignore
            // before the code itself writes the file.
            IgnoreChange(filePath, EFileChange.Changed | EFileChange.Removed);
            if (r == null)
            {
                await ImageFormats.Instance.WriteBGRAImageAsync(new SoftwareImage4(new byte[4], 1, 1), filePath);
                return;
            }
            var opt = GetScreenshotSettings();
            // Restricts the capture to this one renderer, on top of the shared settings.
            opt.OnlyRenderers.Add(r);
            opt.AutoStyleRenderers = true;
            bool success;
            try
            {
                success = await _target.CaptureScreenshotsAsync(new D3DApplicationBase.ScreenshotSettings[] {
                    opt
                });
            }
            catch
            {
                success = false;
            }
            if (success)
            {
                // Reads the image only after a successful capture, because CaptureScreenshotsAsync
                // returns a flag rather than the image.
                var img = _target.ConsumeLastCapturedImage();
                await ImageFormats.Instance.WriteBGRAImageAsync(img, filePath);
                src.BitmapFilePath.Set(filePath);
            }
            else
            {
                await ImageFormats.Instance.WriteBGRAImageAsync(new SoftwareImage4(new byte[4], 1, 1), filePath);
            }
        }

        /// <summary>
        /// Builds a fresh settings object on each call, so callers can add renderers to it without
        /// affecting other captures. The platform to hide is read from the shared Instance, not
        /// from the object the method is called through.
        /// </summary>
        public static D3DApplicationBase.ScreenshotSettings GetScreenshotSettings()
        {
            // System.Numerics uses row vectors, so vertices are scaled by 3 first, then turned -90
            // degrees about Y, then -90 degrees about Z.
            var m = Matrix4x4.CreateScale(3) * Matrix4x4.CreateRotationY(-MathF.PI / 2) *
                Matrix4x4.CreateRotationZ(-MathF.PI / 2);
            var opt = new D3DApplicationBase.ScreenshotSettings()
            {
                Width = 500,
                Height = 500,
                View = m,
                AdjustView = true,
            };
            opt.HideWidgets.Add(Instance._platform2d);
            return opt;
        }
        #endregion

        /// <summary>
        /// IO tasks are stopped and awaited before computation tasks are stopped.
        /// </summary>
        public async Task StopBackgroundTasksAsync()
        {
            await BackgroundIOTasks.StopAsync();
            await BackgroundComputationTasks.StopAsync();
        }
        #region Extension: Colliders

        /// <summary>
        /// Drops every colliding pair that has h on either side, under the write lock that guards
        /// _colliding.
        /// </summary>
        public async Task RemoveColliderAsync(eDentalObject h)
        {
            using (await _collidingL.WriterLockAsync())
            {
                _colliding.RemoveAll(t => t.Item1 == h || t.Item2 == h);
            }
        }
        #endregion
        #region Extension: SupportStructures

        /// <summary>
        /// Calls the same native routine as SuggestStabilityPointsAsync, but with zero for the
        /// distribution method, distance and angle. The flat float output is grouped into triples,
        /// one Vector3 per point.
        /// </summary>
        public static async Task<Vector3[]> ComputeOverhangsAsync(eDentalObject src, SupportStructuresRequest req,
            Int32[] component, Int32[] avoid)
        {
            var vertices = await new DispatchedParallelTaskC<Vector3[]>(task =>
            {
                var r = API.computeSupportPoints((UInt64)src, component, avoid, 0, 0, 0,
                    out var supportPoints);
                if (task.FailTaskIf(r, nameof(API.computeSupportPoints), src))
                    return;
                task.SetTaskResult(supportPoints.SplitByIntoArray(3, p => p.ToVector3()).ToArray());
            }, new[] { src }).WaitUntilFinishedAndGetResultEx();
            return vertices;
        }


        /// <summary>
        /// The lock key is the platform type name followed by the handle in uppercase hex. For
        /// example, handle 255 gives "PrintStudioPlatformFF", so calls on the same object share one
        /// key.
        /// </summary>
        private static String GetFamilyLock(eDentalObject src)
        {
            return nameof(PrintStudioPlatform) + ((UInt64)src).ToString("X");
        }
        /// <summary>
        /// The slicing volume is handed to native code as a grid buffer. The task takes the
        /// object's family lock.
        /// </summary>
        public static async Task RequestSupportStructuresAsync(eDentalObject src, SlicingRequest vol)
        {

            await new DispatchedParallelTask(task =>
            {
                task.FailTaskIf(API.requestSupportStructure((UInt64)src, vol.AsGridBuffer()),
                        nameof(API.requestSupportStructure), src);
            }, new[] { src }, familyLock: GetFamilyLock(src)).WaitUntilFinishedAndReportStatusEx();

        }
        /// <summary>
        /// The array handed to native code is sized by the object's current mesh count. Components
        /// are copied into its leading entries, and any entries beyond components.Length stay zero.
        /// </summary>
        public static async Task SetSupportStructureSceneComponentsAsync(eDentalObject src, Int32[] components)
        {
            await new DispatchedParallelTask(task =>
            {
                var r = API.getMeshCounts((UInt64)src, out var count, out var vCount);
                if (task.FailTaskIf(r, nameof(API.getMeshCounts), src))
                    return;
                // The mesh count must be read first because it decides the array length.
                int startID = (Int32)count;
                var cc = new UInt32[startID];
                for (int i = 0; i < components.Length; i++)
                {
                    cc[i] = (UInt32)components[i];
                }
                task.FailTaskIf(API.setSupportStructureSceneComponents((UInt64)src, cc),                       nameof(API.setSupportStructureSceneComponents), src);
            }, new[] { src }).WaitUntilFinishedAndReportStatusEx();
        }
        /// <summary>
        /// Passes the preset ID and the request's geometric parameters in one native call, under
        /// the object's family lock.
        /// </summary>
        public static async Task SetSupportStructuresBuildParametersAsync(eDentalObject src, SupportStructuresRequest req, UInt32 presetID)
        {
            await new DispatchedParallelTask(task =>
            {
                var r = API.setSupportStructureBuildParameters((UInt64)src, presetID, req.SupportD, req.TipLength,
                        req.SupportMinD, req.SupportAngle, req.SupportMaxWeight, req.VerticalCrossbarDist, req.CrossbarConnectR, req.AvoidMesh);
                task.FailTaskIf(r, nameof(API.setSupportStructureBuildParameters), src);
            }, new[] { src }, familyLock: GetFamilyLock(src)).WaitUntilFinishedAndReportStatusEx();
        }
        /// <summary>
        /// Runs under the same family lock as the request and parameter calls on this object.
        /// </summary>
        public static async Task ReleaseSupportStructureAsync(eDentalObject src)
        {
            await new DispatchedParallelTask(task =>
            {
                var r = API.releaseSupportStructure((UInt64)src);
                task.FailTaskIf(r, nameof(API.releaseSupportStructure), src);
            },
            new[] { src }, familyLock: GetFamilyLock(src)).WaitUntilFinishedAndReportStatusEx();
        }
        /// <summary>
        /// Unlike the request, parameter and release calls, this task is not given a family lock.
        /// Points come back as flat floats grouped into Vector3 triples, and the offset,
        /// destination and mesh arrays are passed through unchanged.
        /// </summary>
        public static async Task<SupportStructures> BuildSupportStructureAsync(eDentalObject src)
        {
            var structures = await new DispatchedParallelTaskC<SupportStructures>(task =>
            {
                var r = API.buildSupportStructure((UInt64)src, out var points, out var edgeOffsets, out var edgeDestinations,
                    out var meshOffsets, out var attachedMeshes, out var supportMeshes);
                if (task.FailTaskIf(r, nameof(API.buildSupportStructure), src))
                    return;
                task.SetTaskResult(new SupportStructures(
                    points.SplitByIntoArray(3, f => f.ToVector3()).ToArray(),
                    edgeOffsets, meshOffsets, attachedMeshes, supportMeshes, edgeDestinations));
            }, new[] { src }).WaitUntilFinishedAndGetResultEx();
            return structures;
        }
        public static async Task<uint[]> AddAndRemovePointsAsync(eDentalObject src, IList<SupportPoint> added, IList<uint> removed,
            Dictionary<String, uint> presetLookup)
        {
            // Removal happens before addition; the closure holds the inputs for the native task.
            var closure = new SupportPointUpdateClosure { removed = removed, src = src, added = added, presetLookup = presetLookup };
            // The returned IDs are whatever the closure's ApplySupportPoints sets as the task
            // result.
            var newIDs = await new DispatchedParallelTaskC<uint[]>(closure.ApplySupportPoints, new[] { src }).WaitUntilFinishedAndGetResultEx();
            return newIDs;
        }
        /// <summary>
        /// Uses the preset's distribution method, distance and maximum inclination where
        /// ComputeOverhangsAsync passes zeros.
        /// </summary>
        public static async Task<Vector3[]> SuggestStabilityPointsAsync(eDentalObject src, SupportStructuresRequest req, Int32[] component, Int32[] avoid,
            SupportStructurePreset preset)
        {
            var pts = await new DispatchedParallelTaskC<Vector3[]>(task =>
            {
                var r = API.computeSupportPoints((UInt64)src, component, avoid, (UInt32)preset.ArealDistributionMethod,
                    preset.DistanceInMethod, preset.MaxInclinationAngle, out var points);
                if (task.FailTaskIf(r, nameof(API.computeSupportPoints), src))
                    return;
                var vertices = points.SplitByIntoArray(3, p => p.ToVector3()).ToArray();
                task.SetTaskResult(vertices);
            }, new[] { src }).WaitUntilFinishedAndGetResultEx();
            return pts;
        }
        #endregion
        #region Extension ItemConnector
        /// <summary>
        /// Segmentation is refreshed first because its mask is input to the native suggestion. The
        /// heat map is updated even when existing points are kept. When both ConnectorPoint and
        /// AxisPoint are already set and enforce is false, the method returns right after the
        /// heat-map step.
        /// </summary>
        public async Task AutoDetectConnectorPointAsync(PrintStudioItem pi, Boolean enforce = false)
        {
            await pi.ComputeSegmentationAsync(false);
            var result = await SuggestItemConnectorPointAsync(pi.MeshHandle.Value, pi.SegmentationMask,
                pi.Indication.Value.ToString());
            var fit = result?.Item2;
            if (fit != null)
            {
                // A successful suggestion stores its float map for the item, and a missing one
                // removes any earlier map.
                _heatMaps.AddOrReplace(pi, fit);
            }
            else
            {
                _heatMaps.Remove(pi);
            }

            if (pi.ConnectorPoint.HasValue && pi.AxisPoint.HasValue && !enforce)
                return;
            // Sets ConnectorPoint to null when nothing was suggested. The XML and the plural point
            // lists are reset in the same pass so they stay consistent with it.
            pi.ConnectorPoint.Set(result?.Item1);
            XElement x = null;
            if (result?.Item1 != null)
            {
                x = PointRenderer.GenerateXMLOf(result.Item1, 0, ConnectorPointRequirement);
            }
            pi.ConnectorPointXML.Set(x?.ToString());
            pi.ConnectorPoints.Set(null);
            pi.ConnectorPointsXML.Set(null);
            pi.AxisPoints.Set(null);
            // The renderer's rotation axis below is read after this call, so it uses whatever
            // AxisPoint holds at that point.
            await pi.SuggestConnectorChannelDirectionAsync();
            var r = pi.MeshRenderer;
            if (r != null)
            {
                r.LocalPivotPoint = result?.Item1;
                r.LocalRotationAxis = pi.AxisPoint.Value - r.LocalPivotPoint;
            }
        }

        /// <summary>
        /// Items are processed one at a time, platform by platform, and each is awaited before the
        /// next.
        /// </summary>
        public async Task AutoDetectConnectorPointsAsync()
        {
            foreach (var pla in Platforms)
            {
                foreach (var pi in pla.EnumItems(true))
                {
                    await AutoDetectConnectorPointsAsync(pi);
                }
            }
        }
        /// <summary>
        /// Runs only when both points exist and there is no balancing mass. ConnectorB is placed 8
        /// units from the connector point, on the side facing away from the axis point. For
        /// example, p1=(0,0,10) and p2=(0,0,0) give axis (0,0,1) and B=(0,0,18).
        /// </summary>
        public async Task AutoDetectConnectorPointsAsync(PrintStudioItem pi)
        {
            await AutoDetectConnectorPointAsync(pi);
            var p1 = pi.ConnectorPoint.Value;
            var p2 = pi.AxisPoint.Value;
            if (p1.HasValue && p2.HasValue && !pi.BalancingMass.Value.HasValue)
            {
                var axis = (p1.Value - p2.Value).NormalizeVector();
                pi.ConnectorA.Set(p1);
                pi.ConnectorB.Set(p1.Value + axis * 8.0f);
                // The channel is drawn with the identity transform and the resulting object is
                // destroyed right away. ConnectorA and ConnectorB are cleared afterwards, so they
                // only exist while the channel is drawn.
                var cy = (await pi.DrawConnectorChannelAsync(Matrix4x4.Identity)).GetValueOrDefault();
                if (!cy.IsNull())
                    await VisLib.Core.Tools.Destroy(new[] { cy }).WaitUntilFinishedAndReportStatus();
                pi.ConnectorA.Set(null);
                pi.ConnectorB.Set(null);
            }
        }
        /// <summary>
        /// Drops every stored heat map at once.
        /// </summary>
        public void KillHeatMaps()
        {
            _heatMaps.Clear();
        }
        /// <summary>
        /// The result pairs the best connector point with the native per-element float map that
        /// AutoDetectConnectorPointAsync stores as the heat map.
        /// </summary>
        private static async Task<Tuple<Vector3, float[]>> SuggestItemConnectorPointAsync(eDentalObject mesh, int[] segmentation, string indication)
        {
            var result = await new DispatchedParallelTaskC<Tuple<Vector3, float[]>>(task =>
            {
                var r = API.suggestItemConnectorPoint((UInt64)mesh, segmentation, indication, ConnectorR,
                    out var map, out var best);
                if (task.FailTaskIf(r, nameof(API.suggestItemConnectorPoint), mesh))
                    return;
                task.SetTaskResult(new Tuple<Vector3, float[]>(best.ToVector3(), map));
            }, new[] { mesh }).WaitUntilFinishedAndGetResultEx();
            return result;
        }
        #endregion
        #region Extension: Normalization

        /// <summary>
        /// Only an item that is currently selected, and only while a preview exists, is processed.
        /// Every queued item is removed at the end whether or not it was processed.
        /// </summary>
        private async Task NormalizeAsync(CancellationToken ct)
        {
            using (new RegionByResource("PrintStudio_UpdatingColliders"))
            {
                using (await _normalizationLock.LockAsync())
                {
                    foreach (var pi in _toNormalize)
                    {
                        if (SelectedItem.Value != pi)
                            continue;
                        var preview = _preview;
                        if (preview == null)
                            continue;
                        // The scale is the length of the world-transformed unit Z vector. For
                        // example, a uniform world scale of 2 gives 2.
                        var scale = Vector3.TransformNormal(Vector3.UnitZ, preview.World).Length();
                        var m = Matrix4x4.CreateScale(scale);
                        var mR = Matrix4x4.CreateScale(1.0f / scale);
                        // The vertices are scaled by the factor and the world matrix by its
                        // inverse. With a factor of 2, the mesh doubles and the world halves, so
                        // the displayed size stays the same while the scale moves into the mesh
                        // data.
                        preview.Transform(m);
                        preview.ModifyWorldM(mx => mx * mR);
                        await VisLib.Core.Tools.SetMesh(pi.MeshHandle.Value,
                            preview.ExtVertices.CombineUniformIntoArray(i => i.Position.ToArray()), preview.ExtIndices).WaitUntilFinished();
                        // The stored scaling is multiplied by the factor after the baked mesh is
                        // written, and before segmentation and a forced connector detection run on
                        // the new geometry.
                        pi.Scaling.Set(pi.Scaling.Value * scale);
                        await preview.ClearDataAsync();
                        await pi.ComputeSegmentationAsync(true);
                        await AutoDetectConnectorPointAsync(pi, true);
                        await SetItemPreviewRendererAsync(preview);
                    }
                    _toNormalize.Clear();
                }
            }
        }
        #endregion
        #region Extension: Height Equalization
        /// <summary>
        /// All platform items are moved, while only the interactive items decide the target height.
        /// With no platform items, nothing runs.
        /// </summary>
        private Task EqualizeHeightAsync(CancellationToken ct)
        {
            var items = GetInteractiveItems2();
            var allItems = _platformItems.ToArray();
            return allItems.Any() ? EqualizeHeightCoreAsync(allItems, items, ct) : Task.CompletedTask;
        }
        /// <summary>
        /// Every item on the platform is both moved and used to pick the target height.
        /// </summary>
        public Task EqualizeHeightPlatformAsync(PrintStudioPlatform pla)
        {
            var itemsAll = pla.EnumItems(false).ToArray();
            return EqualizeHeightCoreAsync(itemsAll, itemsAll, default);
        }

        private async Task EqualizeHeightCoreAsync(PrintStudioItem[] items, PrintStudioItem[] visibleItems, CancellationToken ct)
        {
            using (await _heightEqualizationLock.LockAsync())
            {
                var rectMode = Rectangular.Value;
                // In rectangular mode each item reports its lowest vertex Z. Otherwise it reports
                // its highest. Items without a renderer report this default, which never wins the
                // comparison.
                var defZ = rectMode ? Single.MaxValue : Single.MinValue;
                var itemsZ = await Task.WhenAll(items.Select(item => Task.Run(() =>
                {
                    var r = item.MeshRenderer;
                    if (r == null)
                        return defZ;
                    var m = r.VisibleWorld;
                    var zs = r.ExtVertices.Select(v => Vector3.Transform(v.Position, m).Z);
                    return rectMode ? zs.Min() : zs.Max();
                })));

                // Outside rectangular mode, the target is the highest top among the visible items,
                // and all items are moved to it. If no visible item gave a value, nothing moves.
                var z = defZ;
                if (!rectMode)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        var item = items[i];
                        if (visibleItems.IndexOf(it => it == item) != -1)
                        {
                            z = Math.Max(z, itemsZ[i]);
                        }
                    }
                    if (z == defZ)
                        return;
                }

                var mutated = false;
                for (int i = 0; i < items.Length; i++)
                {
                    var item = items[i];
                    var r = item.MeshRenderer;
                    if (r == null)
                        continue;
                    if (rectMode)
                    {
                        // In rectangular mode each item has its own target: its RectangularLevel,
                        // or else its current bottom raised to at least 4. For example, a bottom
                        // at 2 becomes 4, and a bottom at 7 stays at 7.
                        var l = item.RectangularLevel;
                        z = l ?? itemsZ[i];
                        if (l == null)
                        {
                            z = Math.Max(itemsZ[i] - 4.0f, 0.0f) + 4.0f;
                        }
                    }
                    var diffZ = z - itemsZ[i];
                    // Differences under 0.02 are treated as already level, which avoids moves and
                    // collision updates for tiny offsets.
                    if (Math.Abs(diffZ) < 0.02f)
                        continue;
                    // The world-space Z shift is turned into the renderer's local space with the
                    // inverse move matrix, then appended to World. It is also stored in
                    // MeshRendererWorld so the saved transform matches.
                    var m = r.CurrentMoveWorld;
                    var mInv = m.InvertM();
                    var shift = Vector3.TransformNormal(new Vector3(0.0f, 0.0f, diffZ), mInv);
                    var change = Matrix4x4.CreateTranslation(shift);
                    r.World *= change;
                    item.MeshRendererWorld.Set((item.MeshRendererWorld.Value.Cvt() * change).Cvt());
                    await item.UpdateConnectorAsync();
                    mutated = true;
                }
                // Collision, platform, seam-line and bounding updates run once after all moves,
                // and only if some item moved. They then cover every item in the set, not just the
                // ones that moved.
                if (mutated)
                {
                    await CollideAsync();
                    foreach (var pi in items)
                    {
                        pi.CollideWithPlatform(false, true);
                        pi.CollideWithSeamLine(false);
                        pi.UpdateBoundingBodies();
                    }
                }
            }
        }
        #endregion
    }
}
