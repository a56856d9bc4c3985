using Dental.Utils.Core.IO;
using Dental.VisLibPP;
using Dental.VisLibPP.FileFormats;
using Vortice.Mathematics;
using LibPP = Dental.VisLibPP.Core;
using Dental.Utils.Core;
using Dental.Utils;
using System.Diagnostics.CodeAnalysis;

namespace Dental.VisLib.Core
{
    /// <summary>
    /// An open class for any domain-specific interactions.
    /// </summary>
    public static partial class Tools
    {
        /// <summary>
        /// Suggest a view for inspecting a jaw, which is either upper or lower or whatever else.
        /// </summary>
        private static async Task<Tuple<System.Numerics.Vector3, System.Numerics.Vector3>> SuggestJawMeshView(
            LibPP.eDentalObject mesh, bool isAllInOne = false, bool isFrontal = false, bool isUshaped = false,
            bool isRegistered = false
        )
        {
            return await new DispatchedParallelTaskC<Tuple<System.Numerics.Vector3, System.Numerics.Vector3>>(
                t =>
                {
                    // The view code comes from the flags in this order of precedence. U-shaped
                    // gives 4 (upper) or 5 (other), all-in-one gives 2, and the remaining codes
                    // are 0 (upper), 1 (lower) or 3 (neither upper nor lower).
                    var f = isUshaped ? mesh.IsUpper() ? 4 : 5 :
                        isAllInOne ? 2 : mesh.IsUpper() ? 0 : mesh.IsLower() ? 1 : 3;
                    // Code 6 replaces 3 only for registered meshes that are neither upper nor
                    // lower, so a registered upper or lower jaw keeps its own code.
                    if (isRegistered && f == 3) f = 6;
                    if (t.FailTaskIf(Core3D_WinRT.API.suggestFrontalJawView((ulong)mesh, (uint)f, out float[] prefForward, out float[] up, out float[] prefRight),
                        nameof(Core3D_WinRT.API.suggestFrontalJawView), mesh)) return;
                    var cUp = new System.Numerics.Vector3(up[0], up[1], up[2]);
                    System.Numerics.Vector3 cF;
                    if (isFrontal)
                        cF = new(prefForward[0], prefForward[1], prefForward[2]);
                    else
                    {
                        // For a side view the right vector becomes forward. A lower jaw flips
                        // forward, while an all-in-one mesh that is not lower flips up instead.
                        // Only one of the two is ever negated.
                        cF = new(prefRight[0], prefRight[1], prefRight[2]);
                        if (mesh.IsLower()) cF *= -1;
                        else if (isAllInOne) cUp *= -1;
                    }
                    t.SetTaskResult(new(cF, cUp));
                }, [mesh]).WaitUntilFinishedAndGetResultEx();
        }
        /// <summary>
        /// Count the vertices and triangles in a model and report the triangle count.
        /// </summary>
        /// <param name="src">The mesh to analyse.</param>
        public static DispatchedParallelTaskS<int> GetMeshSizes(LibPP.eDentalObject src)
        {
            return new(t =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.getMeshCounts((ulong)src, out _, out var localTris),
                    nameof(Core3D_WinRT.API.getMeshCounts), src)) return;
                t.SetTaskResult((int)localTris);
            }, [src], null, null, false, null, true);
        }
        /// <summary>
        /// Suggest a view for inspecting a jaw, which is either upper or lower or whatever else. Dumps rotation matrix in column-major order.
        /// </summary>
        public static async Task<System.Numerics.Matrix4x4> SuggestJawMeshViewRaw(
            IList<LibPP.eDentalObject> meshes, bool isUshaped = false
        )
        {
            // With zero or one mesh there is nothing to order across, so the identity is returned
            // unchanged.
            if (meshes.Count <= 1) return System.Numerics.Matrix4x4.Identity;

            // The core method depends only on whether the first mesh is upper, so all meshes in
            // the list are expected to share the same jaw side.
            var c = isUshaped ? meshes[0].IsUpper() ?
                Unittasks.CoreMethod.SWAP_X_Z : Unittasks.CoreMethod.SWAP_X_NZ : Unittasks.CoreMethod.IDENTITY;
            var ltc = Unittasks.Trio.CreateLeftToRightAlgorithm(c);
            var v = await ltc.Apply(meshes);
            // For a U-shaped view of a lower jaw the first two rows swap, which pairs with the
            // SWAP_X_NZ method chosen above. The third row always stays last.
            if (isUshaped)
                return Columns(meshes[0].IsUpper() ? new System.Numerics.Vector3(v.X1, v.Y1, v.Z1) :
                    new System.Numerics.Vector3(v.X2, v.Y2, v.Z2),
                meshes[0].IsUpper() ? new System.Numerics.Vector3(v.X2, v.Y2, v.Z2) :
                    new System.Numerics.Vector3(v.X1, v.Y1, v.Z1),
                new System.Numerics.Vector3(v.X3, v.Y3, v.Z3));
            else return Columns(new System.Numerics.Vector3(v.X1, v.Y1, v.Z1),
                new System.Numerics.Vector3(v.X2, v.Y2, v.Z2),
                new System.Numerics.Vector3(v.X3, v.Y3, v.Z3));
        }
        /// <summary>The rotation whose first three columns are c1, c2 and c3.</summary>
        private static System.Numerics.Matrix4x4 Columns(System.Numerics.Vector3 c1, System.Numerics.Vector3 c2, System.Numerics.Vector3 c3)
        {
            var m = System.Numerics.Matrix4x4.Identity;
            m.SetColumn1(new System.Numerics.Vector4(c1, 0));
            m.SetColumn2(new System.Numerics.Vector4(c2, 0));
            m.SetColumn3(new System.Numerics.Vector4(c3, 0));
            return m;
        }
        /// <summary>The first two columns of a rotation dumped by Columns.</summary>
        private static (System.Numerics.Vector3, System.Numerics.Vector3) Decouple3x3(this System.Numerics.Matrix4x4 m)
            => (new(m.M11, m.M21, m.M31), new(m.M12, m.M22, m.M32));
        /// <summary>A suggested pair of axes as a rotation; the third column is their cross product.</summary>
        private static System.Numerics.Matrix4x4 ReadOut(this Tuple<System.Numerics.Vector3, System.Numerics.Vector3> axes)
            => Columns(axes.Item1, axes.Item2, System.Numerics.Vector3.Cross(axes.Item1, axes.Item2));
        /// <summary>Snaps vectors to their closest unit vectors.</summary>
        public static void Snap(ref System.Numerics.Vector3 forward, ref System.Numerics.Vector3 right)
        {
            var fwX = System.Math.Abs(System.Numerics.Vector3.Dot(forward, System.Numerics.Vector3.UnitX));
            var fwY = System.Math.Abs(System.Numerics.Vector3.Dot(forward, System.Numerics.Vector3.UnitY));
            var fwZ = System.Math.Abs(System.Numerics.Vector3.Dot(forward, System.Numerics.Vector3.UnitZ));
            var rtX = System.Math.Abs(System.Numerics.Vector3.Dot(right, System.Numerics.Vector3.UnitX));
            var rtY = System.Math.Abs(System.Numerics.Vector3.Dot(right, System.Numerics.Vector3.UnitY));
            var rtZ = System.Math.Abs(System.Numerics.Vector3.Dot(right, System.Numerics.Vector3.UnitZ));

            var fw = System.Math.Max(System.Math.Max(fwX, fwY), fwZ);
            var rt = System.Math.Max(System.Math.Max(rtX, rtY), rtZ);
            // Forward vector order
            var fw0 = fw > rt ? forward : right;
            var fw1 = fw > rt ? right : forward;
            var fw0X = System.Numerics.Vector3.Dot(fw0, System.Numerics.Vector3.UnitX);
            var fw0Y = System.Numerics.Vector3.Dot(fw0, System.Numerics.Vector3.UnitY);
            var fw0Z = System.Numerics.Vector3.Dot(fw0, System.Numerics.Vector3.UnitZ);
            // On ties the checks prefer X, then Y, then Z. A zero component gives Math.Sign 0, so
            // a vector lying off the chosen axis by exactly 90 degrees would snap to the zero
            // vector.
            if (System.Math.Abs(fw0X) >= System.Math.Abs(fw0Y) && System.Math.Abs(fw0X) >= System.Math.Abs(fw0Z))
                fw0 = System.Numerics.Vector3.UnitX * System.Math.Sign(fw0X);
            else if (System.Math.Abs(fw0Y) >= System.Math.Abs(fw0X) && System.Math.Abs(fw0Y) >= System.Math.Abs(fw0Z))
                fw0 = System.Numerics.Vector3.UnitY * System.Math.Sign(fw0Y);
            else fw0 = System.Numerics.Vector3.UnitZ * System.Math.Sign(fw0Z);
            // Ditch parallel component
            fw1 -= fw0 * System.Numerics.Vector3.Dot(fw0, fw1);
            var fw1X = System.Numerics.Vector3.Dot(fw1, System.Numerics.Vector3.UnitX);
            var fw1Y = System.Numerics.Vector3.Dot(fw1, System.Numerics.Vector3.UnitY);
            var fw1Z = System.Numerics.Vector3.Dot(fw1, System.Numerics.Vector3.UnitZ);
            // Force unit vectors
            if (System.Math.Abs(fw1X) >= System.Math.Abs(fw1Y) && System.Math.Abs(fw1X) >= System.Math.Abs(fw1Z))
                fw1 = System.Numerics.Vector3.UnitX * System.Math.Sign(fw1X);
            else if (System.Math.Abs(fw1Y) >= System.Math.Abs(fw1X) && System.Math.Abs(fw1Y) >= System.Math.Abs(fw1Z))
                fw1 = System.Numerics.Vector3.UnitY * System.Math.Sign(fw1Y);
            else fw1 = System.Numerics.Vector3.UnitZ * System.Math.Sign(fw1Z);
            // Output orientation
            if (fw > rt)
            {
                forward = fw0;
                right = fw1;
            }
            else
            {
                right = fw0;
                forward = fw1;
            }
        }
        /// <summary>
        /// Suggest a view for inspecting a jaw, which is either upper or lower or whatever else, considering views of 
        /// possibly multiple meshes. Dumps rotation matrix in column-major order.
        /// </summary>
        public static async Task<System.Numerics.Matrix4x4> SuggestJawMeshViewEx(
            IList<LibPP.eDentalObject> meshes, bool isAllInOne = false, bool isUshaped = false,
            bool isRegistered = false
        )
        {
            // In all-in-one mode only the first mesh is used, and the list must contain at least
            // one mesh. isFrontal stays false here, so the side view is always suggested.
            if (isAllInOne) return (await SuggestJawMeshView(meshes[0], isAllInOne, isUshaped: isUshaped, isRegistered: isRegistered)).ReadOut();
            // One mesh or none yields the identity from SuggestJawMeshViewRaw, which skips
            // snapping.
            if (meshes.Count <= 1) return await SuggestJawMeshViewRaw(meshes, isUshaped);
            var m = await SuggestJawMeshViewRaw(meshes, isUshaped);
            var (forward, right) = m.Decouple3x3();
            Snap(ref forward, ref right);
            // After snapping, forward and right are distinct signed unit axes. Their cross product
            // is therefore a unit axis too, so the three rows form an axis-aligned rotation.
            return Columns(forward, right, System.Numerics.Vector3.Cross(forward, right));
        }
        /// <summary>
        /// Merges a mesh into another.
        /// </summary>
        public static Task<bool> MergeToMesh(
            LibPP.eDentalObject o, Geometry g
        ) => new DispatchedParallelTask(
                t =>
                {
                    // The incoming geometry is loaded into a temporary handle, and o is copied
                    // into h2. The union writes its result back into o, which reads from the copy
                    // rather than from the object being overwritten.
                    using var h = new TemporaryDentalHandle(t);
                    using var h2 = new TemporaryDentalCopy(t, o: o);
                    // Positions are flattened to x, y, z triples, so the vertex array length is
                    // three times the vertex count. The indices are passed through unchanged.
                    if (t.FailTaskIf(Core3D_WinRT.API.setMesh(h.Cast,
                        [.. g.Vertices.SelectMany(v => v.Position.ToArray())],
                        [.. g.Indices]),
                        nameof(Core3D_WinRT.API.setMesh), h.Handle)) return;
                    // A failed union leaves the task marked failed. The temporaries are disposed
                    // either way, because of the using declarations.
                    t.FailTaskIf(Core3D_WinRT.API.meshUnion([h.Cast, h2.Cast], false, (ulong)o),
                        nameof(Core3D_WinRT.API.meshUnion), o);
                }, inputsRW: [o]).WaitUntilFinishedAndReportStatusEx();
        /// <summary>
        /// Subtracts a mesh from another.
        /// </summary>
        public static Task<bool> SubtractFromMesh(
            LibPP.eDentalObject o, Geometry g
        ) => new DispatchedParallelTask(
                t =>
                {
                    using var h = new TemporaryDentalHandle(t);
                    // The copy of o is the left operand and the new geometry the right one, so the
                    // order gives o minus g. The result overwrites o.
                    using var h2 = new TemporaryDentalCopy(t, o: o);
                    if (t.FailTaskIf(Core3D_WinRT.API.setMesh(h.Cast,
                        [.. g.Vertices.SelectMany(v => v.Position.ToArray())],
                        [.. g.Indices]),
                        nameof(Core3D_WinRT.API.setMesh), h.Handle)) return;
                    // Operation code 2 is passed straight to the boolean op. Swapping h2 and h
                    // would reverse the subtraction.
                    t.FailTaskIf(Core3D_WinRT.API.meshBooleanOp(h2.Cast, h.Cast, 2, (ulong)o),
                        nameof(Core3D_WinRT.API.meshBooleanOp), o);
                }, inputsRW: [o]).WaitUntilFinishedAndReportStatusEx();
        /// <summary>
        /// Calculates the average normal (in local space) of a mesh.
        /// </summary>
        public static DispatchedParallelTaskS<System.Numerics.Vector3> GetMedianNormal(LibPP.eDentalObject o)
            => new(t =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.computeMedianNormal((ulong)o, out var f), nameof(Core3D_WinRT.API.computeMedianNormal), o)) return;
                t.SetTaskResult(f.ToVector3());
            }, [o]);
        /// <summary>
        /// Applies a registered core method on a mesh.
        /// </summary>
        public static DispatchedParallelTask ApplyCoreMethod<T>(LibPP.eDentalObject dst,
            CoreMethod<T> method, T arg, bool preventFetching = false) => new(t =>
            {
                // This is set before the method runs, so the method sees the fetching choice for
                // this task.
                t.PreventFetching = preventFetching;
                method(t, dst, arg);
            }, inputsRW: [dst]);
        /// <summary>
        /// Checks whether a set of points lies on a mesh.
        /// </summary>
        public static async Task<bool> IsOnMeshAsync(LibPP.eDentalObject src, System.Numerics.Vector3[] points,
            float minProp = 1f, float maxDist = 0.05f)
            => await new DispatchedParallelTaskS<bool>(t =>
            {
                // Points are flattened to x, y, z triples. minProp defaults to 1, which asks for
                // every point, and maxDist is the tolerance passed to isOnMesh.
                if (t.FailTaskIf(Core3D_WinRT.API.isOnMesh(points.CombineUniformIntoArray(pt => pt.ToArray()),
                    (ulong)src, minProp, maxDist, out var onMesh), nameof(Core3D_WinRT.API.isOnMesh), src)) return;
                t.SetTaskResult(onMesh);
            }, [src]).WaitUntilFinishedAndGetResultEx() == true;
        /// <summary>
        /// Represents a collision test query.
        /// </summary>
        public struct CollisionTestQuery(LibPP.eDentalObject collider1,
            LibPP.eDentalObject collider2, System.Numerics.Matrix4x4 m,
            object? object1 = null, object? object2 = null)
        {
            public readonly LibPP.eDentalObject Collider1 = collider1, Collider2 = collider2;
            public readonly object? Object1 = object1, Object2 = object2;
            public readonly System.Numerics.Matrix4x4 M = m;
        }
        /// <summary>
        /// Reports the the result of a collision test.
        /// </summary>
        public class CollisionResult
        {
            /// <summary>Retrieves the amount of vertices colliding against mesh 1.</summary>
            public int Colliding1 => Weight1!.Count(v => v < 0);
            /// <summary>Retrieves the amount of vertices colliding against mesh 2.</summary>
            public int Colliding2 => Weight2!.Count(v => v < 0);
            /// <summary>Retrieves the fraction of vertices colliding against mesh 1.</summary>
            public float CollidingFraction1 => Colliding1 * 1.0f / Vs1;
            /// <summary>Retrieves the fraction of vertices colliding against mesh 2.</summary>
            public float CollidingFraction2 => Colliding2 * 1.0f / Vs2;
            /// <summary>Retrieves the fraction of indices associated with vertices that collide against 
            /// mesh 1 (only valid for partial collisions).</summary>
            public float PartialCollidingFraction => Indices1!.Length * 1.0f / Vs1;
            /// <summary>For fast collisions only.</summary>
            public CollisionResult(
                LibPP.eDentalObject object1, LibPP.eDentalObject object2,
                System.Numerics.Matrix4x4 m, bool fastCollisionResult
            )
            {
                // Fast results carry only a yes or no answer. Indices, weights and counts stay
                // null or zero, so the per-vertex properties cannot be used with them.
                FastCollision = true;
                FastCollisionResult = fastCollisionResult;
                Indices1 = Indices2 = null;
                Weight1 = Weight2 = null;
                M = m;
                Vs1 = Vs2 = 0;
                PartialCollision = false;
                Object1 = object1;
                Object2 = object2;
                Addon1 = Addon2 = null;
            }
            /// <summary>For fast collisions only.</summary>
            public CollisionResult(CollisionTestQuery q, bool fastCollisionResult)
            {
                // Unlike the other fast constructor, this one keeps the query's addon objects.
                FastCollision = true;
                FastCollisionResult = fastCollisionResult;
                Indices1 = Indices2 = null;
                Weight1 = Weight2 = null;
                M = q.M;
                Vs1 = Vs2 = 0;
                PartialCollision = false;
                Object1 = q.Collider1;
                Object2 = q.Collider2;
                Addon1 = q.Object1;
                Addon2 = q.Object2;
            }
            /// <summary>For non-fast collisions.</summary>
            public CollisionResult(LibPP.eDentalObject object1, int[] indices1, float[] weight1,
                LibPP.eDentalObject object2, int[] indices2, float[] weight2, System.Numerics.Matrix4x4 m, int vs1, int vs2,
                bool partialCollision = false)
            {
                // Non-fast results never set FastCollisionResult, so a false value there does not
                // mean that nothing collided.
                FastCollisionResult = false;
                FastCollision = false;
                Indices1 = indices1;
                Indices2 = indices2;
                Weight1 = weight1;
                Weight2 = weight2;
                M = m;
                Vs1 = vs1;
                Vs2 = vs2;
                PartialCollision = partialCollision;
                Object1 = object1;
                Object2 = object2;
                Addon1 = Addon2 = null;
            }
            /// <summary>
            /// Turn the index subset of mesh 1 being used to test collision into its colouring subset.
            /// </summary>
            /// <returns>The reinterpreted collision infomation.</returns>
            public CollisionResult Reinterpret()
            {
                // Subtract Indices1 from range (0..VERTICES_1)
                int[] newIdx = [.. Enumerable.Range(0, Vs1).Except(Indices1!)];
                return new(Object1, newIdx, Weight1!, Object2, Indices2!, Weight2!, M, Vs1, Vs2, PartialCollision);
            }
            /// <summary>The indices of calculated vertices (which the collision test is being applied) for collider 1.</summary>
            public readonly int[]? Indices1;
            /// <summary>The indices of calculated vertices (which the collision test is being applied) for collider 2.</summary>
            public readonly int[]? Indices2;
            /// <summary>Retrieves the weights of vertices that collide against (or are within a safe distance from) mesh 1.</summary>
            public readonly float[]? Weight1;
            /// <summary>Retrieves the weights of vertices that collide against (or are within a safe distance from) mesh 2.</summary>
            public readonly float[]? Weight2;
            /// <summary>Whether the collision task has been cancelled.</summary>
            public bool Cancelled;
            /// <summary>The object identifier associated with collider 1.</summary>
            public readonly LibPP.eDentalObject Object1;
            /// <summary>The object identifier associated with collider 2.</summary>
            public readonly LibPP.eDentalObject Object2;
            /// <summary>The matrix representing the transformation chain q from a copy of the model 2 
            /// to the space of the model 1.</summary>
            public readonly System.Numerics.Matrix4x4 M;
            /// <summary>For custom data associated with type identifier 0.</summary>
            public readonly object? Addon1;
            /// <summary>For custom data associated with type identifier 1.</summary>
            public readonly object? Addon2;
            /// <summary>How many vertices are tested for collision in mesh 1.</summary>
            public readonly int Vs1;
            /// <summary>How many vertices are tested for collision in mesh 2.</summary>
            public readonly int Vs2;
            /// <summary>Whether partial intersections have been evaluated.</summary>
            public readonly bool PartialCollision;
            /// <summary>Whether fast intersections have been evaluated.</summary>
            public readonly bool FastCollision;
            /// <summary>The actual fast collision result (that does not say anything about what vertices colided).</summary>
            public readonly bool FastCollisionResult;
        }
    }
}
