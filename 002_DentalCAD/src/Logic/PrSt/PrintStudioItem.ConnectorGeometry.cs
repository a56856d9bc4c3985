/*
 * Covers the connector side of a print item: where its mesh renderer pivots and rotates, how a
 * connector's axis point is moved into bounds around the owning PrintStudioPlunger, and how
 * connector channel cylinders and a world-space copy of the mesh are built. UniteGeometryAsync
 * calls DrawConnectorChannelAsync for each connector. That call first fills the Segmentation list
 * through ComputeSegmentationAsync, because the mask goes to the channel task. In single-tooth
 * mode, segmentation needs the insertion direction and the preparation line in the item's local
 * frame. The file also handles the printed-marker file, side-file discovery, drop/search matching,
 * and a hook that reruns connector updates after the renderer moves.
 */
using Core3D_WinRT;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.JSONUtils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.SearchHost;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using DuetHttpClient;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppNotifications.Builder;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Vortice.Mathematics;

using static Dental.CAD.Logic.PrSt.PrintStudioCore;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioItem : TileItem,IDirectSearchable,IPrintStudioChecked, IPropertyChanged
    {
        #region Connectors

        //---------------------------------------------------------------
        private void SetPivotPoint()
        {
            // Without a renderer there is nothing to pivot, so the method returns and leaves
            // everything unchanged.
            RendererBase r = MeshRenderer;
            if (r == null) return;

            // In multi-teeth mode a pivot is set only when there is exactly one connector and both
            // first entries exist; otherwise pivot and axis are cleared.
            if (MultiTeeth.Value)
            {
                Vector3[] cp = ConnectorPoints.Value;
                Vector3[] ap = AxisPoints.Value;
                Vector3? p1 = ap?.ElementAtOrNullS(0);
                Vector3? p2 = cp?.ElementAtOrNullS(0);

                if (p1 != null && p2 != null && NumConnectors == 1)
                {
                    r.LocalPivotPoint = p2.Value;
                    // The rotation axis is the unnormalized vector from the pivot (the first
                    // connector point) to the first axis point.
                    r.LocalRotationAxis = p1.Value - r.LocalPivotPoint ?? null;
                }
                else
                {
                    r.LocalPivotPoint = null;
                    r.LocalRotationAxis = null;
                }
            }
            else
            {
                // ConnectorPoint and AxisPoint are nullable here, so if either is null the lifted
                // subtraction gives a null rotation axis.
                r.LocalPivotPoint = ConnectorPoint.Value;
                r.LocalRotationAxis = (AxisPoint.Value - r.LocalPivotPoint) ?? null;
            }
        }

        /// <summary>
        /// Forwards to DrawConnectorAsync with the current connector visibility and a final flag of
        /// true.
        /// </summary>
        private async Task ComputeConnectorPointsAsync(Vector3 cp, Vector3 ap, Vector3? pp, RendererBase r, PrintStudioPlunger plu,
            int c, CorelessMeshRenderer dst)
            => await DrawConnectorAsync(cp, ap, pp, r, plu, c, dst, IsConnectorVisible(), true);

        /// <summary>
        /// Returns, in order: the connector point in world space, the adjusted axis point, the
        /// plunger origin, three error flags, the multi-teeth flag and the minimum offset 0.00001.
        /// </summary>
        private (Vector3, Vector3, Vector3, bool, bool, bool, bool, float) ComputeConnectorPointsRaw(Vector3 cp, Vector3 ap, Vector3? pp, Matrix4x4 world, PrintStudioPlunger owner)
        {
            Vector3 cpW = Vector3.Transform(cp, world);
            Vector3 apW = Vector3.Transform(ap, world);
            Vector3 o = owner.CoreCSOrigin;
            Vector3 up = owner.CoreCSUp;
            // The up vector is normalized so that the dot-product projections below remove exactly
            // its vertical component.
            up = up.PatchedNormalize();

            // An explicit point pp replaces the axis point when editing is unconstrained or
            // multi-teeth, or in constrained single-tooth mode while FreeEditing is on.
            if ((!ConstrainedMode.Value || MultiTeeth.Value) && pp.HasValue) apW = pp.Value;
            else if (!MultiTeeth.Value && PrintStudioCore.Instance.FreeEditing.Value && ConstrainedMode.Value && pp.HasValue) apW = pp.Value;
            else
            {
                // Otherwise a ray leaves the connector point pointing away from the axis point and
                // hits the plunger plane; if it misses, the axis point sits 0.00001 from the
                // origin toward the connector.
                Ray f = new(cpW, (cpW - apW).PatchedNormalize());
                Plane plane = owner.CoreCSPlane;
                Vector3 intersect = default;
                if (f.Intersects(plane, ref intersect)) apW = intersect;
                else apW = o + (cpW - o).PatchedNormalize() * 0.00001f;
            }

            bool err3 = false;
            bool err1 = false;
            bool err2 = false;
            // Clamping applies only in constrained single-tooth mode; err2c is false whenever
            // editing is unconstrained or multi-teeth.
            bool err2c = !MultiTeeth.Value;
            if (!ConstrainedMode.Value) err2c = false;

            // l is the axis point's offset from the origin with its up component removed; with up
            // (0,0,1) and offset (3,4,2), l becomes (3,4,0) with length 5.
            Vector3 l = apW - o;
            l -= up * Vector3.Dot(up, l);
            float max = owner.ConnectorPointsRadius;

            // A horizontal offset beyond ConnectorPointsRadius is pulled back onto that radius;
            // radius 4 turns (3,4,0) into (2.4,3.2,0) and sets err2.
            if (l.Length() > max && err2c)
            {
                l = l.PatchedNormalize(); l *= max;
                apW = o + l;
                err2 = true;
            }

            // An offset almost at the origin is rescaled to length 0.00001, and err1 is set.
            if (l.Length() < 0.00001f && err2c)
            {
                l = l.PatchedNormalize(); l *= 0.00001f;
                apW = o + l;
                err1 = true;
            }

            // z is the connector point's horizontal offset from the origin, found the same way as
            // l.
            Vector3 z = cpW - o;
            z -= up * Vector3.Dot(up, z);

            // If the axis offset points away from or square to the connector side (dot ≤ 0), the
            // axis point goes just off the origin toward the connector side, and err1 is set.
            if (Vector3.Dot(l, z) <= 0 && err2c)
            {
                z = z.PatchedNormalize(); z *= 0.00001f;
                apW = o + 0.00001f * z;
                err1 = true;
            }
            else if (l.Length() > z.Length() && err2c)
            {
                // Reached when the axis point lies farther out than the connector horizontally: it
                // snaps to the connector's horizontal position, and err3 is set.
                apW = o + z;
                err3 = true;
            }
            return (cpW, apW, o, err1, err2, err3, MultiTeeth.Value, 0.00001f);
        }

        public async Task DestroyConnectorAsync()
        {
            // Clears both the single connector renderer and the array used in multi-teeth mode.
            await _connector.SetAsync((CorelessMeshRenderer)null, false, true, true);
            await _connectors.SetAsync((CorelessMeshRenderer[])null, false, true, true);
        }

        public async Task DestroyMeshRendererAsync()
        {
            // The core object is destroyed while its handle is still known, and only then is the
            // handle reset to Null.
            await App.Current.D3DMain.SafeDestroyObjectAsync(MeshHandle.Value);
            await MeshHandle.SetAsync(eDentalObject.Null, false, true, true);
        }

        private async Task UpdateConnectorAsync(RendererBase b)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            if (!MultiTeeth.Value)
            {
                // Single-tooth items whose renderer target is constrained to W_Row skip the
                // connector update after moving.
                if (b.Target.Constraints.Value == D3DApp.EConstraints.W_Row)
                {
                    return;
                }
            }
            await UpdateConnectorAsync();
        }

        public void InstallConnectorUpdater()
        {
            // The same method group is added and removed, so the delegates compare equal; each
            // call affects only the renderer current at that moment.
            MeshRenderer?.AfterMovingAsync.Add(UpdateConnectorAsync);
        }
        public void UninstallConnectorUpdater()
        {
            MeshRenderer?.AfterMovingAsync.Remove(UpdateConnectorAsync);
        }
        //---------------------------------------------------------------

        public async Task<eDentalObject?> DrawConnectorChannelAsync(Matrix4x4? m = null)
            => await DrawConnectorChannelAsync(ConnectorA.Value.GetValueOrDefault(),
                ConnectorB.Value.GetValueOrDefault(), m);

        public async Task<eDentalObject?> DrawConnectorChannelAsync(Vector3 p1, Vector3 p2, Matrix4x4? m = null)
        {
            // The source handle is read before segmentation runs.
            eDentalObject src = MeshHandle.Value;
            // Fills Segmentation only if it is empty, since SegmentationMask is passed to the
            // channel task below.
            await ComputeSegmentationAsync(false);
            var r = MeshRenderer;

            // With an explicit matrix, the endpoints are also transformed by it; without one, they
            // are taken as already in the renderer's world frame.
            Matrix4x4 world = m ?? r.VisibleWorld;

            if (m != null)
            {
                p1 = Vector3.Transform(p1, m.Value);
                p2 = Vector3.Transform(p2, m.Value);
            }

            PrintStudioPlunger plu = OwnerPlu.Value;

            // Once a layout exists, p2 slides along the p1→p2 line until its Z is 0.1 below the
            // plunger height; p1 (0,0,0), p2 (0,0,10) and height 5 give p2 (0,0,4.9).
            if (plu != null && PrintStudioCore.Instance.LayoutCreated.Value)
            {
                Vector3 line = (p2 - p1).PatchedNormalize();
                p2 -= line * (p2.Z - (plu.Height.Value - 0.1f)) / line.Z;
            }

            // The last argument is true only when no explicit matrix was given.
            var res = await PrintStudioTasks.DrawConnectorChannelAsync(src, world, SegmentationMask, p1, p2, m == null);
            if (res == null) return null;
            // A Maybe from the task marks the connector as possibly narrow; a null result returns
            // early and leaves the flag as it was.
            NarrowConnectorDetected.Set(res.Item2 == ETernary.Maybe, false);
            return res.Item1;
        }

        /// <summary>
        /// Each read copies the list into a new array.
        /// </summary>
        public int[] SegmentationMask { get => Segmentation.ToArray(); }

        public async Task<Vector3[]> GetPrepLineAsync()
            => await PrintStudioTasks.ComputePreparationLineAsync(this, TransformationToLocalCS());

        /// <summary>
        /// Moves OriginalCenter to the origin, then scales; the translation is applied first.
        /// </summary>
        public Matrix4x4 TransformationToLocalCS()
            => Matrix4x4.CreateTranslation(-OriginalCenter.Value) * Matrix4x4.CreateScale(OriginalOrActualScaling);

        private float ActualScaling => Scaling.Value * PrintStudioCore.Instance.Scaling.Value;
        /// <summary>
        /// A stored OriginalScaling wins; otherwise the item scaling times the core scaling, so 1.2
        /// and 1.05 give 1.26.
        /// </summary>
        public float OriginalOrActualScaling => OriginalScaling.Value ?? ActualScaling;

        public async Task UniteGeometryAsync()
        {
            RendererBase r = MeshRenderer;
            if (r == null)
            {
                RunningLog.Instance.WriteLine("{0} *** PrintItem does not have active renderer!", nameof(UniteGeometryAsync));
                return;
            }

            // The current visible world matrix is used both for connector points and for
            // transforming the mesh copy.
            Matrix4x4 m = r.VisibleWorld;
            IEnumerable<Vector3> cs;
            IEnumerable<Vector3> cs2;

            if (MultiTeeth.Value)
            {
                Vector3[] cps = ConnectorPoints.Value;
                Vector3[] cbs = ConnectorsB.Value;

                if (cps == null || cbs == null || cps.Length != cbs.Length)
                {
                    RunningLog.Instance.WriteLine("{0} *** PrintItem does not have a cylinder information!", nameof(UniteGeometryAsync));
                    return;
                }

                // Multi-teeth connector points are moved into world space here, while ConnectorsB
                // values are used as stored.
                cs = cps.Select((Vector3 cp) => Vector3.Transform(cp, m)).ToArray();
                cs2 = cbs;
            }
            else
            {
                Vector3? ca = ConnectorA.Value;
                Vector3? cb = ConnectorB.Value;

                if (ca == null || cb == null)
                {
                    RunningLog.Instance.WriteLine("{0} *** PrintItem does not have a cylinder information!", nameof(UniteGeometryAsync));
                    return;
                }
                // In single-tooth mode, ConnectorA and ConnectorB go to the channel draw
                // untransformed.
                cs = (Vector3[])[ca.Value];
                cs2 = (Vector3[])[cb.Value];
            }

            // Only the logged failure paths set fail; the finally then clears all three handles so
            // that no partial set of results stays stored.
            bool fail = false;
            try
            {
                if (MultiTeeth.Value)
                {
                    var cylinders = new eDentalObject[cs.Count()];
                    for (int i = 0; i < cs.Count(); i++)
                    {
                        Vector3 d1 = cs.ElementAt(i); Vector3 d2 = cs2.ElementAt(i);

                        // Called without a matrix, so the renderer's VisibleWorld is used and the
                        // points are not transformed again.
                        eDentalObject? cylinder_ = await DrawConnectorChannelAsync(d1, d2);
                        eDentalObject cylinder = cylinder_.GetValueOrDefault();
                        // A single null cylinder aborts the whole loop; cylinders made before it
                        // are never stored.
                        if (cylinder.IsNull())
                        {
                            RunningLog.Instance.WriteLine("{0} *** Creation of a new cylinder mesh handle failed", nameof(UniteGeometryAsync));
                            fail = true;
                            return;
                        }

                        cylinders[i] = cylinder;
                    }
                    // The array is stored only after every cylinder succeeded.
                    await CylindersHandles.SetAsync(cylinders, false, true, true);
                }
                else
                {
                    eDentalObject? cylinder_ = await DrawConnectorChannelAsync
                        (cs.ElementAt(0), cs2.ElementAt(0));
                    eDentalObject cylinder = cylinder_.GetValueOrDefault();
                    if (cylinder.IsNull())
                    {
                        RunningLog.Instance.WriteLine("{0} *** Creation of a new cylinder mesh handle failed", nameof(UniteGeometryAsync));
                        fail = true;
                        return;
                    }
                    await CylinderHandle.SetAsync(cylinder, false, true, true);
                }

                eDentalObject copy = await Dental.VisLib.Core.Tools.CreateObjectAsync(eDentalObject.MESH);
                if (copy.IsNull())
                {
                    RunningLog.Instance.WriteLine("{0} *** Creation of a new copy mesh handle failed", nameof(UniteGeometryAsync));
                    fail = true;
                    return;
                }

                // The copy handle is stored before filling it, so the finally can clear it if
                // copying or transforming fails.
                await TransformedHandle.SetAsync(copy, false, true, true);

                // The mesh is copied, then the copy is transformed by the world matrix, so the
                // copy is in world space while MeshHandle stays local.
                if (!await Dental.VisLib.Core.Tools.Copy([MeshHandle.Value], [copy]).WaitUntilFinishedAndReportStatusEx())
                {
                    RunningLog.Instance.WriteLine("{0} *** Copying mesh to mesh failed", nameof(UniteGeometryAsync));
                    fail = true;
                    return;
                }

                if (!await Dental.VisLib.Core.Tools.Transform(m, [copy]).WaitUntilFinishedAndReportStatusEx())
                {
                    RunningLog.Instance.WriteLine("{0} *** Transforming mesh failed", nameof(UniteGeometryAsync));
                    fail = true;
                    return;
                }
            }
            finally
            {
                if (fail)
                {
                    await CylinderHandle.SetAsync(eDentalObject.Null, false, true, true);
                    await CylindersHandles.SetAsync(null, false, true, true);
                    await TransformedHandle.SetAsync(eDentalObject.Null, false, true, true);
                }
            }
        }

        public async Task SetAsPrintedAsync()
        {
            LTSFile file = Source.Value;
            if (file == null) return;

            // The flag changes before the marker file is written; the marker is an empty file with
            // PRINTED_EXTENSION next to the source.
            AlreadyPrinted.Set(true);
            await DataStorage.ZeroFileAsync(file, Constants.PRINTED_EXTENSION);
        }

        public async Task ResetAsPrintedAsync()
        {
            LTSFile file = Source.Value;
            if (file == null) return;

            // Resetting deletes that marker file; the delete is only attempted, and failures are
            // not raised here.
            AlreadyPrinted.Set(false);
            await DataStorage.TryDeleteAsync(file, Constants.PRINTED_EXTENSION);
        }

        /// <summary>
        /// Discover additional files related to this item
        /// </summary>
        public async Task DiscoverExtFilesAsync(bool recompute = true)
        {
            LTSFile lazyFile = Source.Value;
            if (lazyFile == null) return;

            // Folder with this object
            LTSFolder lazyFolder = await lazyFile.GetParentAsync();
            if (lazyFolder == null) return;

            // List of files in this folder
            List<LTSFile> files = await lazyFolder.GetFilesAsync();

            // Extension filtering
            PrintStudioCore core = PrintStudioCore.Instance;
            // Without an IOWatcher, every file in the folder counts as an additional file.
            SetExtFiles(files.Where(
                (LTSFile file) => core.IOWatcher?.MatchesAdditionalFiles(file) ?? true).ToArray());

            await ProcessExtFilesAsync(recompute);
        }

        /// <summary>
        /// Reads the additional files: the preview image and the printed marker always, and with
        /// recompute also the construction info and precomputed data, whose values replace the
        /// item's own. The item then counts as computed.
        /// </summary>
        public async Task ProcessExtFilesAsync(bool recompute)
        {
            LTSFile source = Source.Value;
            // Only a balancing item goes without a source; its data come from the mass alone.
            if (source == null && BalancingMass.Value == null) return;
            var (_, _, printed, imageFile, ci, pc) = await LoadSideInfoAsync(source, ExtFilesSnapshot, source?.Name,
                source?.UtcDateTime ?? DateTimeOffset.MinValue, BalancingMass.Value);
            BitmapFilePath.Set(imageFile);
            AlreadyPrinted.Set(printed);
            if (recompute)
            {
                // The precomputed data win over the construction info, as on import.
                CacheData f = new();
                f.Merge(ci);
                f.Merge(pc);
                ApplyCacheData(f);
            }
            // The item is marked computed even when recompute is false and only the image and
            // printed state were refreshed.
            Computed.Set(true);
        }

        //--------------------------------------------------------------
        public bool MatchSearch(ISearchHost host)
            => DisplayName.MatchSearch(host);

        public bool MatchDrop(ISearchHost host, string s)
        {
            // An empty or whitespace drop value matches every item.
            if (string.IsNullOrWhiteSpace(s)) return true;

            string mat = MaterialUI.SearchValue(host);
            if (string.Equals(mat, s)) return true;
            // The group is matched only when the layout is not rectangular.
            if (!PrintStudioCore.Instance.Rectangular.Value && string.Equals(Group.Value, s)) return true;

            if (!PrintStudioCore.Instance.MakeColorChecks) return false;
            string col = ToothColor.SearchValue(host);
            // With color checks, the drop value must equal material and color joined by one space,
            // for example "Zr A2".
            return string.Equals(mat + " " + col, s);
        }
        //--------------------------------------------------------------

        [JsonIgnore] public IRelayCommand UnassignCmd { get; }
        [JsonIgnore] public IRelayCommand OpenMeshEditorCommand { get; }
        [JsonIgnore] public IRelayCommand DeleteCmd { get; }
        /// <summary>
        /// The automatic flag is forwarded unchanged to the core.
        /// </summary>
        private Task UnassignImplAsync(bool automatic = false)
            => PrintStudioCore.Instance.UnassignItemAsync(this, automatic);
        public Task DeleteImplAsync(bool automatic = false)
            => PrintStudioCore.Instance.DeleteItemAsync(this, automatic);
        [JsonIgnore] public IRelayCommand ClickCmd { get; }

        //--------------------------------------------------------------

        public async Task SuggestConnectorChannelDirectionAsync()
        {
            eDentalObject src = MeshHandle.Value;
            Vector3? ax;
            // A balancing item points its axis at the negated connector point, toward the local
            // origin; other items ask the task for a direction.
            if (BalancingMass.Value != null) ax = -ConnectorPoint.Value; else
                ax = await PrintStudioTasks.SuggestConnectorChannelDirectionAsync(src, ConnectorPoint.Value);
            AxisPoint.Set(ax);

            XElement content = null;
            if (ax != null)
            {
                content = PointRenderer.GenerateXMLOf
                    (ax.Value, 0, "axispointrequirement");
            }
            // XML is generated only for a non-null axis point; otherwise the stored XML becomes
            // null.
            AxisPointXML.Set(content?.ToString());
        }

        public float ComputeConnectorHeight(Matrix4x4 m, float connectorL)
        {
            if (MultiTeeth.Value)
            {
                // Multi-teeth connectors use a fixed 45° slope, so the height is about 0.7071
                // times connectorL.
                return MathF.Sin(MathF.PI / 4) * connectorL;
            }

            RendererBase r = MeshRenderer;
            Vector3? cp = ConnectorPoint.Value;
            Vector3? ap = AxisPoint.Value;

            // The renderer is not used below, but a missing renderer still gives height 0.
            if (r == null) return 0.0f;
            if (cp == null) return 0.0f;
            if (ap == null) return 0.0f;

            Vector3 p1 = Vector3.Transform(cp.Value, m);
            Vector3 p2 = Vector3.Transform(ap.Value, m);

            Vector3 vec = p2 - p1;

            // Height is sin of the elevation from connector to axis point times connectorL; vec
            // (3,0,4) gives sin 0.8, and with L 10 the height is 8.
            return (float)(Math.Sin(Math.Atan2(vec.Z, vec.XY().Length())) * connectorL);
        }

        public Vector3 GetInsertionDirection()
        {
            // TransformNormal applies only the matrix's linear part, so the direction is not
            // translated.
            Matrix4x4 m = CI_M.Value?.Cvt() ?? Matrix4x4.Identity;
            var normal = Vector3.TransformNormal(InsertionDirection.Value, m);
            // An override is used as is; otherwise the transformed direction is negated. The
            // factor flag flips either one, so (0,0,1) with identity gives (0,0,-1), or (0,0,1)
            // when the flag is set.
            return (OverriddenInsertionDirection.Value ?? -normal) * (InsertionDirectionFactor.Value ? -1 : 1);
        }

        //--------------------------------------------------------------
        public async Task ComputeSegmentationAsync(bool enforce = false)
        {
            // Cached: nothing is recomputed unless enforced or empty, so an empty result is
            // computed again on each call.
            if (!enforce && Segmentation.Any()) return;

            if (MultiTeeth.Value)
            {
                Segmentation.Clear();
                // Multi-teeth meshes get 255 for every vertex; if the counts cannot be read, the
                // list stays empty.
                if (await Tools.Tools.GetMeshCounts(MeshHandle.Value).WaitUntilFinishedAndGetResult() is Tools.Tools.MeshCounts mc) Segmentation.AddRange(Enumerable.Range(0, (int)mc.Vertices).Select((int v) => 255));
                return;
            }

            Vector3 insertion = GetInsertionDirection();
            Vector3[] prepLine = await GetPrepLineAsync();

            Segmentation.Clear();
            if (prepLine?.Any() == true)
            {
                // The region is segmented along the preparation line with the insertion direction
                // and a 0.100 tolerance; a null result counts as empty.
                int[] segmentation = await PrintStudioTasks.SegmentMeshRegionAsync
                    (MeshHandle.Value, prepLine, insertion, 0.100f) ?? [];
                Segmentation.AddRange(segmentation);
            }
        }

        /// <summary>
        /// Marked obsolete as an error, so any call to it stops the build.
        /// </summary>
        [Obsolete("Code sample", true)]
        public async Task DumpAsync()
        {
            Vector3 insertion = GetInsertionDirection();
            Vector3[] prepLine = await GetPrepLineAsync();

            // My model
            MeshData geo1 = await Dental.VisLib.Core.Tools.GetMesh(MeshHandle.Value).WaitUntilFinishedAndGetResultEx();
            D3DApp target = App.Current.D3DMain;
            Geometry g = new(string.Empty,false);
            // Writes the preparation line, a marker point at (10,0,0), a unit insertion segment
            // starting there and the mesh into ZResult.stl in the local folder.
            g.AppendPolyline(prepLine, true);
            g.AppendPoint(new Vector3(10, 0, 0));
            g.AppendLine(new Vector3(10, 0, 0), new Vector3(10, 0, 0) + insertion);
            g.AppendMeshEx(geo1);

            LTSFolder local = await DataStorage.LocalFolder.GetLTSAsync();
            string root = DataStorage.MakeFolderPath(local.Path);

            await target.GeometryManager.Write(root + "ZResult.stl", g);
        }
        //--------------------------------------------------------------
        public async Task SyncMeshBackAsync()
        {
            RendererBase r = MeshRenderer;
            if (r == null) return;

            // The renderer's mesh is uploaded back to the core object; without a renderer nothing
            // happens.
            await Dental.VisLib.Core.Tools.UploadMeshToCoreAsync(r, false); // renderer gets uploaded
        }
        //--------------------------------------------------------------

        #endregion
    }
}
