/*
 * Wraps native mesh-engine calls from Core3D_WinRT.API (remeshing, hole filling, alignment,
 * merging, state save and restore, mesh queries) in dispatched tasks that run on eDentalObject
 * handles cast to ulong. Each method builds a task whose delegate calls the engine and passes the
 * result code to t.FailTaskIf, which returns true on failure so the delegate can stop early. Query
 * tasks store their value with t.SetTaskResult. The constructor arguments list the objects a task
 * reads and the ones it changes. A few async helpers await such tasks in sequence and undo their
 * own work when a later step fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using static Core3D_WinRT.API;
using static Dental.Utils.Extensions;
using static Dental.VisLib.Core.Tools;
using static Dental.VisLib.Core.AllDispatchedParallelTasks;
using static Dental.VisLibPP.Extensions;
using static Dental.VisLibPP.Extensions2;

namespace Dental.CAD.Tools
{
   public static partial class Tools
   {
      /// <summary>
      /// Largest-component reduction runs only when reduceCCs is set and remesh succeeded; the
      /// non-short-circuit &amp; still evaluates the remesh call first either way.
      /// </summary>
      public static DispatchedParallelTask Remesh(eDentalObject dst, bool reduceCCs = true, float sharpness = 4, bool closedMesh = true, uint resolution = 8)
      {
         return new DispatchedParallelTask((t) =>
         {
            if (!t.FailTaskIf(remesh((ulong) dst, sharpness, closedMesh, resolution), nameof(remesh), dst) & reduceCCs)
            {
               t.FailTaskIf(reduceToLargestComponent((ulong) dst), nameof(reduceToLargestComponent), dst);
            }
         }, null, new[] {dst}, null, true);
      }

      public static DispatchedParallelTaskS<TeethPocketsResult> CreateToothPockets(IEnumerable<eDentalObject> srcs, eDentalObject dst, float offset)
      {
         return new DispatchedParallelTaskS<TeethPocketsResult>((t) =>
         {
            t.FailTaskIf(createToothPockets((ulong) dst, srcs.Select(o => (ulong) o).ToArray(), offset, out _, out _), nameof(createToothPockets), dst);
         }, srcs, new[] {dst});
      }

      public static DispatchedParallelTaskS<uint> Create3DBrush(float[] profile)
      {
         return new DispatchedParallelTaskS<uint>((t) =>
         {
            // A failed brush creation returns without setting a result, so the task result holds
            // only a tool id the engine actually produced.
            if (t.FailTaskIf(create3DBrush(profile, out uint tool), nameof(create3DBrush))) return;
            t.SetTaskResult(tool);
         });
      }

      public static DispatchedParallelTask ReconstructState(byte[] state, bool cleanReconstructedObjects)
      {
         return new DispatchedParallelTask((t) =>
         {
            t.FailTaskIf(reconstructState(state, cleanReconstructedObjects), nameof(reconstructState));
         }, null, null, null, true);
      }
      
      public static DispatchedParallelTaskC<Tuple<byte[], string>> SaveState(bool saveCoreState, bool snapshot, bool cleanAfterwards)
      {
         return new DispatchedParallelTaskC<Tuple<byte[], string>>((t) =>
         {
            // The engine keeps no separate history text; a snapshot is the full state, otherwise only
            // the changes are saved, and without saveCoreState no core state is taken at all.
            byte[] state = null;
            string history = null;
            // When saveCoreState is false the engine is not called and the result carries two
            // nulls; on engine failure no result is set at all.
            if (saveCoreState && t.FailTaskIf(snapshot ? saveState(out state, cleanAfterwards) : saveStateChanges(out state, cleanAfterwards), nameof(saveState))) return;
            t.SetTaskResult(new Tuple<byte[], string>(state, history));
         }, null, null, null, true);
      }

      public static byte[] GetEmptyState()
      {
         // Returns a new 40-byte array on every call, all zero except the first byte, so callers
         // can modify it freely.
         var ret = new byte[40];
         ret[0] = 1;
         return ret;
      }
      
      public static DispatchedParallelTask PartialHoleFilling(eDentalObject dst, D3DApp.BoundarySelection bridgeStart, D3DApp.BoundarySelection bridgeEnd)
      {
         return new DispatchedParallelTask((t) =>
         {
            var hole1 = bridgeStart.SelectedIndex;
            var hole2 = bridgeEnd.SelectedIndex;
            // An unselected loop yields null here rather than an empty array; CheckBridge receives
            // it as is and aborts the task by returning true.
            var border1 = bridgeStart.SelectedLoop?.ToArray();
            var border2 = bridgeEnd.SelectedLoop?.ToArray();
            if (CheckBridge(dst, hole1, hole2, border1, border2, t)) return;
            // Uses the two-hole fillMeshHole overload with a final argument of 1, whereas
            // CompleteHoleFilling uses the single-vertex overload with 0.
            t.FailTaskIf(fillMeshHole((ulong) dst, hole1, hole2, 1), nameof(fillMeshHole), dst);
         }, null, new[] {dst});
      }

      public static DispatchedParallelTask BridgeHoleFilling(eDentalObject dst, D3DApp.BoundarySelection bridgeStart, D3DApp.BoundarySelection bridgeEnd)
      {
         return new DispatchedParallelTask((t) =>
         {
            var hole1 = bridgeStart.SelectedIndex;
            var hole2 = bridgeEnd.SelectedIndex;
            var border1 = bridgeStart.SelectedLoop?.ToArray();
            var border2 = bridgeEnd.SelectedLoop?.ToArray();
            if (CheckBridge(dst, hole1, hole2, border1, border2, t)) return;
            t.FailTaskIf(addMeshBridge((ulong) dst, hole1, hole2, 1), nameof(addMeshBridge), dst);
         }, null, new[] {dst});
      }

      public static DispatchedParallelTask CompleteHoleFilling(eDentalObject dst, int holeVertex)
      {
         return new DispatchedParallelTask((t) =>
         {
            t.FailTaskIf(fillMeshHole((ulong) dst, holeVertex, 0), nameof(fillMeshHole), dst);
         }, null, new[] {dst});
      }

      public static DispatchedParallelTaskS<MeshCounts> GetMeshCounts(eDentalObject src)
      {
         return new DispatchedParallelTaskS<MeshCounts>((t) =>
         {
            if (t.FailTaskIf(getMeshCounts((ulong) src, out var numOfVertices, out var numOfTriangles), nameof(getMeshCounts), src)) return;
            t.SetTaskResult(new MeshCounts(numOfVertices, numOfTriangles));
         }, new[] {src}, null, null, false, null, true);
      }
      
      public static DispatchedParallelTaskS<System.Numerics.Vector3> GetMeshGravityCenter(eDentalObject src)
      {
         return new DispatchedParallelTaskS<System.Numerics.Vector3>((t) =>
         {
            if (t.FailTaskIf(getMeshGravityCenter((ulong) src, out var gravityCenter), nameof(getMeshGravityCenter), src)) return;
            t.SetTaskResult(gravityCenter.ToVector3());
         }, new[] {src}, null, null, false, null, true);
      }
      
      public static DispatchedParallelTaskS<System.Numerics.Vector3> GetCentroid(eDentalObject src, bool inOriginalSpace = false)
      {
         return new DispatchedParallelTaskS<System.Numerics.Vector3>((t) =>
         {
            var vts = (float[]) null; 
            // The short-circuit || fetches the total transform only when the mesh was read and
            // inOriginalSpace is set; otherwise vts stays null and is never used below.
            if (t.FailTaskIf(getMesh((ulong) src, out var m), nameof(getMesh), src) ||
                (inOriginalSpace && t.FailTaskIf(getTotalTransform((ulong) src, out vts), nameof(getTotalTransform), src))) return;
            // The engine returns vertices as a flat x,y,z float array, so it is split into triples
            // before the centre is computed.
            var vs = m.Vertices.SplitByIntoArray<float>(3).Select((p) => p.ToVector3()).ToArray();
            var ret = vs.ComputeBoundingBodyCenter();
            // The centre is computed in the current placement; inverting the total transform maps
            // it back to where the point sat before that transform was applied.
            t.SetTaskResult(inOriginalSpace ? System.Numerics.Vector3.Transform(ret, vts.ToMatrix4x4().InvertM()) : ret);
         }, new[] {src}, null, null, false, null, true);
      }

      public static async Task<eDentalObject> SetMesh(LTSFolder LTSFolder, string file, eDentalObject o, System.Numerics.Matrix4x4? transformation, System.Numerics.Matrix4x4 m)
      {
         var r = await SetMeshEx(LTSFolder, file, App.Current.D3DMain.GeometryManager,
            o,
            false, true).WaitUntilFinishedAndGetResult();
         if (!r.HasValue) return eDentalObject.Null;
         // Lifted nullable multiply: a null transformation makes fullM null and the transform step
         // is skipped, m included. With System.Numerics row vectors, transformation is applied
         // before m.
         var fullM = transformation * m;
         if (fullM.HasValue && !await Transform(fullM.Value, new[] {r.Value}).WaitUntilFinishedAndReportStatus())
         {
            // The freshly loaded object is destroyed on a failed transform, so callers never
            // receive a half-placed mesh.
            await Destroy(new[] {r.Value}).WaitUntilFinished();
            return eDentalObject.Null;
         }

         return r.Value;
      }

      public static DispatchedParallelTaskS<bool> KeyBasedAutoAlignment(IEnumerable<eDentalObject> os, eDentalObject refO, eDentalObject moveO)
      {
         return new DispatchedParallelTaskS<bool>((t) =>
         {
            // Preset to false so every early return below reports that no alignment was applied.
            t.SetTaskResult(false);
            const uint waitTime = 70;
            if (t.FailTaskIf(autoAlignMeshes((ulong) refO, (ulong) moveO, waitTime, out float[] matrixRet), nameof(autoAlignMeshes)))
            {
               // Recover lets the task continue after the first failure, so a retry can be made
               // with a normals-flipped temporary copy of the reference; refO itself is not
               // altered.
               t.Recover();
               using var tdc = new TemporaryDentalCopy(t, eDentalObject.Core, refO);
               if (t.FailTaskIf(flipNormals(tdc.Cast), nameof(flipNormals)) || t.FailTaskIf(
                      autoAlignMeshes(tdc.Cast, (ulong) moveO, waitTime, out matrixRet), nameof(autoAlignMeshes)))
               {
                  t.Recover();
                  return;
               }
            }

            // The matrix is applied to every object in os, which was passed as the task's
            // read-write set and is read back here through t.InputsRW.
            InternalBatch(t.InputsRW, (t1, dst, i) => t1.FailTaskIf(transform((ulong) dst, matrixRet), nameof(transform), dst), t, false, false, false);
            t.SetTaskResult(true);
         }, new[] {refO}, os);
      }
      
      public static DispatchedParallelTask ReduceToLargestCC(IEnumerable<eDentalObject> dsts)
      {
         return Batch(dsts, (t, dst, i) => t.FailTaskIf(
                                   reduceToLargestComponent((ulong) dst), nameof(reduceToLargestComponent), dst));
      }
      
      public static async Task<Tuple<bool, List<eDentalObject>>> ReduceToLargestCCAsync(IEnumerable<eDentalObject> dsts)
      {
         var criticallyReduced = new List<eDentalObject>();
         var t = Batch(dsts, (task, dst, i) =>
                            {
                               // Each failure returns true right away, so that object is left out
                               // of the size check below.
                               if (task.FailTaskIf(getMeshCounts((ulong) dst, out uint beforeVertices,  out _), nameof(getMeshCounts), dst)) return true;
                               if (task.FailTaskIf(reduceToLargestComponent((ulong) dst), nameof(reduceToLargestComponent), dst)) return true;
                               if (task.FailTaskIf(getMeshCounts((ulong) dst, out uint afterVertices,  out _), nameof(getMeshCounts), dst)) return true;
                               // Flags objects that lost more than 10% of their vertices: 1000
                               // before and 899 after gives 899 < 900, so the object is flagged;
                               // 900 after is not.
                               if (afterVertices < beforeVertices * 0.9f) criticallyReduced.Add(dst);
                               return false;
                            });
         var ret = await t.WaitUntilFinishedAndReportStatusEx();
         if (!ret)
         {
            // On overall failure the list is emptied, so the caller gets false together with an
            // empty list instead of partial results.
            criticallyReduced.Clear();
         }
         return new Tuple<bool, List<eDentalObject>>(ret, criticallyReduced);
      }

      public static DispatchedParallelTask Merge(MergeDesc md)
      {
         return new DispatchedParallelTask((t) =>
         {
            t.PreventFetching = true;
            // md.Ex selects the tray-handle merge, which uses only Gum, Base and
            // DentureBorderPoly; the other path also takes Jaw and AlveolarPoly. Both write into
            // GumAndBase.
            if (md.Ex)
            {
               t.FailTaskIf(mergeTrayhandleAndBase((ulong) md.Gum, (ulong) md.Base, (ulong) md.DentureBorderPoly, (ulong) md.GumAndBase),  nameof(mergeTrayhandleAndBase));
            }
            else
            {
               t.FailTaskIf(mergeGumWithBase((ulong) md.Gum, (ulong) md.Base, (ulong) md.Jaw, (ulong) md.DentureBorderPoly, (ulong) md.AlveolarPoly, (ulong) md.GumAndBase),  nameof(mergeGumWithBase));
            }
         }, new[] {md.AlveolarPoly, md.Base, md.DentureBorderPoly, md.Gum, md.Jaw}, null, new[] {md.GumAndBase});
      }

      public static DispatchedParallelTask AfterMerge(MergeDesc md)
      {
         return new DispatchedParallelTask((t) =>
         {
            t.PreventFetching = true;
            // Let's smooth it...
            if (t.FailTaskIf(remesh((ulong) md.GumAndBase, 3, true, 8), nameof(remesh), md.GumAndBase) || // sharpness = 3
                t.FailTaskIf(reduceToLargestComponent((ulong) md.GumAndBase),  nameof(reduceToLargestComponent), md.GumAndBase))
            {
            }
         }, null, new[] {md.GumAndBase}, null, true);
      }
      
      public static async Task DecryptMeshAsync(this string path)
      {
         GeometryManager gm = App.Current.D3DMain.GeometryManager;
         var g = await gm.GetGeometryAsync(path);
#pragma warning disable SYSLIB1045
         // Replace is case-insensitive and swaps every occurrence of the substring, so "a.STC"
         // becomes "a.stl".
         var dstPath = path.Replace(".stc", ".stl", System.StringComparison.OrdinalIgnoreCase);
#pragma warning restore SYSLIB1045
         await gm.Write(dstPath, g);
      }

      public static async Task EncryptMeshAsync(this string path)
      {
         GeometryManager gm = App.Current.D3DMain.GeometryManager;
         var g = await gm.GetGeometryAsync(path);
#pragma warning disable SYSLIB1045
         // Mirror of DecryptMeshAsync: reads the geometry and writes it back under the path with
         // ".stl" swapped for ".stc".
         var dstPath = path.Replace(".stl", ".stc", System.StringComparison.OrdinalIgnoreCase);
#pragma warning restore SYSLIB1045
         await gm.Write(dstPath, g);
      }
      
      /// <summary>
      /// Runs synchronously inside an existing task rather than creating one, and returns true when
      /// milling failed.
      /// </summary>
      public static bool MillingCore(DispatchedParallelTask t, eDentalObject o, float offset) => t.FailTaskIf(millMesh((ulong) o, offset), nameof(millMesh), o);
      
      public static DispatchedParallelTask FlipByOKET(IEnumerable<eDentalObject> dsts, bool flip = true)
      {
         return Batch(dsts, (t, dst, i) => 
                           {
                              if (t.FailTaskIf(estimateTopViewDirection((ulong) dst, out float[] normal), nameof(estimateTopViewDirection), dst)) return true;
                              // The reference is -Z when IsUpper() equals flip, else +Z. Example:
                              // an upper jaw with flip true and an estimated direction of (0,0,1)
                              // gives a dot product of -1, so its normals are flipped.
                              if (Vector3.Dot(normal.ToVector3(), new Vector3(0, 0, dst.IsUpper() == flip ? -1 : 1)) < 0)
                              {
                                 return t.FailTaskIf(flipNormals((ulong) dst), nameof(flipNormals), dst);
                              }

                              return true;
                           });
      }
      
      public static DispatchedParallelTaskS<System.Numerics.Matrix4x4> AutoAlign(eDentalObject src, eDentalObject dst, uint waitTime, bool transform = true)
      {
         return new DispatchedParallelTaskS<System.Numerics.Matrix4x4>((t) =>
         {
            // Identity is returned both on failure and for a real identity result, so callers
            // cannot tell them apart by the value alone. The call is fully qualified because the
            // transform parameter hides the API method name.
            t.SetTaskResult(t.FailTaskIf(autoAlignMeshes((ulong) src, (ulong) dst, waitTime, out float[] matrixRet), nameof(autoAlignMeshes)) ||
                            (transform && t.FailTaskIf(Core3D_WinRT.API.transform((ulong) dst, matrixRet), nameof(transform))) ? System.Numerics.Matrix4x4.Identity : matrixRet.ToMatrix4x4());
         }, transform ? new[] {src} : new[] {src, dst}, transform ? new[] {dst} : null);
      }

      public static DispatchedParallelTaskS<System.Numerics.Matrix4x4> PreAlign(eDentalObject src, float[] srcPoints, eDentalObject dst, float[] dstPoints)
      {
         return new DispatchedParallelTaskS<System.Numerics.Matrix4x4>((t) =>
         {
            // Only the two point lists take part in the computation; the matrix is returned
            // without being applied to dst.
            t.SetTaskResult(t.FailTaskIf(alignPairedPoints(srcPoints, dstPoints, out float[] matrixRet), "alignMeshes") ? System.Numerics.Matrix4x4.Identity : matrixRet.ToMatrix4x4());
         }, new[] {src}, new[] {dst});
      }

   }
}
