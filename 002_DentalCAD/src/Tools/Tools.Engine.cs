/*
 * Runs Core3D engine calls for teethmaster fitting, best-fit search, ICP fine alignment, base
 * creation and occlusion collision removal. Each one does its engine work inside a dispatched
 * parallel task, and its delegate returns as soon as FailTaskIf reports a failed call. The fit and
 * best-fit methods pass values out of the delegate through captured locals, which are replaced
 * with fallback values when the task did not succeed. Occlusion removal reads the map and matrix
 * for the jaw from BalticCore and stores the outcome in its OcclusionCollisionCut property.
 */
using Core3D_WinRT;
using CommunityToolkit.Diagnostics;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.ViewModels.Baltic;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.LibraryReaders;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Models;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Newtonsoft.Json;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using c = Dental.VisLib.Extensions;
using r = Dental.VisLib.Core.Tools;
using v = Dental.VisLibPP.Extensions;
using v2 = Dental.VisLibPP.Extensions2;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.Application3D;
using static Core3D_WinRT.API;
using static Dental.Utils.Extensions;
using static Dental.VisLib.Core.Tools;
using static Dental.VisLib.Core.AllDispatchedParallelTasks;
using static Dental.VisLibPP.Extensions;
using static Dental.VisLibPP.Extensions2;
using System.Collections.Immutable;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.AppLifecycle;
using Nito.AsyncEx;
using Dental.CAD.Tools;
using Dental.VisLibPP.Renderers;
using SkiaSharp;
using Color = Windows.UI.Color;
using static Dental.VisLib.Extensions;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using System.Collections;
using System.Runtime.CompilerServices;
using Core3D = Core3D_WinRT.API;

namespace Dental.CAD.Tools
{
    // Moved here from the files named below: these members call engine functions that the
    // Core3D_WinRT projection does not hold; the engine stand-in (stubs/Core3D_WinRT) adds them.
    public static partial class Tools
    {
        // from Tools.MillingBlanks.cs
    #region fit

    public static async Task<TeethmasterFitInfo> FitOrEvaluateTeethmasterAsync(Matrix4x4 mLJ, uint idUJ, uint idLJ, Matrix4x4? mLT = null, Matrix4x4? mUT = null, bool cancellable = false, float maxTranslation = 5f) {
      // The delegate writes score and result; they keep MaxValue and NotSuitable if it returns
      // before teethmasterFit.
      float score = float.MaxValue;
      eTeethmasterFitInfo result = eTeethmasterFitInfo.NotSuitable;
      // When cancellable is false, the task gets null instead of the method name as its last
      // argument.
      var task = new DispatchedParallelTaskC<eDentalObject[]>(
        (t) => {
          uint[] res = [idUJ, idLJ];
          // Both tooth matrices together with a non-identity mLJ are sent as mUT, mLT and mLJ
          // concatenated in that order; any other case sends mLJ alone.
          if (t.FailTaskIf(API.showSolbenor(0.0f, 2.0f, 0.5f, 30.0f, res, [.. (((mUT != null && mLT != null) && mLJ != Matrix4x4.Identity) ? mUT.Value.ToArray().Concat(mLT.Value.ToArray()).Concat(mLJ.ToArray()) : mLJ.ToArray())], DataManager.Instance.AntagonistJawInfoForCore()), nameof(API.showSolbenor)))
            return;

          // A missing mLT puts 0 into the first argument and 6 into the third and fifth, and a
          // given one puts 999 and 30; mUT sets the second and fourth the same way. With only mLJ
          // given, the call starts (0, 0, 6, 6, 6).
          if (t.FailTaskIf(API.teethmasterFit((float)(mLT == null ? 0f : 999f), (float)(mUT == null ? 0.0f : 999f), (float)(mLT == null ? 6f : 30.0f), (float)(mUT == null ? 6f : 30.0f), (float)(mLT == null ? 6f : 30.0f), maxTranslation, MathF.PI, 1E-6f, out TeethmasterFitResult tfr), nameof(API.teethmasterFit)))
            return;

          result = tfr.info;
          score = tfr.score;
          // Colliders are returned only when Suitable; any other info still reports its score with an
          // empty collider set.
          if (tfr.info == eTeethmasterFitInfo.Suitable) {
            t.SetTaskResult([.. tfr.colliders.Select(v => (eDentalObject)v)]);
          }
        }, null, null, null, true, cancellable ? nameof(FitOrEvaluateTeethmasterAsync) : null);

      // colliders can be null here, and the check below then leaves the set empty.
      eDentalObject[] colliders = await task.WaitUntilFinishedAndGetResult();
      HashSet<eDentalObject> colliderObjects = [];

      // A failed or cancelled task overrides whatever the core reported with NotSuitable and
      // the maximum score.
      if (!task.Succeeded) {
        score = float.MaxValue;
        result = eTeethmasterFitInfo.NotSuitable;
      } else if (colliders != null) {
        foreach (var obj in colliders) {
          colliderObjects.Add(obj);
        }
      }

      return new TeethmasterFitInfo(result, score, colliderObjects, task.CodeCancelled);
    }

    public static async Task<BestFitInfo> GetBestFitPositionAsync(TeethMasterModel teethmaster, Matrix4x4 mLJ, float[] bBoxMin, float[] bBoxMax, float stepSize) {
      float score = 0f;
      float[]? m = null;
      var task = new DispatchedParallelTask(
        (t) => {
          (eDentalObject uj, eDentalObject lj, eDentalObject ab) upperTeeth = (eDentalObject.TEETH_MODEL_UJ_0, eDentalObject.TEETH_MODEL_LJ_0, eDentalObject.ANTAGONIST_UJ_0);
          (eDentalObject uj, eDentalObject lj, eDentalObject ab) lowerTeeth = (eDentalObject.TEETH_MODEL_UJ_1, eDentalObject.TEETH_MODEL_LJ_1, eDentalObject.ANTAGONIST_UJ_1);
          // Filled with pairs: an evaluation index followed by that evaluation's obstruction
          // count.
          List<uint> scoresList = [];

          uint uiStep = 0; // from = 0
          float angleFrom = -10.0f;
          float angleStep = 1.0f;
          // 21 values from -10 to 10 in steps of 1 for each of three angles, giving 21^3 = 9261
          // evaluations and 18522 list entries.
          int angleCount = 21; // to = angleCount - 1

          for (int i1 = 0; i1 < angleCount; i1++) {
            for (int j = 0; j < angleCount; j++) {
              for (int k = 0; k < angleCount; k++) {
                uint[]? obstructions = null;
                if (t.FailTaskIf(API.teethmasterFitResult((uint)lowerTeeth.lj, [(ulong)lowerTeeth.uj, (ulong)lowerTeeth.lj, (ulong)lowerTeeth.ab], 30.0f, angleFrom + i1 * angleStep, angleFrom + j * angleStep, angleFrom + k * angleStep, out obstructions), nameof(API.teethmasterFitResult)))
                  return;
                // Example: evaluation 5 with 3 obstructions appends 5 and then 3; a null or empty
                // array appends 0 as the count.
                scoresList.Add(uiStep++);
                if (obstructions != null&& obstructions.Length > 0)
                  scoresList.Add((uint)obstructions.Length);
                else
                  scoresList.Add(0);
              }
            }
          }
          uint[] scores = [.. scoresList];
          // processTeeth gets the flat pairs and writes back the score and the matrix that the
          // success path converts.
          if (t.FailTaskIf(API.processTeeth((ulong)upperTeeth.uj, (ulong)lowerTeeth.uj, 0, scores, out score, out m), nameof(API.processTeeth)))
            return;
        }, null, null, null, true);

      await task.WaitUntilFinished();
      // A failed run returns false, the maximum score and the identity matrix; the success path
      // relies on processTeeth having set m.
      if (task.Succeeded)
        return new BestFitInfo(true, score, m!.ToMatrix4x4());
      return new BestFitInfo(false, float.MaxValue, Matrix4x4.Identity);
    }
    #endregion

        // from Tools.MeshOperations.cs
      public static DispatchedParallelTaskS<System.Numerics.Matrix4x4> FineAlign(eDentalObject src, eDentalObject dst, float[] m)
      {
         return new DispatchedParallelTaskS<System.Numerics.Matrix4x4>((t) =>
         {
            t.SafeExecute(() =>
            {
               // If estimateWrappingDiameter is reported as failed, the block below is skipped and
               // icpRegistration still runs with both values at 0.
               uint beforeSrc = 0, beforeDst = 0;
               if (t.FailTaskIf(getMeshCounts((ulong) src, out var v1, out var t1), nameof(getMeshCounts), src)) return;
               if (t.FailTaskIf(getMeshCounts((ulong) dst, out var v2, out var t2), nameof(getMeshCounts), dst)) return;
               if (!t.FailTaskIf(
                      estimateWrappingDiameter((ulong) src, (ulong) dst, m, out uint sDiam, out uint dDiam), nameof(estimateWrappingDiameter), src))
               {
                  // beforeSrc is fixed at 160, so beforeDst ends up either 240 (160 + 80) or 0.
                  beforeSrc = 160;
                  // Antagonist destinations get 0 without any of the mesh checks.
                  if (dst == eDentalObject.AntagonistLower || dst == eDentalObject.AntagonistUpper)
                  {
                     beforeDst = 0;
                  }
                  else
                  {
                     // run counts normal flips, so the loop flips at most once before falling back
                     // to 0.
                     var run = 0;
                     do
                     {
                        // Counts are read again on each pass, because a flip in the previous pass
                        // can change the mesh.
                        if (t.FailTaskIf(getMeshCounts((ulong) dst, out var v3, out var t3), nameof(getMeshCounts), dst)) return;
                        if ((float) // how many triangles are uniquely adjacent
                            (t3 * 3 - (t2 - 20) * 2 - 20) < t3 * .5f)
                        {
                           // The mesh is fetched only to test its normals; buildMeshNormals runs
                           // when MeshAnalysis finds none, fewer than one per vertex, or only
                           // zeros.
                           t.FailTaskIf(getMesh((ulong) dst, out var m1), nameof(getMeshCounts), dst);
                           if (new MeshAnalysis(m1).HasNoNormals)
                           {
                              if (t.FailTaskIf(buildMeshNormals((ulong) dst, 0, true), nameof(buildMeshNormals), dst)) return;
                           }

                           beforeDst = beforeSrc + 80;
                           break;
                        }

                        // When t3*3 differs from t2 - 20, the first time through flips dst's
                        // normals and tests again; the second time through leaves beforeDst at 0.
                        if (t3 * 3 != t2 - 20) //  there are more triangles than points, suspicious
                        {
                           if (++run < 2)
                           {
                              t.FailTaskIf(flipNormals((ulong) dst), nameof(flipNormals), dst);
                              continue;
                           }
                        }

                        beforeDst = 0;
                        break;
                     } while (true);
                  }
               }

               // m is passed on as given, together with beforeSrc and beforeDst from the steps
               // above.
               if (t.FailTaskIf(icpRegistration((ulong) src, (ulong) dst, m, out var icpM, 300, beforeSrc, beforeDst, 2, false), nameof(icpRegistration), src)) return;

               // The ICP matrix is the task result, converted to Matrix4x4.
               t.SetTaskResult(icpM.ToMatrix4x4());
            });
         }, new[] {src}, new[] {dst});
      }

        // from Tools.cs
        public static Task<int[]> CreateBaseExAsync(eDentalObject src, eDentalObject srcDentureBorder, eDentalObject[] srcStopAreas, eDentalObject dst, eDentalObject dstDentureBorder, float offset, float thickness)
        {
            // src and srcDentureBorder go in the first object list and dst and dstDentureBorder in
            // the third; the second list is null.
            return new DispatchedParallelTaskC<int[]>((t) =>
            {
                float[] totalTransform = new float[16];
                Request request;
                int requestID;
                // Stop areas are converted to their numeric handles in the order given.
                if (t.FailTaskIf(API.createBaseEx((ulong)src, (ulong)srcDentureBorder, srcStopAreas.Select(x => (ulong)x).ToArray(), offset,
                        thickness, (ulong)dst, (ulong)dstDentureBorder, totalTransform, out request, out requestID), nameof(API.createBaseEx), src))
                    return;

                // The result is the displayed-area changes followed by the changed margin indices,
                // in one array.
                t.SetTaskResult([..request.simDisplayedAreaChanges, ..request.changedMarginIndices]);
            }, [src, srcDentureBorder], null, [dst, dstDentureBorder]).WaitUntilFinishedAndGetResultEx();
        }

        // from Tools.Collisions.cs
		public static async Task<bool> RemoveOcclusionCollisionAsync(eDentalObject teeth, eDentalObject gingiva, eDentalObject cover, float margin = 0.6f, float angle = 30f)
		{
			BalticCore core = BalticCore.Instance;
			// With removal switched off, Cut is cleared, the correction is reported done and the
			// method returns true without engine work.
			bool removalOff = !core.OcclusionCollisionRemove.Value;
			bool result;
			if (removalOff)
			{
				core.OcclusionCollisionCut.Set(false, false, true, true);
				OcclusionCollisionCorrectionDone(core, teeth);
				result = true;
			}
			else
			{
				// The jaw side picks both the map property and the matrix property.
				bool isLower = teeth.IsLower();
				Property<SoftwareImageF> mapProperty = isLower ? core.OcclusionCollisionLowerMap : core.OcclusionCollisionUpperMap;
				SoftwareImageF srcMap = ((mapProperty != null) ? mapProperty.Value : null);
				// A missing map, or further on a missing matrix, returns true and leaves Cut
				// unchanged.
				if (srcMap == null)
				{
					result = true;
				}
				else
				{
					Property<Matrix4x4?> matrixProperty = isLower ? core.OcclusionCollisionLowerMatrix : core.OcclusionCollisionUpperMatrix;
					Matrix4x4? srcM = ((matrixProperty != null) ? matrixProperty.Value : null);
					if (srcM == null)
					{
						result = true;
					}
					else
					{
						// curve keeps its default value; it is passed to the removal, and it joins
						// the task's last object list only when IsNull() is false.
						eDentalObject curve = default(eDentalObject);
						DispatchedParallelTask task = new DispatchedParallelTask(delegate (DispatchedParallelTask t)
						{
							ExecuteOcclusionCollisionRemoval(t, teeth, gingiva, cover, curve, srcMap, srcM.Value, margin, angle);
						}, null, cover.IsNull() ? new eDentalObject[]
						{
							teeth,
							gingiva
						} : new eDentalObject[]
						{
							teeth,
							gingiva,
							cover
						}, curve.IsNull() ? null : new eDentalObject[]
						{
							curve
						}, false, null, false, null);
						// The task status becomes both the Cut value and the return value, and the
						// correction is reported done only on success.
						bool res = await task.WaitUntilFinishedAndReportStatusEx(null);
						core.OcclusionCollisionCut.Set(res, false, true, true);
						if (res)
						{
							OcclusionCollisionCorrectionDone(core, teeth);
						}
						result = res;
					}
				}
			}
			return result;
		}

    }
}
