/*
 * Keeps a print-studio item's mesh, connectors and collision flags in step with where the item is
 * placed. SwitchInteractionModeAsync rebuilds the plunger points and connector geometry, either
 * for each connector (multi-teeth) or for the single connector, and clears the connector warnings
 * and the exact-mass accumulator around that pass. UpdateRenderer recolours flagged vertices and
 * then runs the platform and seam-line checks. Each check calls SyncBoundingBodies with a counting
 * set of bodies and reads ComputeBBCounts, and UpdateBoundingBodies syncs the display set
 * afterwards. Platform counting can be put off through _needsCompleteCA and finished later by
 * CompleteCA.
 */
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.SearchHost;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Vortice.Mathematics;
using static Dental.CAD.Logic.PrSt.PrintStudioCore;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked
    {
        #region Connectors

        /// <summary>
        /// When resetPts is true, the stored plunger points are cleared first. In free
        /// (non-constrained) mode they are then rebuilt from the connector and axis points. All
        /// connector geometry is then recomputed, and the accumulated exact mass usage is
        /// published.
        /// </summary>
        public async Task SwitchInteractionModeAsync(bool resetPts)
        {
            var r = MeshRenderer; if (r is null) return;
            var multiTeeth = MultiTeeth.Value;
            if (resetPts)
            {
                // Cleared before rebuilding so ComputeConnectorPointsRaw below gets no old plunger
                // point (it is passed null) and derives a new one.
                PlungerPoint.Set(null, enforce: true);
                PlungersPoints.Set(null, enforce: true);
                if (!ConstrainedMode.Value)
                {
                    var world = r.VisibleWorld;
                    if (multiTeeth)
                        for (int c = 0, nc = NumConnectors; c < nc; c++)
                        {
                            var plu = GetConnector2Plunger(c); if (plu is null) continue;
                            if (ConnectorPoints.Value?.ElementAtOrNullS(c) is { } cp &&
                                AxisPoints.Value?.ElementAtOrNullS(c) is { } ap)
                            {
                                // Only Item2, the connector end point in world space, is kept.
                                // SetPlungerPointFromGlobal stores it with fixAll.
                                var globalB = ComputeConnectorPointsRaw(cp, ap, null,
                                    world, plu).Item2;
                                SetPlungerPointFromGlobal(globalB, plu, c, fixAll: true);
                            }
                        }
                    else
                    {
                        var plu = OwnerPlu.Value;
                        if (plu is not null &&
                            ConnectorPoint.Value is { } cp &&
                            AxisPoint.Value is { } ap)
                        {
                            var globalB = ComputeConnectorPointsRaw(cp, ap, null,
                                world, plu).Item2;
                            SetPlungerPointFromGlobal(globalB, plu, -1, fixAll: true);
                        }
                    }
                }
            }
            // Warning texts are reset to empty so the connector computations below start with no
            // stale messages.
            TooShortConnector.Set(string.Empty, enforce: true);
            TooLongConnector.Set(string.Empty, enforce: true);
            BadAngleConnector.Set(string.Empty, enforce: true);
            ForcedConnectorMin.Set(string.Empty, enforce: true);
            ForcedConnectorMax.Set(string.Empty, enforce: true);
            ForcedConnectorBounds.Set(string.Empty, enforce: true);
            // The field is locked on the MultiTeethExactMassUsage object and zeroed before the
            // per-connector pass. After the pass it is read back under the same lock.
            lock (MultiTeethExactMassUsage)
            {
                _multiTeethExactMassUsage = 0f;
            }
            if (multiTeeth)
                for (int c = 0, nc = NumConnectors; c < nc; c++)
                {
                    var plu = GetConnector2Plunger(c); if (plu is null) continue;
                    if (ConnectorPoints.Value?.ElementAtOrNullS(c) is { } cp &&
                        AxisPoints.Value?.ElementAtOrNullS(c) is { } ap &&
                        _connectors.Value?.ElementAtOrNullC(c) is { } connector)
                    {
                        // Each connector passes its own entry of PlungersPoints, which may be
                        // null, and its index c. Connectors with a missing plunger, point or
                        // renderer are skipped.
                        await ComputeConnectorPointsAsync(cp, ap, PlungersPoints.Value?.ElementAtOrNullN(c),
                            r, plu, c, connector);
                    }
                }
            else
            {
                var plu = OwnerPlu.Value; if (plu is null) return;
                if (ConnectorPoint.Value is not { } cp) return;
                if (AxisPoint.Value is not { } ap) return;
                // Single-tooth mode uses index -1 and the single connector renderer.
                await ComputeConnectorPointsAsync(cp, ap, PlungerPoint.Value,
                    r, plu, -1, _connector.Value);
            }
            var contribution = 0f;
            lock (MultiTeethExactMassUsage)
            {
                contribution = _multiTeethExactMassUsage;
            }
            // Publishes whatever value the connector computations left in the field, reset to 0
            // above.
            MultiTeethExactMassUsage.Set(contribution, enforce: true);
        }

        /// <summary>
        /// Counts connectors by ConnectorPoints alone. Returns 0 when the array is null.
        /// </summary>
        public int NumConnectors => ConnectorPoints.Value?.Length ?? 0;
        /// <summary>
        /// Picks the stored plunger point (the single one, or entry c in multi-teeth mode) and
        /// passes it through FixPlungerPoint without fixAll. The result is null when no point is
        /// stored for c.
        /// </summary>
        private Vector3? GetPlungerPointInGlobal(PrintStudioPlunger plu, int c)
        {
            Vector3? ppl;
            if (!MultiTeeth.Value) ppl = PlungerPoint.Value;
            else ppl = PlungersPoints.Value?.ElementAtOrNullN(c);
            return FixPlungerPoint(ppl, plu, c, false);
        }
        /// <summary>
        /// Passes the point through FixPlungerPoint, then stores it in the slot that matches the
        /// current mode. In multi-teeth mode, c selects the array entry.
        /// </summary>
        private void SetPlungerPointFromGlobal(Vector3? pt, 
            PrintStudioPlunger plu, int c, bool fixAll = false)
        {
            var ppl = FixPlungerPoint(pt, plu, c, fixAll);
            if (MultiTeeth.Value)
            {
                var arr = PlungersPoints.Value;
                // EnsureCapacity is called with c + 1 before index c is written. The array is then
                // set again with enforce: true.
                Dental.Utils.Extensions.EnsureCapacity(ref arr, c + 1);
                arr[c] = ppl;
                PlungersPoints.Set(arr, enforce: true);
            }
            else
            {
                PlungerPoint.Set(ppl, enforce: true);
            }
        }

        #endregion
        #region Other

        private async Task OpenFolderAsync() =>
            await (Source.Value is { } ? DataStorage.LaunchFolderAsync(Source.Value) : Task.CompletedTask);

        /// <summary>
        /// Vertex recolouring happens only on non-rectangular platforms. The collision checks and
        /// bounding-body sync run whenever a renderer exists.
        /// </summary>
        public unsafe void UpdateRenderer(bool updateCounts = true)
        {
            var r = MeshRenderer;
            if (r is not null)
            {
                if (!PrintStudioCore.Instance.Rectangular.Value)
                {
                    var white = new Color(255, 255, 255, 255); var cInsta = StyleManager.Instance.GetColor("Builder:Issue:InstablePoints"); var cAirTraps = StyleManager.Instance.GetColor("Builder:Issue:AirTraps");
                    var vtxVec = r.ExtVertices;
                    var vC = vtxVec.Length;
                    // The vertex array is pinned so colours can be rewritten in place through a
                    // pointer.
                    fixed (Vertex* vtxArr = vtxVec)
                    {
                        // Every vertex goes back to white first, so tints from an earlier call do
                        // not add up.
                        for (var i = 0; i < vC; i++)
                        {
                            var v = vtxArr[i];
                            v.Color = white;
                            vtxArr[i] = v;
                        }
                        foreach (var ix in _overhang)
                        {
                            // Indices at or past the vertex count are ignored.
                            if (ix >= vC) continue;
                            var v = vtxArr[ix];
                            // Each channel is multiplied by the issue colour over 255. White
                            // becomes the issue colour exactly. A vertex in both lists gets both
                            // tints multiplied, e.g. 200 then 100 gives 200*100/255 = 78 with
                            // integer division.
                            v.Color = new((v.Color.R * cInsta.R / 255), (v.Color.G * cInsta.G / 255), (v.Color.B * cInsta.B / 255), (int)v.Color.A);
                            vtxArr[ix] = v;
                        }
                        foreach (var ix in _airBubbles)
                        {
                            if (ix >= vC) continue;
                            var v = vtxArr[ix];
                            v.Color = new((v.Color.R * cAirTraps.R / 255), (v.Color.G * cAirTraps.G / 255), (v.Color.B * cAirTraps.B / 255), (int)v.Color.A);
                            vtxArr[ix] = v;
                        }
                    }
                    r.UpdateVertexBuffer(false, false, false);
                }
                // Both checks are run with updateBBVis false, and the display bodies are synced
                // once at the end.
                CollideWithPlatform(false, updateCounts);
                CollideWithSeamLine(false);
                UpdateBoundingBodies();
            }
        }

        /// <summary>
        /// Syncs the platform and avoidance-zone bodies with their non-counting flags, which
        /// replaces any counting set left by a collision check.
        /// </summary>
        public void UpdateBoundingBodies()
        {
            var r = MeshRenderer;
            if (r is not null)
            {
                var l = GetPlatformBodies(false);
                l.AddRange(GetAvoidanceZoneBodies(false));
                r.SyncBoundingBodies(l);
            }
        }

        /// <summary>
        /// Returns true when the renderer counts any platform-body hit. With updateCounts false, it
        /// only records that counting is still owed, leaves PartialCollisionsDetected unchanged and
        /// returns false.
        /// </summary>
        public bool CollideWithPlatform(bool updateBBVis, bool updateCounts = true)
        {
            var r = MeshRenderer;
            if (r is null) { PartialCollisionsDetected.Set(false, enforce: true); if (updateBBVis) UpdateBoundingBodies(); return false; }
            r.SyncBoundingBodies(GetPlatformBodies(true));
            // _needsCompleteCA is raised atomically. CompleteCA later does the counting.
            if (!updateCounts) { Interlocked.Increment(ref _needsCompleteCA); if (updateBBVis) UpdateBoundingBodies(); return false; }
            var pcd = r.ComputeBBCounts() != 0;
            PartialCollisionsDetected.Set(pcd, enforce: true);
            if (updateBBVis) UpdateBoundingBodies();
            return pcd;
        }
        /// <summary>
        /// Same pattern as CollideWithPlatform, but against the avoidance zone, and counting is
        /// never deferred.
        /// </summary>
        public bool CollideWithSeamLine(bool updateBBVis)
        {
            var r = MeshRenderer;
            if (r is null) { SeamLineCollisionsDetected.Set(false, enforce: true); if (updateBBVis) UpdateBoundingBodies(); return false; }
            r.SyncBoundingBodies(GetAvoidanceZoneBodies(true));
            var slcd = r.ComputeBBCounts() != 0;
            SeamLineCollisionsDetected.Set(slcd, enforce: true);
            if (updateBBVis) UpdateBoundingBodies();
            return slcd;
        }

        /// <summary>
        /// Empty unless the owning platform exists and is rectangular.
        /// </summary>
        private List<BoundingBodyCPU> GetAvoidanceZoneBodies(bool forComputing)
        {
            var ret = new List<BoundingBodyCPU>();
            var pla = OwnerPla.Value;
            if (pla is { Rectangular.Value: true })
            {
                ret.AddRange(pla.GetAvoidanceZone(true));
            }
            return ret;
        }

        /// <summary>
        /// Builds subtractive bodies that mark where the mesh leaves the allowed print volume. With
        /// forCounting, each cylinder and plane also carries the COUNT op.
        /// </summary>
        private List<BoundingBodyCPU> GetPlatformBodies(bool forCounting)
        {
            var ret = new List<BoundingBodyCPU>();
            var pla = OwnerPla.Value;
            var plu = OwnerPlu.Value;
            if (pla is { Rectangular.Value: true })
            {
                // A rectangular platform supplies its own body.
                ret.Add(pla.GetPlatformBoundingBody(forCounting));
            }
            var mod = forCounting ? BoundingBodyGPU.EOp.COUNT : BoundingBodyGPU.EOp.NONE;
            if (pla is { Rectangular.Value: false })
            {
                // Round platform: a cylinder from Shift up by Height, plus a horizontal plane at
                // the first plunger's height (0 when the platform has no plungers).
                var pl = pla.Plungers.FirstOrDefault(); var po = pla.Shift.Value ?? Vector3.Zero;
                ret.Add(new BoundingCylinder()
                {
                    Radius = pla.Radius.Value,
                    PointA = po,
                    PointB = po + new Vector3(0, 0, pla.Height.Value),
                    Op = BoundingBodyGPU.EOp.SUBTRACT | mod,
                    Color = CollidingColor,
                });
                ret.Add(new BoundingPlane()
                {
                    Center = new(0, 0, pl?.Height.Value ?? 0),
                    Normal = Vector3.UnitZ,
                    Op = BoundingBodyGPU.EOp.SUBTRACT | mod,
                    Color = CollidingColor,
                });
            }
            if (plu is null) return ret;
            // With an owning plunger, the same cylinder-and-plane pair is added again. This time
            // it uses the plunger's parent platform and the plunger's own height.
            pla = plu.Parent;
            {
                var po = pla.Shift.Value ?? Vector3.Zero;
                ret.Add(new BoundingCylinder()
                {
                    Radius = pla.Radius.Value,
                    PointA = po,
                    PointB = po + new Vector3(0, 0, pla.Height.Value),
                    Op = BoundingBodyGPU.EOp.SUBTRACT | mod,
                    Color = CollidingColor,
                });
                ret.Add(new BoundingPlane()
                {
                    Center = new(0, 0, plu.Height.Value),
                    Normal = Vector3.UnitZ,
                    Op = BoundingBodyGPU.EOp.SUBTRACT | mod,
                    Color = CollidingColor,
                });
            }
            return ret;
        }

        #endregion
        #region API

        /// <summary>
        /// Runs only when counting was deferred. Exchange resets the flag to 0 in one step, so
        /// several deferrals lead to one run and concurrent callers cannot both run it.
        /// </summary>
        public void CompleteCA()
        {
            if (Interlocked.Exchange(ref _needsCompleteCA, 0) == 0) return;
            CollideWithPlatform(false, true);
            CollideWithSeamLine(false);
            UpdateBoundingBodies();
        }

        /// <summary>
        /// Returns a zero box without a renderer. withPostWorld uses the stored post-world and
        /// takes precedence over an explicit postWorld. With System.Numerics row vectors, the world
        /// transform is applied first and the post-world second.
        /// </summary>
        public QuickBoundingBox GetBoundingBox(bool withPostWorld = false, Matrix4x4? postWorld = null)
        {
            var r = MeshRenderer;
            if (r is null) return new(Vector3.Zero, Vector3.Zero);
            var m = MeshRendererWorld.Value.Cvt();
            if (withPostWorld)
            {
                m *= MeshRendererPostWorld.Value.Cvt();
            }
            else if (postWorld is { } pw)
            {
                m *= pw;
            }
            return new(r.ExtVertices.Select(v => Vector3.Transform(v.Position, m)));
        }

        /// <summary>
        /// Moves the item by shift. The stored object is compensated, the translation is appended
        /// after the post-world, and each plunger point and backup is shifted. Null entries stay
        /// null.
        /// </summary>
        public async Task CompensateAsync(Vector3 shift)
        {
            await PrintStudioPlatform.CompensateObjectAsync(shift, TransformedHandle.Value);
            {
                var world = MeshRendererPostWorld.Value.Cvt();
                world *= Matrix4x4.CreateTranslation(shift);
                MeshRendererPostWorld.Set(world.Cvt(), enforce: true);
            }
            if (PlungerPoint.Value is { } ppl)
            {
                PlungerPoint.Set(ppl + shift, enforce: true);
            }
            if (PlungerPointBackup.Value is { } pplBackup)
            {
                PlungerPointBackup.Set(pplBackup + shift, enforce: true);
            }
            if (PlungersPoints.Value is { Length: > 0 } ppd)
            {
                var arr = ppd.Select(p => p is { } p2 ? p2 + shift : (Vector3?)null).ToArray();
                PlungersPoints.Set(arr, enforce: true);
            }
            if (PlungersPointsBackup.Value is { Length: > 0 } ppdBackup)
            {
                var arr = ppdBackup.Select(p => p is { } p2 ? p2 + shift : (Vector3?)null).ToArray();
                PlungersPointsBackup.Set(arr, enforce: true);
            }
            if (MeshRenderer is { } r)
            {
                // The renderer gets the new matrices before UpdateConnectorAsync is awaited, so
                // the connector is rebuilt against the shifted placement.
                r.World = MeshRendererWorld.Value.Cvt();
                r.CurrentMoveWorld = MeshRendererPostWorld.Value.Cvt();
                await UpdateConnectorAsync();
                r.GlobalPivotPoint = r.GlobalPivotPoint + shift;
            }
        }

        /// <summary>
        /// Fails when a non-rectangular setup has no volume, or when there is neither a source nor
        /// a balancing mass.
        /// </summary>
        public bool MinimalCheck()
        {
            if (!Volume.Value.HasValue && !PrintStudioCore.Instance.Rectangular.Value) return false;
            if (Source.Value is null && !BalancingMass.Value.HasValue) return false;
            return true;
        }
        /// <summary>
        /// Only constrained single-tooth items that have both a connector and an axis point are
        /// checked, and anything else is accepted. The new world is rejected if any vertex rises
        /// more than 2 above the platform origin height, or if the connector is too flat.
        /// </summary>
        public bool ValidateNewWorld(Matrix4x4 world, PrintStudioPlunger plu, int c)
        {
            if (!ConstrainedMode.Value) return true;
            if (MultiTeeth.Value) return true;
            var cp = ConnectorPoint.Value; if (cp is null) return true;
            var ap = AxisPoint.Value; if (ap is null) return true;
            var r = MeshRenderer;
            if (r is not null)
            {
                var maxHeight = PlatformOrigin.Height.Value + 2;
                if (r.ExtVertices.Any(v =>
                {
                    var pos = Vector3.Transform(v.Position, world);
                    return pos.Z > maxHeight;
                })) return false;
            }
            var ppl = GetPlungerPointInGlobal(plu, c);
            var (globalA, globalB, _, a1, a2, a3, a4, _) = ComputeConnectorPointsRaw(cp.Value, ap.Value, ppl, world, plu);
            var diff = globalA - globalB;
            // Angle of A minus B above the horizontal. For a diff of (1,0,1) it is 45 degrees and
            // passes. For (3,0,1) it is about 18.4 degrees and fails. A negative Z always fails.
            var ang = Math.Atan2(diff.Z, diff.XY().Length());
            return ang >= 0.3490658503988659; // 20 degrees
        }

        /// <summary>
        /// True when r is this item's mesh renderer, its single connector, or any of its
        /// multi-teeth connectors.
        /// </summary>
        public bool MatchRenderer(RendererBase r)
        {
            if (r is null) return false;
            if (MeshRenderer == r || _connector.Value == r ||
                (_connectors.Value?.Any(check => r == check) ?? false)) return true;
            return false;
        }

        protected override async Task AfterUpdateAsync()
        {
            await base.AfterUpdateAsync();
            {
                // Each pending collection is copied out and cleared. The target property is set
                // only when something was pending, so an empty batch keeps the earlier value.
                var sug = PreparationArea.ToArray(); PreparationArea.Clear();
                if (sug.Length > 0) PreparationAreaEx.Set(sug, enforce: true);
            }

            {
                var sug = PreparationLine.ToArray(); PreparationLine.Clear();
                if (sug.Length > 0) PreparationLineA.Set(sug, enforce: true);
            }

            {
                var sug = PreparationLineEx.ToArray(); PreparationLineEx.Clear();
                if (sug.Length > 0) PreparationLineExA.Set(sug, enforce: true);
            }

            {
                var sug = OpenBoundaries.ToArray(); OpenBoundaries.Clear();
                if (sug.Length > 0) OpenBoundariesEx.Set(sug, enforce: true);
            }

            BitmapFilePath.Set(null, enforce: true);
            MainHandle.Set(Source.Value, enforce: true);
            // Single-tooth items are forced into constrained mode unless free editing is enabled.
            if (!MultiTeeth.Value && !PrintStudioCore.Instance.FreeEditing.Value) ConstrainedMode.Set(true, enforce: true);
            await DiscoverExtFilesAsync(false);
        }
        /// <summary>
        /// Lazily yields the mesh, transformed and cylinder handles, then each cylinder handle,
        /// skipping null ones.
        /// </summary>
        public IEnumerable<eDentalObject> EnumDentalObjects()
        {
            eDentalObject h;
            h = MeshHandle.Value; if (!(h.IsNull())) yield return h;
            h = TransformedHandle.Value; if (!(h.IsNull())) yield return h;
            h = CylinderHandle.Value; if (!(h.IsNull())) yield return h;
            var hs = CylindersHandles.Value;
            foreach (var h2 in hs)
            {
                h = h2; if (!(h.IsNull())) yield return h;
            }
        }

        private void OnSelectedProjectsChanged()
        {
            var core = PrintStudioCore.Instance;
            // True when this item is not among the selected items. The single-action button is
            // enabled only in that case.
            var isEmpty = !core.SelectedItems.Result.UI.Any(o => o == this);
            IsSingleActionButtonEnabled.Set(isEmpty, enforce: true);
        }

        #endregion
        #region AdditionalClone

        /// <summary>
        /// Copies the base state into a fresh item and marks it as new, with a custom orientation.
        /// </summary>
        public PrintStudioItem DeepCopy()
        {
            var ret = new PrintStudioItem(default);
            base.FullCopyTo(ret);
            ret.NewItem.Set(true, enforce: true);
            ret.CustomOrientation.Set(true, enforce: true);
            return ret;
        }

        #endregion
    }
}
