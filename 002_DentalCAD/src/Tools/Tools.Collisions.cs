/*
 * Wraps native Core3D mesh operations in dispatched parallel tasks that declare which dental
 * objects they read or write, for jaw alignment, point picking, scan re-export, mesh merging,
 * relief, repair and tooth segmentation. The collision path picks the antagonist and the teeth to
 * cut from two data-manager conditions. It then either reuses an earlier occlusion-based cut or
 * removes the collisions itself, trims the cover and derives occlusal correction outlines. Results
 * go into shared BalticCore state, which OcclusionCollisionCorrectionDone and IsCoverCut later
 * read.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Core3D = Core3D_WinRT.API;

namespace Dental.CAD.Tools
{
    public static partial class Tools
	{
		public static DispatchedParallelTaskS<bool> AreMeshesAligned(eDentalObject m1 = eDentalObject.Upper_Jaw_UMesh, eDentalObject m2 = eDentalObject.Lower_Jaw_UMesh, eDentalObject m3 = eDentalObject.Vestibular_UMesh)
        {
            // Cosine of 75 degrees, about 0.2588; a dot product of unit directions below it means
            // they are more than 75 degrees apart.
            double angleTolerance = Math.Cos(75.0f * 3.141592653589793f / 180.0f);
            return new DispatchedParallelTaskS<bool>
            (
                t =>
                {
                    // The result starts as false, so any failed native call or rejected check
                    // leaves the answer false.
                    t.SetTaskResult(false);
                    float[] dir, dir2;
                    if (!t.FailTaskIf(Core3D.estimateTopViewDirection((ulong)m1, out dir), "estimateTopViewDirection"))
                    {
                        if (!t.FailTaskIf(Core3D.estimateTopViewDirection((ulong)m2, out dir2), "estimateTopViewDirection"))
                        {
                            Vector3 topView1 = dir.ToVector3();
                            Vector3 topView2 = dir2.ToVector3();
                            // Negated so that two top views pointing in opposite directions give a
                            // dot product near 1; for example (0,0,1) and (0,0,-1) become (0,0,1)
                            // and (0,0,1), with dot 1, which passes.
                            topView2 *= -1f;
                            bool facesAway = Vector3.Dot(topView1, topView2) < angleTolerance;
                            if (!facesAway)
                            {
                                // The bounding-box centres of m2, m1 and m3 are taken in turn,
                                // reusing min and max for each call.
                                if (!t.FailTaskIf(Core3D.computeBoundingBox((ulong)m2, out var min, out var max), "computeBoundingBox", m2))
                                {
                                    Vector3 center2 = new Vector3(
                                        (min[0] + max[0]) * 0.5f,
                                        (min[1] + max[1]) * 0.5f,
                                        (min[2] + max[2]) * 0.5f
                                    );
                                    if (!t.FailTaskIf(Core3D.computeBoundingBox((ulong)m1, out min, out max), "computeBoundingBox", m1))
                                    {
                                        Vector3 center1 = new Vector3(
                                            (min[0] + max[0]) * 0.5f,
                                            (min[1] + max[1]) * 0.5f,
                                            (min[2] + max[2]) * 0.5f
                                        );
                                        if (!t.FailTaskIf(Core3D.computeBoundingBox((ulong)m3, out min, out max), "computeBoundingBox", m3))
                                        {
                                            Vector3 center3 = new Vector3((min[0] + max[0]) * 0.5f, (min[1] + max[1]) * 0.5f, (min[2] + max[2]) * 0.5f);
                                            // Any pair of centres more than 200 units apart
                                            // rejects the set; centres (0,0,0) and (150,150,0) are
                                            // about 212 apart, so the result stays false.
                                            bool tooFarApart = (center2 - center1).Length() > 200f || (center2 - center3).Length() > 200f || (center1 - center3).Length() > 200f;
                                            if (!tooFarApart)
                                            {
                                                t.SetTaskResult(true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                },
                new[] { m1, m2 }, null, null, false
            );
        }

        /// <summary>
        /// Looks up the closest mesh point for the same direction on each source; the two-point
        /// result is set only when both lookups succeed, otherwise the task has no result.
        /// </summary>
        public static DispatchedParallelTaskC<Vector3[]> SuggestPoints(eDentalObject src1, eDentalObject src2, Vector3 dir)
		{
			return new DispatchedParallelTaskC<Vector3[]>(delegate (DispatchedParallelTaskC<Vector3[]> t)
			{
				float[] f;
				if (!t.FailTaskIf(Core3D.getClosestMeshPoint((ulong)src1, dir.ToArray(), out f), "getClosestMeshPoint", src1))
				{
					Vector3 point1 = f.ToVector3();
					if (!t.FailTaskIf(Core3D.getClosestMeshPoint((ulong)src2, dir.ToArray(), out f), "getClosestMeshPoint", src2))
					{
						Vector3 point2 = f.ToVector3();
						t.SetTaskResult(new Vector3[]
						{
							point1,
							point2
						});
					}
				}
			}, new eDentalObject[]
			{
				src1,
				src2
			}, null, null, false, null, false, null);
		}

		/// <summary>
		/// Re-expresses a stored STL scan in the vestibular mesh's frame, using the current jaw and
		/// vestibular transforms, and writes it back. Returns false when the transforms are
		/// unavailable, the file does not load, or a native step fails.
		/// </summary>
		public static async Task<bool> UpdateSourceScanFile(LTSFolder folder, string fileName, eDentalObject mask)
		{
			List<Matrix4x4> list = await Dental.VisLib.Core.Tools.GetTotalTransforms(new eDentalObject[]
			{
				mask.IsUpper() ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh,
				eDentalObject.Vestibular_UMesh
			}).WaitUntilFinishedAndGetResult();
			bool noTransforms = list == null;
			bool result;
			if (noTransforms)
			{
				result = false;
			}
			else
			{
				// The list follows the order requested above: the jaw transform first, then the
				// vestibular one.
				Matrix4x4 jawTransform = list[0];
				Matrix4x4 vestibularTransform = list[1];
				// System.Numerics composes left to right, so this applies the jaw transform and
				// then undoes the vestibular one.
				Matrix4x4 matrix = jawTransform * vestibularTransform.InvertM();
				DispatchedParallelTaskS<bool> task = new DispatchedParallelTaskS<bool>(new DispatchedParallelTaskS<bool>.ExecuteAsyncS(async delegate (DispatchedParallelTaskS<bool> t)
				{
					byte[] inputStream = await DataStorage.LoadSTLAsync(folder, fileName);
					if (inputStream == null)
					{
						// Returning without SetTaskResult leaves the task without a value, which
						// GetValueOrDefault below turns into false.
						return;
					}
					Core3D_WinRT.MeshData packed;
					// The packed mesh is fetched inside the using scope, so the write below does
					// not need the temporary handle.
					using (TemporaryDentalHandle temporary = new TemporaryDentalHandle(t, mask | eDentalObject.Mesh))
					{
						// The short-circuited chain runs setMesh, transform and getMesh in that
						// order and stops at the first failure.
						if (t.FailTaskIf(Core3D.setMesh(temporary.Cast, inputStream), "setMesh", temporary.Handle)
							|| t.FailTaskIf(Core3D.transform(temporary.Cast, matrix.ToArray()), "transform", temporary.Handle)
							|| t.FailTaskIf(Core3D.getMesh(temporary.Cast, out packed), "getMesh", temporary.Handle))
						{
							return;
						}
					}
					// Writes to the same folder and file name the STL was loaded from.
					await App.Current.D3DMain.GeometryManager.Write(Legacy.CombinePaths(folder, fileName), packed.AsGeometry());
					t.SetTaskResult(true);
				}), null, null, null, false, null, false, null);
				// A task that ended without setting a result yields null here, which becomes
				// false.
				result = (await task.WaitUntilFinishedAndGetResult(null)).GetValueOrDefault();
			}
			return result;
		}

		/// <summary>
		/// Fills dst from src1 and src2 through the native addMeshes call; failure is only recorded
		/// on the task, and there is no result value.
		/// </summary>
		public static DispatchedParallelTask AddMeshes(eDentalObject src1, eDentalObject src2, eDentalObject dst)
		{
			return new DispatchedParallelTask(delegate (DispatchedParallelTask t)
			{
				t.FailTaskIf(Core3D.addMeshes((ulong)src1, (ulong)src2, (ulong)dst), "addMeshes", dst);
			}, new eDentalObject[]
			{
				src1,
				src2
			}, new eDentalObject[]
			{
				dst
			}, null, false, null, false, null);
		}

		/// <summary>
		/// Same shape as AddMeshes, but calls the native joinMeshes.
		/// </summary>
		public static DispatchedParallelTask JoinMeshes(eDentalObject src1, eDentalObject src2, eDentalObject dst)
		{
			return new DispatchedParallelTask(delegate (DispatchedParallelTask t)
			{
				t.FailTaskIf(Core3D.joinMeshes((ulong)src1, (ulong)src2, (ulong)dst), "joinMeshes", dst);
			}, new eDentalObject[]
			{
				src1,
				src2
			}, new eDentalObject[]
			{
				dst
			}, null, false, null, false, null);
		}

		/// <summary>
		/// Handles are built from t.InputsR, the inputs as the task holds them, rather than from
		/// srcs directly, and thicknesses is passed through unchanged. The returned positions
		/// become the task result only when the native call succeeds.
		/// </summary>
		public static DispatchedParallelTaskC<float[]> Relief(eDentalObject dst, IEnumerable<eDentalObject> srcs, float[] thicknesses)
		{
			return new DispatchedParallelTaskC<float[]>(delegate (DispatchedParallelTaskC<float[]> t)
			{
				List<ulong> list = new List<ulong>();
				foreach (eDentalObject src in t.InputsR)
				{
					list.Add((ulong)src);
				}
				float[] pos;
				if (!t.FailTaskIf(Core3D.reliefAreasAndPPSealDesign(list.ToArray(), thicknesses, out pos), "reliefAreasAndPPSealDesign", dst))
				{
					t.SetTaskResult(pos);
				}
			}, srcs, new eDentalObject[]
			{
				dst
			}, null, false, null, false, null);
		}


		public static DispatchedParallelTask RemoveTeethCollisions(eDentalObject gingivaL, eDentalObject gingivaU, eDentalObject jawL, eDentalObject jawU, eDentalObject teethL, eDentalObject teethU, eDentalObject coverL, eDentalObject coverU, float margin = 0.6f, float angle = 30f)
		{
			BalticCore instance = BalticCore.Instance;
			bool antagonistLowerJaw = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
			bool antagonistUpperJaw = DataManager.Instance.GetConditionValue("antagonistupperjaw");
			// With antagonistlowerjaw set, the lower jaw is the antagonist and the upper teeth,
			// gingiva and cover are cut. With only antagonistupperjaw set, the upper jaw is the
			// antagonist and the lower side is cut. With neither set, the upper teeth act as the
			// antagonist for the lower teeth.
			eDentalObject antagonist = antagonistLowerJaw ? jawL : (antagonistUpperJaw ? jawU : teethU);
			eDentalObject teeth = antagonistLowerJaw ? teethU : teethL;
			eDentalObject gingiva = antagonistLowerJaw ? gingivaU : gingivaL;
			eDentalObject cover = antagonistLowerJaw ? coverU : coverL;
			// Stores which jaw's teeth are cut: 2 for lower, 1 for upper.
			instance.TeethCollisionRemovalJaw.Set(teeth.IsLower() ? 2 : 1, false, true, true);
			bool occlusionCut = instance.OcclusionCollisionCut.Value;
			DispatchedParallelTask result;
			// When an occlusion-based cut was already made, its removal flag is copied and no
			// native work is scheduled.
			if (occlusionCut)
			{
				instance.TeethCollisionRemoved.Set(instance.OcclusionCollisionRemoved.Value, false, true, true);
				result = DispatchedParallelTask.GetCompletedTask();
			}
			else
			{
				// The curve stays at its default value; it is handed to ComputeOcclusalCorrection,
				// and listed with the task only when not null.
				eDentalObject curve = default(eDentalObject);
				result = new DispatchedParallelTask(delegate (DispatchedParallelTask t)
				{
					t.PreventFetching = true;
					int[] array;
					// The cover is cut only when a cover object is given and the removal returned
					// at least one index. An empty index array is not a failure; it just skips the
					// cover cut.
					bool failed = t.FailTaskIf(Core3D.removeTeethCollisions((ulong)antagonist, (ulong)teeth, (ulong)gingiva, out array), "removeTeethCollisions") || (!cover.IsNull() && array != null && array.Any<int>() && t.FailTaskIf(Core3D.cutTeethCover((ulong)cover, (ulong)teeth, array, margin, angle), "cutTeethCover", cover));
					if (!failed)
					{
						// Marks collisions as removed only when some indices came back; the
						// correction areas are rebuilt from the same indices, so an empty cut
						// gives an empty list.
						instance.TeethCollisionRemoved.Set(array != null && array.Any<int>(), false, true, true);
						instance.OcclusalCorrectionAreas = Tools.ComputeOcclusalCorrection(t, array, teeth, curve, 0.6f, 0.2f, 0.2f);
					}
				}, new eDentalObject[]
				{
					antagonist
				}, new eDentalObject[]
				{
					teeth,
					gingiva,
					cover
				}, curve.IsNull() ? null : new eDentalObject[]
				{
					curve
				}, false, null, false, null);
			}
			return result;
		}

		/// <summary>
		/// Cuts the collisions of the teeth with the antagonist's occlusion collision map, which
		/// srcM places in the scene, then the cover as RemoveTeethCollisions does. A failure at
		/// either step leaves the removal state unchanged.
		/// </summary>
		private static void ExecuteOcclusionCollisionRemoval(DispatchedParallelTask t, eDentalObject teeth, eDentalObject gingiva, eDentalObject cover, eDentalObject curve, SoftwareImageF srcMap, Matrix4x4 srcM, float margin, float angle)
		{
			BalticCore instance = BalticCore.Instance;
			t.PreventFetching = true;
			int[] array;
			// The occlusion map, placed by srcM, takes the place of the antagonist mesh handle
			// used in RemoveTeethCollisions.
			bool failed = t.FailTaskIf(Core3D.removeTeethCollisions(srcMap.AsGridBuffer(srcM), (ulong)teeth, (ulong)gingiva, out array), "removeTeethCollisions") || (!cover.IsNull() && array != null && array.Any<int>() && t.FailTaskIf(Core3D.cutTeethCover((ulong)cover, (ulong)teeth, array, margin, angle), "cutTeethCover", cover));
			if (!failed)
			{
				// Sets OcclusionCollisionRemoved rather than TeethCollisionRemoved;
				// OcclusionCollisionCorrectionDone copies it over afterwards.
				instance.OcclusionCollisionRemoved.Set(array != null && array.Any<int>(), false, true, true);
				instance.OcclusalCorrectionAreas = Tools.ComputeOcclusalCorrection(t, array, teeth, curve, 0.6f, 0.2f, 0.2f);
			}
		}

		/// <summary>
		/// Records the teeth's jaw (2 lower, 1 upper) and hands the occlusion result on as the
		/// teeth collision result that later steps read: removed only when the cut was made.
		/// </summary>
		private static void OcclusionCollisionCorrectionDone(BalticCore core, eDentalObject teeth)
		{
			core.TeethCollisionRemovalJaw.Set(teeth.IsLower() ? 2 : 1, false, true, true);
			// For example, a cut that was made but removed nothing stores false, just as a cut
			// that was never made does.
			core.TeethCollisionRemoved.Set(core.OcclusionCollisionCut.Value && core.OcclusionCollisionRemoved.Value, false, true, true);
		}

		/// <summary>
		/// True only when TeethCollisionRemoved is set and mask lies on the jaw whose teeth
		/// RemoveTeethCollisions cuts. That jaw is the upper one when only antagonistlowerjaw is
		/// set, and the lower one when only antagonistupperjaw is set or neither is.
		/// </summary>
		public static bool IsCoverCut(eDentalObject mask)
        {
            bool antagonistLowerJaw = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
            bool antagonistUpperJaw = DataManager.Instance.GetConditionValue("antagonistupperjaw");
            bool collisionsRemoved = BalticCore.Instance.TeethCollisionRemoved.Value;
            bool isUpper = mask.IsUpper();
            return !(!collisionsRemoved || (antagonistUpperJaw && isUpper) || (antagonistLowerJaw && !isUpper) || (!antagonistUpperJaw && !antagonistLowerJaw && isUpper));
        }

        /// <summary>
        /// Returns an empty list when there is no cut and null on any native failure. Otherwise it
        /// returns one entry per non-empty component of the dilated cut region, each holding the
        /// refined outline points and the suggested insert direction.
        /// </summary>
        private static List<Tuple<List<Vector3>, Vector3>> ComputeOcclusalCorrection(DispatchedParallelTask t, int[] cut, eDentalObject teeth, eDentalObject curve, float dilation = 0.6f, float simplificationErr = 0.2f, float refinementLength = 0.2f)
        {
            List<Tuple<List<Vector3>, Vector3>> v = new List<Tuple<List<Vector3>, Vector3>>();
            bool noCut = cut == null || !cut.Any<int>();
            List<Tuple<List<Vector3>, Vector3>> result;
            if (noCut)
            {
                result = v;
            }
            else
            {
                ulong teeth2 = (ulong)teeth;
                int[] ext;
                // The cut faces are first grown by dilation, then split into connected components.
                if (t.FailTaskIf(Core3D.dilateMeshSegment(teeth2, cut, dilation, out ext), "dilateMeshSegment", teeth))
                {
                    result = null;
                }
                else
                {
                    int[] pos = null;
                    int[] pos2 = null;
                    // pos holds the indices of all components back to back, and pos2 holds each
                    // component's length. offset is the running position in pos.
                    if (t.FailTaskIf(Core3D.clusterMeshSegmentComponents(teeth2, ext, out pos, out pos2), "clusterMeshSegmentComponents", teeth))
                    {
                        result = null;
                    }
                    else
                    {
                        int offset = 0;
                        float[] array = null;
                        // One temporary handle is created before the loop; each component's
                        // outline overwrites the previous one in it.
                        using (TemporaryDentalHandle temporaryDentalHandle = new TemporaryDentalHandle(t, (eDentalObject)144117387099111424L))
                        {
                            foreach (int componentLength in pos2)
                            {
                                // A zero-length component is skipped; offset need not move because
                                // it covers no indices. For example, lengths {3,0,2} take
                                // pos[0..3) and then pos[3..5).
                                if (componentLength != 0)
                                {
                                    int[] idx = pos.SubArray(offset, componentLength);
                                    // The outline is computed into the temporary handle, the
                                    // insert direction is suggested from the same indices, and the
                                    // outline is refined to segments of refinementLength; the
                                    // first failure aborts the whole computation with null.
                                    if (t.FailTaskIf(Core3D.computeMeshSegmentOutline(teeth2, idx, simplificationErr, temporaryDentalHandle.Cast), "computeMeshSegmentOutline", teeth) || t.FailTaskIf(Core3D.suggestInsertDirection(teeth2, idx, out array), "suggestInsertDirection", teeth) || t.FailTaskIf(Core3D.refinePolyline(temporaryDentalHandle.Cast, refinementLength), "refinePolyline", temporaryDentalHandle.Handle))
                                    {
                                        result = null;
                                        return result;
                                    }
                                    else
                                    {
                                        float[] pts;
                                        if (t.FailTaskIf(Core3D.getRefinedPolyline(temporaryDentalHandle.Cast, out pts), "getRefinedPolyline", temporaryDentalHandle.Handle))
                                        {
                                            result = null;
                                            return result;
                                        }
                                        else
                                        {
                                            // The flat refined buffer is read as xyz triples, so 6
                                            // floats give two points.
                                            v.Add(new Tuple<List<Vector3>, Vector3>((from p in pts.SplitByIntoArray(3, (float[] xyz) => xyz.ToVector3())
                                            select p).ToList<Vector3>(), array.ToVector3()));
                                            offset += componentLength;
                                        }
                                    }
                                }
                            }
                        }
                        // When a curve object is given, all outlines are joined into one polyline
                        // on the teeth and then replaced by its simplified refined form.
                        if (!curve.IsNull())
                        {
                            // Points are flattened in component order and then in outline order.
                            float[] pts2 = (from p in v.SelectMany((Tuple<List<Vector3>, Vector3> p) => p.Item1)
                                            select p).ToList<Vector3>().CombineUniformIntoArray((Vector3 p) => p.ToArray());
                            if (t.FailTaskIf(Core3D.setPolyline((ulong)curve, (ulong)teeth, pts2), "setPolyline", curve))
                            {
                                result = null;
                                return result;
                            }
                            float[] pts = null;
                            // Simplifies with a tolerance argument of 0.001, then sets the result
                            // back as the curve's polyline.
                            if (t.FailTaskIf(Core3D.getSimplifiedRefinedPolyline((ulong)curve, out pts, 1 / 1000f), "getSimplifiedRefinedPolyline", curve))
                            {
                                result = null;
                                return result;
                            }
                            if (t.FailTaskIf(Core3D.setPolyline((ulong)curve, (ulong)teeth, pts), "setPolyline", curve))
                            {
                                result = null;
                                return result;
                            }
                        }
                        result = v;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs removeSolidMeshBottom once per object in dsts through a batch task, recording each
        /// failure under that object.
        /// </summary>
        public static DispatchedParallelTask RemoveSolidMeshBottom(IEnumerable<eDentalObject> dsts)
        {
            return AllDispatchedParallelTasks.Batch(dsts, (DispatchedParallelTask t, eDentalObject dst, int i) =>
                    t.FailTaskIf(Core3D.removeSolidMeshBottom((ulong)dst), "removeSolidMeshBottom", dst));
        }

        /// <summary>
        /// Repairs each mesh in os with the same maxHoleSize and closed flag, one repairMesh call
        /// per object.
        /// </summary>
        public static DispatchedParallelTask Repair(eDentalObject[] os, float maxHoleSize, bool closed = false)
        {
            return AllDispatchedParallelTasks.Batch(os, (DispatchedParallelTask t, eDentalObject o, int i) =>
                    t.FailTaskIf(Core3D.repairMesh((ulong)o, maxHoleSize, closed), "repairMesh", o));
        }

        /// <summary>
        /// Passes the array m unchanged to the native transform for every object in dsts.
        /// </summary>
        public static DispatchedParallelTask Rotate(IEnumerable<eDentalObject> dsts, float[] m)
        {
            return AllDispatchedParallelTasks.Batch(dsts, (DispatchedParallelTask t, eDentalObject dst, int i) =>
                    t.FailTaskIf(Core3D.transform((ulong)dst, m), "transform", dst));
        }

        /// <summary>
        /// Returns the native preview buffer for the point pt on src, set only when the call
        /// succeeds.
        /// </summary>
        public static DispatchedParallelTaskC<uint[]> PreviewToothSegmentation(eDentalObject src, Vector3 pt)
        {
            return new DispatchedParallelTaskC<uint[]>
            (
                t =>
                {
                    if (!t.FailTaskIf(Core3D.previewToothSegmentation((ulong)src, pt.ToArray(), out var ptsBuf), "previewToothSegmentation", src))
                    {
                        t.SetTaskResult(ptsBuf);
                    }
                },
                new[] { src }, null, null, true
            );
        }

        public static DispatchedParallelTaskC<SegmentsByTeethline> SegmentTeethline(eDentalObject src, IList<Vector3> pts)
        {
            return new DispatchedParallelTaskC<SegmentsByTeethline>
            (
                t =>
                {
                    // The picked points are flattened into one xyz array; the returned label and
                    // color buffers are wrapped together as the result.
                    if (!t.FailTaskIf(Core3D.segmentTeethline((ulong)src, pts.CombineUniformIntoArray((p) => p.ToArray()), out uint[] labelsBuf, out uint[] colorsBuf), "segmentTeethline", src))
                    {
                        t.SetTaskResult(new SegmentsByTeethline(labelsBuf, colorsBuf));
                    }
                },
                new[] { src }, null, null, true
            );
        }

    }
}
