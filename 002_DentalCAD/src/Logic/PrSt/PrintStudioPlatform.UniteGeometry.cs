/*
 * Builds the platform's united print mesh from its items and plungers, choosing between two
 * pipelines by `Rectangular`. In rectangular mode, each item's reloaded renderer is concatenated
 * into one point/triangle list with per-item vertex ranges, scaled in XY, and pushed into a fresh
 * core mesh handle whose index maps are kept. Otherwise, plungers and items first unite their own
 * geometry. A lone plunger's meshes are then handed over directly; with more parts, a scene of
 * plunger handles, connector cylinders and item handles is summed or merged into a new handle and
 * read back. Both paths release per-part handles in `finally` blocks and roll back platform state
 * when `withErrors` is set.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.System;
using static System.Math;
using Task = System.Threading.Tasks.Task;
using static Dental.CAD.Logic.PrSt.PrintStudioCore;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
    {
        #region Meshing
        /// <summary>
        /// Returns the counter advanced once per item that has a renderer in rectangular mode, and
        /// unchanged in the other mode. Each failure sets `withErrors` before returning, so the
        /// matching `finally` block performs the rollback.
        /// </summary>
        internal async Task<int> UniteGeometryAsync(int counter)
        {
            // The scale factor applies to X and Y only; both scaling matrices below use 1 for Z.
            var scale = PrintStudioCore.Instance.ScalingXY.Value;
            // Snapshot of `Items`, so every later loop and the `finally` block walk the same set
            // across awaits.
            var items = this.Items.ToArray();

            if (this.Rectangular.Value)
            {
                // Must be set before each early return; the `finally` block uses it alone to
                // decide whether to clear the platform meshes and maps.
                var withErrors = false;
                var meshPoints = new List<Vertex>();
                var meshTriangles = new List<int>();
                var vertexAttributes = new List<CorelessMeshRenderer.VertexAttribute>();
                // Both attribute lists share the same vertex ranges: the first tags each range
                // with the item's indication, the second with a unique number drawn from
                // `counter`.
                var vertexAttributesPressing = new List<CorelessMeshRenderer.VertexAttribute>();

                try
                {
                    // Step 1: Create and set an empty united mesh for plungers
                    var plungerMesh = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.MESH);
                    // The handle is stored in `MeshHandle` right after creation, so a later
                    // failure resets it in `finally` instead of leaving a half-built mesh.
                    if (plungerMesh.IsNull())
                    {
                        RunningLog.Instance.WriteLine("{0} *** Creation of a new plunger mesh handle failed", nameof(this.UniteGeometryAsync));
                        withErrors = true;
                        return counter;
                    }

                    await this.MeshHandle.SetAsync(plungerMesh);

                    // Step 2: Reload plungers
                    var rs = new bool[items.Length];
                    // All items are reloaded, one after another, before any result is checked, so
                    // one failed reload does not skip the others.
                    for (int l = 0; l < items.Length; l++)
                        rs[l] = await items[l].ReloadGeometryAsync();
                    if (rs.Any(r => !r))
                    {
                        RunningLog.Instance.WriteLine("{0} *** Mesh reloading failed", nameof(this.UniteGeometryAsync));
                        withErrors = true;
                        return counter;
                    }

                    // Step 3: Resolve vertex-index array for the united mesh
                    foreach (var item in items)
                    {
                        var renderer = item.MeshRenderer;
                        // An item without a renderer adds no vertices and no attributes, and its
                        // `StartingIndex` keeps its earlier value.
                        if (renderer == null) continue;

                        // Offsets accumulate: if the first item unpacks 100 points, it covers
                        // 0..99 and the next item starts at 100.
                        var startingIndex = meshPoints.Count;
                        item.StartingIndex.Set(startingIndex);

                        PrintStudioCore.UnpackMeshData(renderer, meshPoints, meshTriangles);
                        // The end index is inclusive, taken after unpacking; an item adding no
                        // points would get an end one below its start.
                        vertexAttributes.Add(new CorelessMeshRenderer.VertexAttribute(startingIndex, meshPoints.Count - 1, (int)item.Indication.Value));
                        // Post-increment: with counter 5 and three rendered items, the ranges get
                        // 5, 6 and 7, and 8 is returned.
                        vertexAttributesPressing.Add(new CorelessMeshRenderer.VertexAttribute(startingIndex, meshPoints.Count - 1, counter++));
                    }

                    // Step 4: Scale points
                    {
                        // Scaling here is about the origin, unlike `localM` in the other branch.
                        // Because (s, s, 1) is non-uniform when s differs from 1, normals use the
                        // derived normal transformation rather than `S` itself.
                        var S = Matrix4x4.CreateScale(scale, scale, 1);
                        var NTS = Vertex.GetNormalTransformation(S);
                        for (var i = 0; i < meshPoints.Count; i++)
                        {
                            var p = meshPoints[i];
                            meshPoints[i] = p.Transform(ref S, ref NTS);
                        }
                    }

                    // Step 5: Create and set the united mesh
                    await PrintStudioCore.CreateAndSetRendererAsync(this.UnitedMesh, meshPoints, meshTriangles, vertexAttributes, vertexAttributesPressing);
                    // Main and backup renderers are built from the same lists.
                    await PrintStudioCore.CreateAndSetRendererAsync(this.UnitedMeshBackup, meshPoints, meshTriangles, vertexAttributes, vertexAttributesPressing);

                    {
                        // Step 6: Set the united mesh to the plunger mesh handle
                        var result = await VisLib.Core.Tools.SetMesh(plungerMesh, this.UnitedMesh.Value, cleanMesh: false).WaitUntilFinishedAndGetResultEx();
                        // On success, `Item1` becomes `MeshHandleMapEx` and `Item2` becomes
                        // `MeshIndicesMapEx`; `_indicesMeshMap` is reset alongside them.
                        if (result == null)
                        {
                            RunningLog.Instance.WriteLine("{0} *** Sum of meshes failed", nameof(this.UniteGeometryAsync));
                            withErrors = true;
                            return counter;
                        }

                        this.MeshHandleMapEx.Set(result.Item1);
                        this.MeshIndicesMapEx.Set(result.Item2);
                        this._indicesMeshMap = null;
                    }

                    // Reached only after the maps are set; skipped on every failure.
                    await this.ComputePreparationAreasAsync();
                }
                finally
                {
                    // Rollback clears both renderers, the core handle, both maps and
                    // `AvoidVerticesEx`.
                    if (withErrors)
                    {
                        await this.UnitedMesh.SetAsync(null);
                        await this.UnitedMeshBackup.SetAsync(null);
                        await this.MeshHandle.SetAsync(default(eDentalObject));
                        this.MeshHandleMapEx.Set(null);
                        this.MeshIndicesMapEx.Set(null);
                        this._indicesMeshMap = null;
                        this.AvoidVerticesEx.Set(null);
                    }
                    // Item handles are released on both outcomes. `StartingIndex` is cleared only
                    // on failure, so on success items keep the offsets assigned in Step 3.
                    foreach (var item in items)
                    {
                        await item.MeshHandle.SetAsync(default(eDentalObject));

                        if (withErrors)
                            item.StartingIndex.Set(null);
                    }
                }

                return counter;
            }
            else
            {
                // Step 1: Reset plunger rendering
                this.MeshHandleMapEx.Set(null);
                this.MeshIndicesMapEx.Set(null);
                this._indicesMeshMap = null;
                this.AvoidVerticesEx.Set(null);


                // Step 2: Unite all plunger geometries (split in orthogonal plungers during conversion)
                var plungers = this.Plungers.ToArray();
                // Each plunger unites first, filling the `MeshHandle` and meshes read below.
                foreach (var plunger in plungers)
                    await plunger.UniteGeometryAsync();

                // Step 3: Reload plungers
                foreach (var item in items)
                {
                    await item.UpdateConnectorAsync();
                    // The connector is updated before the item's geometry is united;
                    // `StartingIndex` is unused in this mode and is cleared.
                    await item.UniteGeometryAsync();

                    item.StartingIndex.Set(null);
                }
                var Shift = this.Shift.Value ?? Vector3.Zero;
                // Scales about `Shift`: with System.Numerics row vectors the factors apply left to
                // right. For example, Shift (10,0,0), scale 2 and point (12,0,0) give (2,0,0),
                // then (4,0,0), then (14,0,0).
                var localM = Matrix4x4.CreateTranslation(-Shift) * Matrix4x4.CreateScale(scale, scale, 1) * Matrix4x4.CreateTranslation(Shift);

                this.ThickeningStarts.SyncCollection(plungers.SelectMany(ComputeThickeningStart));

                var np = plungers.Length;
                var nm = items.Length;
                // The direct handover applies only with exactly one plunger, no items, and
                // Trix4All mode off.
                var isSingle = np == 1 && nm == 0 && !Trix4AllMode();
                if (isSingle)
                {
                    var plunger = plungers[0];

                    // Scales within 0.0001 of 1 skip transforming altogether.
                    if (Abs(scale - 1) > 0.0001f)
                    {
                        // Transform points
                        var unitedMesh = plunger.MeshHandle.Value;
                        // The core handle and up to three CPU-side meshes are transformed, each
                        // only if present.
                        if (!unitedMesh.IsNull())
                            await VisLib.Core.Tools.Transform(localM, new[] { unitedMesh }).WaitUntilFinishedAndReportStatusEx();

                        plunger.UnitedMesh.Value?.Transform(localM);
                        plunger.UnitedMeshBackup.Value?.Transform(localM);
                        plunger.SummatedMeshBackup.Value?.Transform(localM);
                    }

                    // Ownership moves to the platform, then the plunger's fields are cleared so
                    // the same objects are not held twice.
                    await this.MeshHandle.SetAsync(plunger.MeshHandle.Value);

                    await this.UnitedMesh.SetAsync(plunger.UnitedMesh.Value);
                    await this.UnitedMeshBackup.SetAsync(plunger.UnitedMeshBackup.Value);
                    await this.SummatedMeshBackup.SetAsync(plunger.SummatedMeshBackup.Value);

                    await plunger.MeshHandle.SetAsync(default(eDentalObject));
                    await plunger.UnitedMesh.SetAsync(null);
                    await plunger.UnitedMeshBackup.SetAsync(null);
                    await plunger.SummatedMeshBackup.SetAsync(null);
                }

                // With no plungers nothing is built here, and the platform's meshes keep their
                // previous values.
                if (np > 0 && !isSingle)
                {
                    // Step c: Define pressing setting (scene list)
                    var withErrors = false;
                    var meshPoints = new List<Vertex>();
                    var meshTriangles = new List<int>();
                    // Collects temporary handles (connectors, muffle base), which are destroyed in
                    // `finally` on both outcomes.
                    var grabage = new List<eDentalObject>();

                    try
                    {

                        var hasSummated = plungers.Any(p => p.SummatedMeshBackup.Value != null);
                        var n = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.MESH);
                        if (n.IsNull())
                        {
                            RunningLog.Instance.WriteLine("{0} *** Creation of a new plunger mesh handle failed", nameof(this.UniteGeometryAsync));
                            withErrors = true;
                            return counter;
                        }

                        await this.MeshHandle.SetAsync(n);

                        // > Top and middle plate
                        var scene = new List<eDentalObject>();
                        // Neighbours wrap via (i + 1) % np. With np = 2, only i = 0 adds a
                        // cylinder; with np ≥ 3, every plunger adds one, closing a ring (3
                        // plungers give 3 cylinders). A single plunger in this path gets none.
                        for (var i = 0; i < np; i++)
                        {
                            var p1 = plungers[i];
                            var p2 = plungers[(i + 1) % np];

                            scene.Add(p1.MeshHandle.Value); // plunger handle
                            if (i < np - 1 || np > 2)
                            {
                                // inter-plunger cyllinder, handle, and transformed mesh
                                var (p1C, p2C) = ComputeConnectorPoints(p1, p2);
                                // A missing result becomes the default handle, which the null
                                // check catches; this failure path writes no log line.
                                var connector = (await VisLib.Core.Tools.DrawCylinderMesh(p1C, p2C, 1, 0.1f).WaitUntilFinishedAndGetResultEx()).GetValueOrDefault();
                                if (connector.IsNull())
                                {
                                    withErrors = true;
                                    return counter;
                                }
                                grabage.Add(connector);

                                scene.Add(connector);
                            }
                        }

                        // > Bottom plate
                        foreach (var p in items)
                        {
                            // Items add their non-null cylinder handles and, if present, their
                            // transformed handle.
                            scene.AddRange(p.CylindersHandles.Value.Where(cylinder => !cylinder.IsNull())); // inter-plunger cylinders
                            var centroidTransformed = p.TransformedHandle.Value;
                            if (!centroidTransformed.IsNull()) scene.Add(centroidTransformed); // transformed
                        }

                        // The muffle base renderer is uploaded into a fresh handle and moved by
                        // its `World` matrix before the merge; that handle is also temporary.
                        if (Trix4AllMode())
                        {
                            // meshopping for muffle base from T4APipeline

                            var muffleWorld = this._T4AMuffleBaseRenderer.World;
                            var baseHandle = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.MESH);

                            this._T4AMuffleBaseRenderer.CurrentDentalObject = baseHandle;

                            await VisLib.Core.Tools.UploadMeshToCoreAsync(this._T4AMuffleBaseRenderer);
                            await VisLib.Core.Tools.Transform(muffleWorld, [baseHandle]).WaitUntilFinishedAndReportStatusEx();
                            grabage.Add(baseHandle);

                            // Plunger origins are flattened in plunger order; the scene handles
                            // and `n` are passed to the dispatched task along with the call.
                            var scalingResult = await new DispatchedParallelTask(ts =>
                            {
                                // The whole scene is merged onto the base plate into n, each
                                // plunger placed by its centre.
                                ts.FailTaskIf(API.mergeT4ASetup(scene.Select(h => (ulong)h).ToArray(), (ulong)baseHandle,
                                    plungers.SelectMany(p => p.CoreCSOrigin.ToArray()).ToArray(), (ulong)n), nameof(API.mergeT4ASetup), n);
                            }, scene.ToArray(), [n]).WaitUntilFinishedAndReportStatusEx();


                            if (scalingResult == false)
                            {
                                RunningLog.Instance.WriteLine("{0} *** Merge of pressing setup (T4A mode) completely failed", nameof(this.UniteGeometryAsync));
                                withErrors = true;
                                return counter;
                            }
                        }
                        else
                        {
                            // > Sum of the scene
                            var result = await VisLib.Core.Tools.MeshSum(scene, n).WaitUntilFinishedAndReportStatusEx();

                            if (!result)
                            {
                                RunningLog.Instance.WriteLine("{0} *** Sum of meshes failed", nameof(this.UniteGeometryAsync));
                                withErrors = true;
                                return counter;
                            }
                        }

                        // Step d: Read mesh back into a new CacheRenderer
                        var newMesh = await VisLib.Core.Tools.GetMesh(n).WaitUntilFinishedAndGetResultEx();
                        if (null == newMesh)
                        {
                            RunningLog.Instance.WriteLine("{0} *** Acquisition of the united mesh failed", nameof(this.UniteGeometryAsync));
                            withErrors = true;
                            return counter;
                        }

                        PrintStudioCore.UnpackMeshData(newMesh, meshPoints, meshTriangles);

                        // When scaling, points are transformed about `Shift` and written back into
                        // `n`, keeping the core handle and the renderers in agreement. A
                        // write-back failure sets `withErrors` without returning, and `finally`
                        // still rolls back.
                        if (Abs(scale - 1) > 0.0001f)
                        {
                            var RNT = Vertex.GetNormalTransformation(localM);
                            for (var i = 0; i < meshPoints.Count; i++)
                            {
                                var p = meshPoints[i];
                                meshPoints[i] = p.Transform(ref localM, ref RNT);
                            }

                            var result = await VisLib.Core.Tools.SetMesh(n, meshPoints.CombineUniformIntoArray<Vertex, float>(v => v.Position.ToArray()), meshTriangles.ToArray(), cleanMesh: false).WaitUntilFinishedAndReportStatusEx();
                            if (!result)
                            {
                                RunningLog.Instance.WriteLine("{0} *** Sum of meshes failed", nameof(this.UniteGeometryAsync));
                                withErrors = true;
                            }
                        }
                    }
                    finally
                    {
                        // Temporary handles are destroyed first, on success and on failure.
                        await VisLib.Core.Tools.Destroy(grabage).WaitUntilFinished();
                        if (withErrors)
                        {
                            await this.MeshHandle.SetAsync(default(eDentalObject));
                            this.MeshHandleMapEx.Set(null);
                            this.MeshIndicesMapEx.Set(null);
                            this._indicesMeshMap = null;
                            this.AvoidVerticesEx.Set(null);
                        }
                        // Plunger and item handles are cleared on both outcomes, since the scene
                        // now lives in `n` or has been rolled back.
                        foreach (var plunger in plungers)
                        {
                            await plunger.MeshHandle.SetAsync(default(eDentalObject));
                            await plunger.UnitedMesh.SetAsync(null);
                            await plunger.UnitedMeshBackup.SetAsync(null);
                            await plunger.SummatedMeshBackup.SetAsync(null);
                        }
                        foreach (var item in items)
                        {
                            await item.CylindersHandles.SetAsync(null);
                            await item.TransformedHandle.SetAsync(default(eDentalObject));
                        }

                        // Renderers are built here only on success and carry no vertex attributes.
                        // On failure, `UnitedMesh` and `UnitedMeshBackup` keep their previous
                        // values.
                        if (!withErrors)
                        {
                            await PrintStudioCore.CreateAndSetRendererAsync(this.UnitedMesh, meshPoints, meshTriangles, null, null);
                            await PrintStudioCore.CreateAndSetRendererAsync(this.UnitedMeshBackup, meshPoints, meshTriangles, null, null);
                        }
                    }
                }

                // This branch returns the counter unchanged.
                return counter;
            }
        }
        #endregion
    }
}
