/*
 * Static helpers that drive native geometry calls on eDentalObject handles: they build polylines
 * and meshes, read meshes back, extrude trays, prepare and test collision meshes and toggle save
 * flags. Most methods wrap one or more native calls in a DispatchedParallelTask body. In that body
 * each call goes through FailTaskIf, whose true result makes the body stop early. The async
 * methods await those tasks and turn their outcome into a handle, a flag or a CollisionResult. The
 * mesh setters share SetMeshImpl and SetTexMeshImpl, which upload the geometry and then optionally
 * run cleanMesh.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using static Core3D_WinRT.API;
namespace Dental.VisLib.Core
{
    public static partial class Tools
    {
        /// <summary>
        /// Creates the polyline object, uploads the points and refines it, in that order. If
        /// uploading or refining fails, the half-built object is destroyed and default is returned,
        /// so a caller only ever gets a usable handle or default.
        /// </summary>
        public static async Task<eDentalObject> CreateAndRefinePolylineAsync(IList<Vector3> pts, bool closed, eDentalObject associateTo = default, float refinement = 0.1f, bool preventFetching = false)
        {
            var polyline = await CreateObjectAsync(eDentalObject.Polyline | (closed ? eDentalObject.Closed : default));

            // A null handle from creation is handed straight back, with nothing to destroy.
            if (polyline.IsNull())
                return polyline;

            bool success = await SetPolyline(polyline, pts, associateTo, preventFetching).WaitUntilFinishedAndReportStatusEx();

            if (success)
                success = await RefineAsync(polyline, refinement);

            if (success)
                return polyline;

            await Destroy(polyline).WaitUntilFinished();
            return default;
        }
        /// <summary>
        /// Flattens the points into one float array and sends it to setPolyline, using the overload
        /// that takes associateTo only when associateTo is not null.
        /// </summary>
        public static DispatchedParallelTask SetPolyline(eDentalObject dst, IList<Vector3> pts, eDentalObject associateTo = default, bool preventFetching = true)
        {
            return new DispatchedParallelTask(t => 
            {
                t.PreventFetching = preventFetching;

                float[] pointsData = pts.CombineUniformIntoArray(p => p.ToArray());

                t.FailTaskIf(associateTo.IsNull() ? setPolyline((ulong)dst, pointsData) : setPolyline((ulong)dst, (ulong)associateTo, pointsData), "setPolyline", dst);
            }, null, new[] { dst });
        }
        /// <summary>
        /// True only for the two scanned-mesh and two proposed-mesh values; any other object gives
        /// false.
        /// </summary>
        public static bool IsScan(this eDentalObject o)
        {
            return o == eDentalObject.ScannedMeshLower1 || o == eDentalObject.ScannedMeshUpper1 || o == eDentalObject.ProposedMeshLower || o == eDentalObject.ProposedMeshUpper;
        }
        /// <summary>
        /// Returns true on failure, matching FailTaskIf. Because of the short-circuit, cleanMesh
        /// runs only after setMesh succeeded, and scan objects are always cleaned whatever the
        /// caller passed.
        /// </summary>
        private static bool SetMeshImpl(DispatchedParallelTask t, eDentalObject dst, float[] vertices, int[] indices, bool cleanMesh)
        {
            cleanMesh |= dst.IsScan();

            if (cleanMesh)
                RunningLog.Instance.WriteLine("The following mesh is about to be cleaned: {0}", dst.FriendlyNameOf());

            return t.FailTaskIf(setMesh((ulong)dst, vertices, indices), "setMesh", dst) || (cleanMesh && t.FailTaskIf(API.cleanMesh((ulong)dst), "cleanMesh", dst));
        }

        /// <summary>
        /// Same flow as SetMeshImpl, but it packs vertices, faces and texture data into one
        /// TexMeshData and uploads it through setTexMesh.
        /// </summary>
        private static bool SetTexMeshImpl(DispatchedParallelTask t, eDentalObject dst, float[] vertices, int[] indices, float[] texCoords, int[] texData, uint texHeight, uint texWidth, bool cleanMesh)
        {
            cleanMesh |= dst.IsScan();

            if (cleanMesh)
                RunningLog.Instance.WriteLine("The following mesh is about to be cleaned: {0}", dst.FriendlyNameOf());


            TexMeshData data = new TexMeshData 
            { 
                Vertices = vertices,
                Faces = indices,
                TexData = texData, 
                TexCoords = texCoords, 
                TexHeight = texHeight, 
                TexWidth = texWidth 
            };

            return t.FailTaskIf(setTexMesh((ulong)dst, data), "setMesh", dst) || (cleanMesh && t.FailTaskIf(API.cleanMesh((ulong)dst), "cleanMesh", dst));
        }
        /// <summary>
        /// Overload for mesh content already held as a byte array; the cleaning rule is the same as
        /// in the float overload.
        /// </summary>
        private static bool SetMeshImpl(DispatchedParallelTask t, eDentalObject dst, byte[] content, bool cleanMesh)
        {
            cleanMesh |= dst.IsScan();

            if (cleanMesh)
                RunningLog.Instance.WriteLine("The following mesh is about to be cleaned: {0}", dst.FriendlyNameOf());

            return t.FailTaskIf(API.setMesh((ulong)dst, content), "setMesh", dst) || (cleanMesh && t.FailTaskIf(API.cleanMesh((ulong)dst), "cleanMesh", dst));
        }
        /// <summary>
        /// The flag from SetMeshImpl is discarded here, so a failure shows only through what
        /// FailTaskIf records on t.
        /// </summary>
        public static DispatchedParallelTask SetMesh(eDentalObject dst, float[] vertices, int[] indices, bool preventFetching = false, bool cleanMesh = false)
        {
            return new DispatchedParallelTask(t =>
            {
                t.PreventFetching = preventFetching;
                SetMeshImpl(t, dst, vertices, indices, cleanMesh);
            }, null, null, new[] { dst });
        }
        public static DispatchedParallelTask SetTexMesh(eDentalObject dst, float[] vertices, int[] indices, float[] texCoords, int[] texData, uint texHeight, uint texWidth, bool preventFetching = false, bool cleanMesh = false)
        {
            return new DispatchedParallelTask(t =>
            {
                t.PreventFetching = preventFetching;
                SetTexMeshImpl(t, dst, vertices, indices, texCoords, texData, texHeight, texWidth, cleanMesh);
            }, null, null, new[] { dst });
        }

        /// <summary>
        /// Reads the renderer's extended vertex positions (flattened to xyz floats), its indices
        /// and its attribute map and values, then delegates to the map-based SetMesh.
        /// </summary>
        public static DispatchedParallelTaskC<Tuple<int[], int[]>> SetMesh(eDentalObject dst, CorelessMeshRenderer r, bool preventFetching = false, bool cleanMesh = false)
        {
            return SetMesh(dst, r.ExtVertices.CombineUniformIntoArray(v => v.Position.ToArray()), r.ExtIndices.ToArray(), r.GetAttachedAttributesMap(), r.GetAttachedAttributesValues(), preventFetching, cleanMesh);
        }
        /// <summary>
        /// Uploads the mesh to dst one attribute value at a time. The result holds two arrays:
        /// Item1 is the attribute value for each entry, and Item2 is the source vertex index for
        /// each entry, or -1 for an entry with no source vertex. With an empty values array the
        /// loop never runs, dst is left untouched and both arrays are empty.
        /// </summary>
        public static DispatchedParallelTaskC<Tuple<int[], int[]>> SetMesh(eDentalObject dst, float[] vertices, int[] indices, int[] map, int[] values, bool preventFetching = false, bool cleanMesh = false)
        {
            return new DispatchedParallelTaskC<Tuple<int[], int[]>>(t =>
            {
                t.PreventFetching = preventFetching;

                var listOfValues = new List<int>();
                bool first = true;
                var verticesToKeep = new List<int>();
                int addedNonIdentifiedVertices = 0, lastValue = 0;

                // With a single value, the whole mesh is uploaded at once. Item1 repeats that
                // value as many times as the first count getMeshCounts reports. Item2 is 0..vs-1
                // padded with -1 up to that same count. Example: 30 floats give vs = 10, and a
                // count of 12 gives 0..9 followed by -1, -1. Enumerable.Repeat throws on a
                // negative count, so this needs the count to be at least vs.
                if (values.Length == 1)
                {
                    if (SetMeshImpl(t, dst, vertices, indices, cleanMesh) || t.FailTaskIf(getMeshCounts((ulong)dst, out var a, out var l), "getMeshCounts", dst))
                        return;

                    int faces = (int)a, vs = vertices.Length / 3;

                    t.SetTaskResult(new Tuple<int[], int[]>(Enumerable.Repeat(values[0], faces).ToArray(), Enumerable.Range(0, vs).Concat(Enumerable.Repeat(-1, faces - vs)).ToArray()));
                    return;
                }

                foreach (var value in values)
                {
                    lastValue = value;
                    var subVertices = new List<float>();
                    var subSet = new Dictionary<int, int>();
                    var currentIndex = 0;
                    // map is indexed per vertex. Example: map = [5, 7, 5] with value 5 selects
                    // vertices 0 and 2, so subSet becomes {0→0, 2→1} and verticesToKeep gains 0
                    // and 2.
                    for (int i = 0; i < map.Length; i++)
                    {
                        if (map[i] == value)
                        {
                            subVertices.Add(vertices[i * 3 + 0]);
                            subVertices.Add(vertices[i * 3 + 1]);
                            subVertices.Add(vertices[i * 3 + 2]);
                            subSet.Add(i, currentIndex);
                            verticesToKeep.Add(i);
                            currentIndex++;

                        }
                    }
                    var subIndices = new List<int>();

                    // Each index entry whose vertex belongs to this group is kept and renumbered
                    // into the group's local numbering; all other entries are dropped.
                    for (int i = 0; i < indices.Length; i++)
                    {
                        if (subSet.TryGetValue(indices[i], out var mapped))
                        {
                            subIndices.Add(mapped);
                        }
                    }

                    // The temporary handle is scoped to one loop pass, so it is disposed after
                    // each group and also on an early return.
                    using var tmp = new TemporaryDentalHandle(t, eDentalObject.Mesh);

                    // The first group is copied into dst, and each later group is appended with
                    // addMeshes(dst, tmp, dst). Any failing step ends the body without setting a
                    // result.
                    if (SetMeshImpl(t, tmp.Handle, subVertices.ToArray(), subIndices.ToArray(), cleanMesh) || t.FailTaskIf(getMeshCounts(tmp.Cast, out var faces, out var l), "getMeshCounts", tmp.Cast) || (first && t.FailTaskIf(copy(tmp.Cast, (ulong)dst), "copy", dst)) || (!first && t.FailTaskIf(addMeshes((ulong)dst, tmp.Cast, (ulong)dst), "addMeshes", dst)))
                        return;

                    first = false;

                    var nfaces = (int)faces;
                    var nvertices = subVertices.Count / 3;
                    listOfValues.AddRange(Enumerable.Repeat(value, nvertices).ToArray());
                    // Adds up, across groups, how far the first count from getMeshCounts exceeds
                    // the group's vertex count. After the loop, that surplus is padded with -1 in
                    // Item2 and with the last value in Item1.
                    addedNonIdentifiedVertices += (nfaces - nvertices);
                }

                verticesToKeep.AddRange(Enumerable.Repeat(-1, addedNonIdentifiedVertices));
                listOfValues.AddRange(Enumerable.Repeat(lastValue, addedNonIdentifiedVertices));
                t.SetTaskResult(new Tuple<int[], int[]>(listOfValues.ToArray(), verticesToKeep.ToArray()));

            }, null, null, new[] { dst });
        }
        /// <summary>
        /// The result is set only when getMesh succeeds.
        /// </summary>
        public static DispatchedParallelTaskC<MeshData> GetMesh(eDentalObject src)
        {
            return new DispatchedParallelTaskC<MeshData>(t => 
            {
                if (t.FailTaskIf(getMesh((ulong)src, out var m), "getMesh", src))
                    return;

                t.SetTaskResult(m);
            }, new[] { src });
        }
        public static DispatchedParallelTaskC<TexMeshData> GetTexMesh(eDentalObject src)
        {
            return new DispatchedParallelTaskC<TexMeshData>(t =>
            {
                if (t.FailTaskIf(getTexMesh((ulong)src, out var m), "getTexMesh", src))
                    return;

                t.SetTaskResult(m);
            }, new[] { src });
        }


        /// <summary>
        /// Synchronous variant for use inside a task body that is already running; it returns null
        /// when getMesh fails.
        /// </summary>
        public static MeshData GetMesh(DispatchedParallelTask t, eDentalObject src)
        {
            if (t.FailTaskIf(getMesh((ulong)src, out var m), "getMesh", src))
                return null;

            return m;
        }

        /// <summary>
        /// Synchronous counterpart of GetTexMesh; it returns null on failure.
        /// </summary>
        public static TexMeshData GetTexMesh(DispatchedParallelTask t, eDentalObject src)
        {
            if (t.FailTaskIf(getTexMesh((ulong)src, out var m), "getTexMesh", src))
                return null;

            return m;
        }

        /// <summary>
        /// Runs flipNormals on each source as one batch task.
        /// </summary>
        public static DispatchedParallelTask FlipNormals(eDentalObject[] srcs, bool preventFetching = false)
        {
            return AllDispatchedParallelTasks.Batch(srcs, (t, o, i) => t.FailTaskIf(flipNormals((ulong)o), "flipNormals", o), preventFetching: preventFetching);
        }
        /// <summary>
        /// Copies src into a new handle typed as a mandibular tray when src is lower, otherwise a
        /// maxillary tray, and extrudes the copy's longest boundary loop.
        /// </summary>
        public static DispatchedParallelTaskS<eDentalObject> ExtrudeMesh(eDentalObject src, float bending = 0.7f, float width = 16f, uint subdivisions = 16)
        {
            return new DispatchedParallelTaskS<eDentalObject>(t =>
            {
                t.PreventFetching = true;

                var newType = (src.IsLower() ? eDentalObject.MandibularTray : eDentalObject.MaxillaryTray);

                if (t.FailTaskIf(createCustomHandle((ulong)eDentalObject.Mesh | (ulong)newType, out var newH), "createCustomHandle")
                 || t.FailTaskIf(copy((ulong)src, newH), "copy", src)
                 || t.FailTaskIf(getMeshBoundaries(newH, 0.0f, out var outer, out var inners), "getMeshBoundaries", newH))
                    return;

                // When either boundary list is null, the copy is returned without extrusion.
                if (inners == null || outer == null)
                {
                    t.SetTaskResult(newH.Cast());
                    return;
                }

                // Every loop that ties for the maximum length is extruded. Any stops at the first
                // failure, and in that case no result is set.
                var loops = outer.Roll(inners, true);
                var maxLoop = loops.Max(l => l.Length);

                if (loops.Where(l => l.Length == maxLoop).Any(l => t.FailTaskIf(extrudeMesh(newH, bending, width, l, subdivisions), "extrudeMesh", newH)))
                    return;

                t.SetTaskResult(newH.Cast());
            }, new[] { src });
        }
        /// <summary>
        /// Sends the slicing request's grid buffer as the collidable mesh for src, applying the
        /// given offset.
        /// </summary>
        public static DispatchedParallelTask RequestCollideableMeshes(eDentalObject src, SlicingRequest rq, float ofs, bool fullAcc = false)
        {
            return new DispatchedParallelTask(t =>
            {
                var data = rq.AsGridBuffer();
                t.FailTaskIf(requestCollidableMesh((ulong)src, data, fullAcc, ofs), "requestCollidableMesh", src);
            }, new[] { src });
        }
        /// <summary>
        /// Overload that passes a cell size and collision radius straight to the native call for
        /// each source, as a batch.
        /// </summary>
        public static DispatchedParallelTask RequestCollideableMeshes(eDentalObject[] srcs, float cellSize, float collisionRadius)
        {
            return AllDispatchedParallelTasks.Batch(srcs, (t, o, i) => t.FailTaskIf(requestCollidableMesh((ulong)o, cellSize, collisionRadius), "requestCollidableMesh", o), threadUnsafe: false);
        }
        /// <summary>
        /// Builds a collidable mesh from a volume slice of the object's own mesh. It fetches the
        /// mesh, slices its bounding box on a worker thread, optionally inverts the result and
        /// uploads it with offset 0. It returns false when the mesh cannot be read.
        /// </summary>
        public static async Task<bool> RequestCollideableMeshAsync(eDentalObject src, float cellSize, float collisionRadius, bool fullAcc = true, bool invert = false)
        {
            var mesh = await GetMesh(src).WaitUntilFinishedAndGetResultEx();
            if (mesh == null)
                return false;

            // Faces is used as the index list as it stands; only the vertex floats are grouped
            // into Vector3 triples.
            var vertices = mesh.Vertices.SplitByIntoArray(3, v => v.ToVector3()).ToArray();
            var indices = mesh.Faces.ToArray();
            var box = new QuickBoundingBox(vertices);
            // Converts the cell size into the integer factor used for the slicing grid. Example:
            // cellSize 2.0 gives 2.0 × 0.25 × 1000 = 500.
            int factor = (int)(cellSize * 0.25f * 1000);
            // Only the volume is stored, because that is all the collidable mesh upload reads from
            // the slice.
            var request = new SlicingRequest(box, new(factor), null, null)
            {
                StorePlanes = false,
                StoreTriangles = false,
                StoreHeightMap = false,
                StoreVolume = true
            };
            request.Vertices = vertices;
            request.Indices = indices;

            var m2 = await Task.Run(() => D3DApp.MainInstance.Slice(request));
            if (invert)
                m2.Invert();

            return await RequestCollideableMeshes(src, m2, 0, fullAcc).WaitUntilFinishedAndReportStatusEx();
        }




        /// <summary>
        /// The first count that getMeshCounts reports for each collider is passed into the
        /// CollisionResult. Null index or distance arrays from collideMeshes are replaced with
        /// empty arrays. Without a transform, the identity matrix is used.
        /// </summary>
        public static async Task<CollisionResult> CollideMeshes(eDentalObject collider1, eDentalObject collider2, Matrix4x4? m = null, bool cancellable = false)
        {
            var task = new DispatchedParallelTaskC<CollisionResult>(t =>
            {
                ulong c1 = (ulong)collider1, c2 = (ulong)collider2;

                if(t.FailTaskIf(getMeshCounts(c1, out var trc1, out var vrc1), "getMeshCounts", c1) || t.FailTaskIf(getMeshCounts(c2, out var trc2, out var vrc2), "getMeshCounts", c2))
                    return;

                var mm = m ?? Matrix4x4.Identity;

                if (t.FailTaskIf(collideMeshes(c1, c2, mm.ToArray(), out var inds1, out var inds2, out var ds1, out var ds2), "collideMeshes"))
                    return;

                t.SetTaskResult(new CollisionResult(collider1, inds1 ?? Array.Empty<int>(), ds1 ?? Array.Empty<float>(), collider2, inds2 ?? Array.Empty<int>(), ds2 ?? Array.Empty<float>(), mm, (int)trc1, (int)trc2, false));
            }, new[] { collider1, collider2 }, null, null, true, cancellationID: cancellable ? $"{nameof(CollideMeshes)}{collider1}{collider2}" : null);

            var r = await task.WaitUntilFinishedAndGetResultEx();

            // A missing result comes back as an empty CollisionResult marked Cancelled rather than
            // null, so callers never need a null check.
            if (r == null)
            {
                r = new CollisionResult(default, Array.Empty<int>(), Array.Empty<float>(), default, Array.Empty<int>(), Array.Empty<float>(), default, 0, 0, false) { Cancelled = true };
            }

            return r;
        }

        /// <summary>
        /// Lighter variant: it skips the getMeshCounts calls and asks collideMeshes for a single
        /// index array.
        /// </summary>
        public static async Task<CollisionResult> CollideMeshesFast(eDentalObject collider1, eDentalObject collider2, Matrix4x4? m = null, bool cancellable = false)
        {
            var task = new DispatchedParallelTaskC<CollisionResult>(t =>
            {
                ulong c1 = (ulong)collider1, c2 = (ulong)collider2;

                var mm = m ?? Matrix4x4.Identity;

                if (t.FailTaskIf(collideMeshes(c1, c2, mm.ToArray(), out var inds), "collideMeshes"))
                    return;

                t.SetTaskResult(new CollisionResult(collider1, collider2, mm, inds));
            }, new[] { collider1, collider2 }, null, null, true, cancellationID: cancellable ? $"{nameof(CollideMeshesFast)}{collider1}{collider2}" : null) { MB_HACK_AMAZING = true };

            var r = await task.WaitUntilFinishedAndGetResultEx();

            if (r == null)
            {
                r = new CollisionResult(default, Array.Empty<int>(), Array.Empty<float>(), default, Array.Empty<int>(), Array.Empty<float>(), default, 0, 0, false) { Cancelled = true };
            }

            return r;
        }

        /// <summary>
        /// Runs every query inside one task, whose dependency list is the distinct set of colliders
        /// across all queries. On the first failing query the loop breaks, and the array is still
        /// set as the result with that entry and all later ones left null.
        /// </summary>
        public static async Task<CollisionResult[]> CollideMeshesFast(List<CollisionTestQuery> queries)
        {
            return await new DispatchedParallelTaskC<CollisionResult[]>(t =>
            {
                var ret = new CollisionResult[queries.Count];
                
                for (int i = 0; i < queries.Count; i++)
                {
                    var q = queries[i];
                    if (t.FailTaskIf(collideMeshes((ulong)q.Collider1, (ulong)q.Collider2, q.M.ToArray(), out var inds), "collideMeshes"))
                        break;

                    ret[i] = new CollisionResult(q, inds);
                }

                t.SetTaskResult(ret);
            }, queries.SelectMany(q => new[] { q.Collider1, q.Collider2 }).Distinct(), null, null, true, cancellationID: null) { MB_HACK_AMAZING = true }.WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Releases the collidable mesh of each source as a batch.
        /// </summary>
        public static DispatchedParallelTask ReleaseCollideableMeshes(IEnumerable<eDentalObject> srcs)
        {
            return AllDispatchedParallelTasks.Batch(srcs.ToArray(), (t, o, i) => t.FailTaskIf(releaseCollidableMesh((ulong)o), "releaseCollidableMesh", o), threadUnsafe: false);
        }

        /// <summary>
        /// Objects already flagged DoNotSave are skipped and count as success. Only objects whose
        /// setDoSave(false) succeeds are added to t.DoNotSaves.
        /// </summary>
        public static DispatchedParallelTask DoNotSave(params eDentalObject[] srcs)
        {
            return AllDispatchedParallelTasks.Batch(srcs, (t, o, i) =>
            {
                if (StateMachine.Instance.GetHandleExOf(o).DoNotSave)
                    return false;

                bool res = t.FailTaskIf(setDoSave((ulong)o, false), "setDoSave", o);

                if (!res)
                {
                    t.DoNotSaves.Add(o);
                }

                return res;
            }, threadUnsafe: false);
        }

        /// <summary>
        /// Mirror of DoNotSave: it acts only on objects currently flagged DoNotSave, and records
        /// each successful change in t.DoSaves.
        /// </summary>
        public static DispatchedParallelTask DoSave(eDentalObject[] srcs)
        {
            return AllDispatchedParallelTasks.Batch(srcs, (t, o, i) =>
            {
                if (!StateMachine.Instance.GetHandleExOf(o).DoNotSave)
                    return false;

                bool res = t.FailTaskIf(setDoSave((ulong)o, true), "setDoSave", o);

                if (!res)
                {
                    t.DoSaves.Add(o);
                }

                return res;
            }, threadUnsafe: false);
        }
    }
}
