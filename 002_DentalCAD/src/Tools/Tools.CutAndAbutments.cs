/*
 * Wraps calls into the native geometry layer (Core3D_WinRT.API) in dispatched parallel tasks, for
 * cutting and refining jaw meshes, growing, shrinking and inverting vertex selections, custom tray
 * outflow channels, STL export, marker loading, and registering and fitting abutments. Each method
 * builds a DispatchedParallelTask variant whose body passes object handles to the native call as
 * ulong and lists the handles it touches as task inputs, with read-write inputs where the native
 * call changes them. FailTaskIf returns true when a native call failed, and the body then returns
 * at once, so later steps never run on a partly processed mesh. The async wrappers await the task
 * and return its result or its success status. The uint IDs that registerAbutment hands out in
 * LoadAbutmentsAsync key the result dictionary and are the kind of ID the likelihood and best-fit
 * calls take.
 */
using Dental.CAD.LibraryReaders;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.License;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Dental.CAD.LibraryReaders.AbutmentsLib;
using Matrix4x4 = System.Numerics.Matrix4x4;

namespace Dental.CAD.Tools
{
    public static partial class Tools
    {
        /// <summary>
        /// Builds a task that cuts src along the polyline object srcPoly into dst1 and dst2, then
        /// refines each piece. A null vertex array or a null src or srcPoly handle gives an already
        /// failed task instead of throwing, so callers always get a task object back.
        /// </summary>
        public static DispatchedParallelTask CutAndRefineMesh(eDentalObject src, int[] vertices, eDentalObject srcPoly, eDentalObject dst1, eDentalObject dst2)
        {
            if (vertices == null)
                return DispatchedParallelTask.GetFailedTask();

            if (src.IsNull())
                return DispatchedParallelTask.GetFailedTask();

            if (srcPoly.IsNull())
                return DispatchedParallelTask.GetFailedTask();

            return new DispatchedParallelTask((t) =>
            {
                t.PreventFetching = true;
                Int32 v;
                // The native call picks one seed vertex v of srcPoly from the candidate vertices,
                // and cutMesh then takes v as its index argument.
                if (t.FailTaskIf(Core3D_WinRT.API.suggestVertexInside((ulong)srcPoly, vertices, out v), "suggestVertexInside", srcPoly))
                    return;
                if (t.FailTaskIf(Core3D_WinRT.API.cutMesh((ulong)src, (ulong)srcPoly, v, (ulong)dst1, (ulong)dst2), "cutMesh", src))
                    return;

                // RefineMeshAfterCut returns true only when one of its native steps failed and the
                // task is already marked failed, so neither piece is added as output.
                if (RefineMeshAfterCut(dst1, t))
                    return;
                if (RefineMeshAfterCut(dst2, t))
                    return;

                t.AddOutput(dst1);
                t.AddOutput(dst2);
            }, inputsC: new eDentalObject[] { dst1, dst2 }, inputsRW: new eDentalObject[] { src, srcPoly });
        }

        /// <summary>
        /// Repairs and remeshes a cut piece that still has open boundaries, but only for objects
        /// flagged Upper or Lower; any other piece is left as cut. Returns true only when a native
        /// step failed, and false both on success and when no refinement was needed.
        /// </summary>
        private static bool RefineMeshAfterCut(eDentalObject src, DispatchedParallelTask t)
        {
            if (!src.HasFlag(eDentalObject.Upper) && !src.HasFlag(eDentalObject.Lower))
                return false;

            Int32[] boundaries;
            UInt32 szBoundariesIndices;

            if (t.FailTaskIf(Core3D_WinRT.API.getMeshBoundaries((ulong)src, 0, out _, out boundaries), "getMeshBoundaries", src)) // has any boundary?
                return true;

            // A boundary array with 0 or 1 entries is read as having no boundary components, so
            // the repair and remesh steps are skipped.
            if (boundaries.Length < 2)
                return false; // return false since there is no boundary components

            // The repair can close or change boundaries, which is why they are queried again
            // before the remesh.
            if (t.FailTaskIf(Core3D_WinRT.API.repairMesh((ulong)src, 50, false), "repairMesh", src))
                return true;
            if (t.FailTaskIf(Core3D_WinRT.API.getMeshBoundaries((ulong)src, 0, out _, out boundaries), "getMeshBoundaries", src)) // recheck boundaries (maybe strings has been broken)
                return true;
            if (boundaries.Length < 2)
                return false; // return false since there is no boundary components

            // The first count from getMeshCounts is passed as the last argument of remesh.
            if (t.FailTaskIf(Core3D_WinRT.API.getMeshCounts((ulong)src, out szBoundariesIndices, out _), "getMeshCounts", src)) // remesh
                return true;
            if (t.FailTaskIf(Core3D_WinRT.API.remesh((ulong)src, 9, false, 2, szBoundariesIndices), "remesh", src))
                return true;

            return false;
        }

        /// <summary>
        /// Shrinks the selection vsInside on src by 2, picks a seed vertex of srcPoly from the
        /// shrunk set and returns the region of srcPoly grown from that seed. The task is returned
        /// unstarted-awaited, so the caller has to wait on it to read the vertex indices.
        /// </summary>
        public static DispatchedParallelTaskC<Int32[]> SegmentInsidePolylineWithErosion(eDentalObject src, eDentalObject srcPoly, Int32[] vsInside)
        {
            return new DispatchedParallelTaskC<Int32[]>((t) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.erodeMeshSegment((ulong)src, vsInside, 2, true, out Int32[] es), "erodeMeshSegment", src)) // erode selection
                    return;
                if (t.FailTaskIf(Core3D_WinRT.API.suggestVertexInside((ulong)srcPoly, es, out Int32 v), "suggestVertexInside", srcPoly))
                    return;
                if (t.FailTaskIf(Core3D_WinRT.API.segmentMeshRegion((ulong)srcPoly, v, out Int32[] vsIn), "segmentMeshRegion", src))
                    return;

                t.SetTaskResult(vsIn);
            }, new eDentalObject[] { src, srcPoly });
        }

        /// <summary>
        /// Returns the region of srcPoly grown from vertex idx; a null native result becomes an
        /// empty array, so callers can read Length without a null check.
        /// </summary>
        public static async Task<Int32[]> SegmentMeshRegionAsync(eDentalObject src, eDentalObject srcPoly, Int32 idx)
        {
            return await new DispatchedParallelTaskC<Int32[]>((t) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.segmentMeshRegion((ulong)srcPoly, idx, out Int32[] vsIn), "segmentMeshRegion", srcPoly))
                    return;
                t.SetTaskResult(vsIn ?? new Int32[0]);
            }, new eDentalObject[] { src, srcPoly }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Returns the vertex set that the native layer gives as the inverse of the selection es on
        /// src, with null turned into an empty array.
        /// </summary>
        public static async Task<Int32[]> InvertMeshRegionAsync(eDentalObject src, Int32[] es)
        {
            return await new DispatchedParallelTaskC<Int32[]>((t) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.invertMeshSegment((ulong)src, es, out Int32[] ses), "invertMeshSegment", src))
                    return;

                t.SetTaskResult(ses ?? new Int32[0]);
            }, new eDentalObject[] { src }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Shrinks the selection es on src by distance d, with null turned into an empty array.
        /// </summary>
        public static async Task<Int32[]> ErodeMeshRegionAsync(eDentalObject src, Int32[] es, Single d)
        {
            return await new DispatchedParallelTaskC<Int32[]>((t) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.erodeMeshSegment((ulong)src, es, d, true, out Int32[] ese), "erodeMeshSegment", src)) // erode selection
                    return;

                t.SetTaskResult(ese ?? new Int32[0]);
            }, new eDentalObject[] { src }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Grows the selection es on src by distance d, with null turned into an empty array.
        /// </summary>
        public static async Task<Int32[]> DilateMeshRegionAsync(eDentalObject src, Int32[] es, Single d)
        {
            return await new DispatchedParallelTaskC<Int32[]>((t) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.dilateMeshSegment((ulong)src, es, d, out Int32[] ked), "dilateMeshSegment", src)) // dilate selection
                    return;

                t.SetTaskResult(ked ?? new Int32[0]);
            }, new eDentalObject[] { src }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Asks the native layer for outflow channels between the tops and bottoms vertex sets and
        /// returns them as line segments. The native output is two flat float arrays, three floats
        /// per point, with starts and ends in matching order.
        /// </summary>
        public static async Task<System.Numerics.Vector3[]> SuggestCustomTrayOutflowChannelsAsync(eDentalObject src, Int32[] tops, Int32[] bottoms, Single d)
        {
            return await new DispatchedParallelTaskC<System.Numerics.Vector3[]>((t) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.suggestCustomTrayOutflowChannels((ulong)src, tops, bottoms, d, out Single[] customTrayChannelStarts, out Single[] customTrayChannelEnds), "suggestCustomTrayOutflowChannels", src))
                    return;

                // Each group of three floats becomes one Vector3, so 6 floats give 2 points.
                var starts = customTrayChannelStarts.SplitByIntoArray(3, coords => coords.ToVector3()).ToArray();
                var ends = customTrayChannelEnds.SplitByIntoArray(3, coords => coords.ToVector3()).ToArray();

                // Two entries per channel, end first and start second: with 2 channels the array
                // is [end0, start0, end1, start1].
                System.Numerics.Vector3[] channelLines = new System.Numerics.Vector3[starts.Length * 2];

                for (int i = 0; i < starts.Length; i++)
                {
                    channelLines[i * 2] = ends[i];
                    channelLines[i * 2 + 1] = starts[i];
                }

                t.SetTaskResult(channelLines);
            }, new eDentalObject[] { src }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Cuts the channels into src, which is a read-write input because the native call changes
        /// it. Each Vector3 is flattened into its components, so n points become one float array,
        /// and the result is only the task's success status.
        /// </summary>
        public static async Task<Boolean> PierceCustomTrayOutflowChannelsAsync(eDentalObject src, System.Numerics.Vector3[] tops, System.Numerics.Vector3[] bottoms, Single rTop, Single rBottom)
        {
            return await new DispatchedParallelTask((t) =>
            {
                t.FailTaskIf(Core3D_WinRT.API.pierceCustomTrayOutflowChannels((ulong)src, tops.SelectMany(p => p.ToArray()).ToArray(), bottoms.SelectMany(p => p.ToArray()).ToArray(), rTop, rBottom), "pierceCustomTrayOutflowChannels", src);
            }, inputsRW: new eDentalObject[] { src }).WaitUntilFinishedAndReportStatusEx();
        }

        /// <summary>
        /// Runs CutMesh, returns null if that task failed, otherwise fetches each non-null
        /// destination into the renderer one after another. The returned result carries only the
        /// cut source object; the destinations are not put into it.
        /// </summary>
        public static async Task<CutMeshResult> CutAsync(eDentalObject src, int[] vertices, eDentalObject srcPoly, eDentalObject dst1, eDentalObject dst2)
        {
            DispatchedParallelTaskC<MeshCutInfo> task = CutMesh(src, vertices, srcPoly, dst1, dst2);
            MeshCutInfo res = await task.WaitUntilFinishedAndGetResult();
            if (!task.Succeeded)
                return null;
            CutMeshResult output = new CutMeshResult();
            output.CutObject = res.Source;

            List<eDentalObject> meshes = new List<eDentalObject>();
            if (!res.Destination1.IsNull())
                meshes.Add(res.Destination1);

            if (!res.Destination2.IsNull())
                meshes.Add(res.Destination2);

            foreach (eDentalObject o in meshes)
            {
                await App.Current.D3DMain.FetchObjectAsync(o);
            }
            return output;
        }

        /// <summary>
        /// Exports the mesh of handle as geometry to fileName in destination, returning true only
        /// when the file was written. With renameIfFileExist set, an existing file is first renamed
        /// with an -orig suffix, for example "jaw.stl" to "jaw-orig.stl", and nothing is written
        /// unless that rename reports success.
        /// </summary>
        public static async Task<bool> WriteStlToFileAsync(eDentalObject handle, LTSFolder destination, string fileName,
            bool transfromBack2Origin = true, //this flag is used when during the export, stl has to be exported in origin space
            bool renameIfFileExist = false, Matrix4x4? m = null )
        {
            DispatchedParallelTaskC<Geometry> task = GetMeshContent(handle, transfromBack2Origin, m);
            Geometry stlObjectContent = await task.WaitUntilFinishedAndGetResult();

            if (task.Succeeded && stlObjectContent != null)
            {
                try
                {
                    // success starts true when no rename is asked for, so the write goes ahead
                    // directly.
                    bool success = !renameIfFileExist;
                    if (renameIfFileExist)
                    {
                        string ext = Legacy.GetExtension(fileName);
                        string name = Legacy.GetFileNameWithoutExtension(fileName);
                        try
                        {
                            string newFileName = $"{name}-orig{ext}";
                            success = await DataStorage.TryRenameFileAsync(destination, fileName, newFileName);
                        }
                        catch (Exception)
                        { }
                    }

                    if (success)
                    {
                        LTSFile ff = await destination.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting); // important, otherwise the content will be appended to the existing content!!
                        await App.Current.D3DMain.GeometryManager.Write(ff.Path, stlObjectContent);
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a task that reads the mesh of handle into a Geometry named "export". All
        /// transforms are applied to a temporary copy, not to handle itself.
        /// </summary>
        private static DispatchedParallelTaskC<Geometry> GetMeshContent(eDentalObject handle, bool transformBack2Origin, Matrix4x4? m)
        {
            DispatchedParallelTaskC<Geometry> task = new DispatchedParallelTaskC<Geometry>(
              (t) =>
              {
                  using (TemporaryDentalCopy copy = new TemporaryDentalCopy(t, eDentalObject.TEMPORARY, handle))
                  {
                      // Steps run in this order: the inverse of the handle's total transform when
                      // transformBack2Origin is set, then m when given, then reading the mesh. The
                      // short-circuit operators stop at the first failing call, so a failed
                      // getTotalTransform skips every later step.
                      if (
                          (
                          transformBack2Origin &&
                          (t.FailTaskIf(Core3D_WinRT.API.getTotalTransform((ulong)handle, out float[] x), "getTotalTransform", handle) ||
                          t.FailTaskIf(Core3D_WinRT.API.transform(copy.Cast, x.ToMatrix4x4().InvertM().ToArray()), "transform", copy.Handle)
                          )
                          //if rendering trafo also give, transform it
                          || (m.HasValue && t.FailTaskIf(Core3D_WinRT.API.transform(copy.Cast, m.Value.ToArray()), "transform", copy.Handle))
                          )
                          || t.FailTaskIf(Core3D_WinRT.API.getMesh(copy.Cast, out Core3D_WinRT.MeshData o), "getMesh", copy.Handle)
                          )
                      {
                          return;
                      }
                      const string meshName = "export";

                      (IEnumerable<Vertex> verticies, IEnumerable<Int32> indices) = Dental.VisLib.Extensions.ConvertFromCore(o);

                      Geometry result = new Geometry(meshName, true);
                      result.SetFromMeshData(verticies, indices);
                      t.SetTaskResult(result);
                  }
              }, new eDentalObject[] { handle });
            return task;
        }

        /// <summary>
        /// Loads a marker mesh from file as an original-mesh object for a jaw, stores the new
        /// handle on the marker and registers the marker's display name as its source. With the
        /// Implantologie license the jaw comes from the Upper and Lower bits of the marker's
        /// DentalObject, otherwise from the tooth ID. The handle returned is the default value when
        /// loading produced none.
        /// </summary>
        public static async Task<eDentalObject?> LoadMarker(LTSFile file, MarkerModel marker)
        {
            eDentalObject jaw = Resources.AppLicense == ELicense.Implantologie ? (marker.DentalObject & (eDentalObject.Upper | eDentalObject.Lower)) : Dental.VisLib.Extensions.GetJawTypeFromTooth(marker.ID);

            eDentalObject? newMarkerHandle = await Dental.VisLib.Core.Tools.SetMeshEx(file, App.Current.D3DMain.GeometryManager, eDentalObject.MESH_ORIGINAL | jaw, false, true, false).WaitUntilFinishedAndGetResult();

            eDentalObject newMarkerHandleH = newMarkerHandle.GetValueOrDefault();
            marker.CustomMarkerDentalObjectHandle = newMarkerHandleH;
            StateMachine.Instance.SetSourceOfHandleNoBlock(newMarkerHandleH, marker.DisplayName);

            if (!newMarkerHandleH.IsNull())
            {
                Matrix4x4 markerTransformMatrix = Matrix4x4.Identity;
                // jaw is remapped to the origin-to-marker transform flag of its jaw; when no jaw
                // was found the mesh transform stays the identity.
                if (!jaw.IsNull())
                    jaw = jaw.IsLower() ? eDentalObject.TRANSFORM_LOWERJAW_ORIGIN2MARKER : eDentalObject.TRANSFORM_UPPERJAW_ORIGIN2MARKER;

                if (!jaw.IsNull())
                {
                    markerTransformMatrix = marker.MeshTransform;
                }

                RendererBase rendererBase = App.Current.D3DMain.GetRenderer<RendererBase>(newMarkerHandleH);
                if (rendererBase != null)
                {
                    // System.Numerics uses row vectors, so AxisTransform is applied first and the
                    // mesh transform after it.
                    rendererBase.World = marker.AxisTransform * markerTransformMatrix;
                }
            }

            return newMarkerHandleH;
        }

        /// <summary>
        /// Registers each library abutment with the native layer one at a time, awaiting each task
        /// before the next. Every returned ID maps to its abutment in result, which is not cleared
        /// first. A repeated ID is logged and the later abutment replaces the earlier one. A failed
        /// registration sets the return value to false, but the loop still goes on with the rest.
        /// </summary>
        public static async Task<bool> LoadAbutmentsAsync(List<Abutment> abutmentsLib, Dictionary<uint, Abutment> result)
        {
            bool success = true;
            foreach (Abutment abutment in abutmentsLib)
            {
                DispatchedParallelTaskS<uint> task = new DispatchedParallelTaskS<uint>((t) =>
                {
                    if (t.FailTaskIf(Core3D_WinRT.API.registerAbutment(abutment.Code, abutment.DiameterNominal, (int)abutment.ScrewSystem, out uint abutmentID), "registerAbutment"))
                        return;
                    t.SetTaskResult(abutmentID);
                });

                uint? res = await task.WaitUntilFinishedAndGetResult();
                if (res.HasValue)
                {
                    if (result.ContainsKey(res.Value))
                    {
                        RunningLog.Instance.WriteLine("Duplicating abutment is found ({0}, {1}, {2})", abutment.Code, abutment.DiameterNominal, abutment.ScrewSystem);
                    }
                    result.AddOrReplace(res.Value, abutment);
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Reads the native likelihoods for system, radius and code and stores them scaled by 100,
        /// so 0.85 becomes 85. Returns the task's success status; on failure the abutment's values
        /// are left unchanged.
        /// </summary>
        public static async Task<bool> CalculateAbutmentLikelihoodAsync(uint abutmentID, Abutment abutment)
        {
            return await new DispatchedParallelTask((t) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.getAbutmentLikelihood(abutmentID, out float system, out float radius, out float code), "getAbutmentLikelihood"))
                    return;

                abutment.LikeliHoodSystem = (float)system * 100;
                abutment.LikeliHoodRadius = (float)radius * 100;
                abutment.LikeliHoodCode = (float)code * 100;
            }, threadUnsafe: true).WaitUntilFinishedAndReportStatus();
        }

        /// <summary>
        /// Returns the native fit deviations of the abutment object at the given pose, passed as a
        /// flat float array. The result is only set when the native call succeeded.
        /// </summary>
        public static async Task<float[]> ComputeDeviationsAsync(eDentalObject abutment, Matrix4x4 pose) => await new DispatchedParallelTaskC<float[]>((t) =>
        {
            if (!t.FailTaskIf(Core3D_WinRT.API.evaluateAbutmentFit((ulong)abutment, pose.ToArray(), out float[] result), "evaluateAbutmentFit"))
            {
                t.SetTaskResult(result);
            }
        }, new eDentalObject[] { abutment }, threadUnsafe: true).WaitUntilFinishedAndGetResult();

        /// <summary>
        /// Returns the native best-fit pose of the abutment object as a matrix. When the native
        /// call fails the identity is set as the result, even though the task is marked failed.
        /// </summary>
        public static async Task<Matrix4x4?> FitAbutmentAsync(uint abutmentID, eDentalObject abutment)
        {
            return await new DispatchedParallelTaskS<Matrix4x4>((t) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.getAbutmentBestFitPose(abutmentID, (ulong)abutment, out float[] result), "getAbutmentBestFitPose"))
                {
                    t.SetTaskResult(Matrix4x4.Identity);
                    return;
                }
                t.SetTaskResult(result.ToMatrix4x4());
            }, new eDentalObject[] { abutment }, threadUnsafe: true).WaitUntilFinishedAndGetResult();
        }

        /// <summary>
        /// Returns the named file from the abutment library folder, or null when the folder or the
        /// file cannot be opened.
        /// </summary>
        public async static Task<LTSFile> GetFileOfLibrary(string fileName)
        {
            try
            {
                LTSFolder libraryFolder = await AbutmentsLib.GetLibraryPathAsync();
                return await libraryFolder.GetFileAsync(fileName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// currentRotation is in degrees and becomes radians before use, so 90 gives a rotation of
        /// PI/2 about Z. With row vectors this rotation is applied before pose.
        /// </summary>
        public static async Task CutOutAbutmentAsync(int abutmentID, eDentalObject abutment, eDentalObject jaw, Matrix4x4 pose, float currentRotation, float distanceToGum = 0.2f)
        {
            Matrix4x4 totalTrafo = Matrix4x4.CreateRotationZ(currentRotation * (float)Math.PI / 180) * pose;

            DispatchedParallelTask task = new DispatchedParallelTask((t) =>
            {
                t.FailTaskIf(Core3D_WinRT.API.cutOutAbutment((ulong)abutment, totalTrafo.ToArray(), distanceToGum), "cutOutAbutment", abutment);
            }, new eDentalObject[] { abutment }, inputsRW: new eDentalObject[] { jaw });

            // Awaiting only makes sure the native cut has finished; the outcome is not passed back
            // to the caller.
            await task.WaitUntilFinished();
        }

    }
}
