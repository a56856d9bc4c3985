/*
 * Wraps native core calls for tooth outlines, segmentation masks, suggestions and milling blank
 * meshes in dispatched parallel tasks, and runs async workflows on top of them. Each task helper
 * calls API functions in order and stops at the first call that FailTaskIf reports as failed. The
 * milling blank methods choose a fixed per-jaw handle from the upper or lower flag and then
 * replace, fake, transform or align that handle's mesh. LoadMillingBlanksAsync sets BalticCore's
 * missing-blank and missing-load flags before faking and aligning blanks for any jaw left without
 * one.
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
using VisLibExtensions = Dental.VisLib.Extensions;
using VisTools = Dental.VisLib.Core.Tools;
using Extensions2 = Dental.VisLibPP.Extensions2;

namespace Dental.CAD.Tools {
  public static partial class Tools {
    /// <summary>
    /// Builds one outline polyline per segment entry, walking segments and polys together by
    /// position. polys must hold at least as many entries as segments has keys. The result list and
    /// the task outputs follow the dictionary's enumeration order.
    /// </summary>
    public static DispatchedParallelTaskC<List<eDentalObject>> CalculateTeethBorders(eDentalObject src, List<eDentalObject> polys, Dictionary<uint, List<int>> segments) {
      return new DispatchedParallelTaskC<List<eDentalObject>>(
        (t) => {
          List<eDentalObject> objs = [];
          int i = 0;
          foreach (var kvp in segments) {
            // Entry i of polys is paired with the i-th key/value pair of segments, so reordering
            // either collection pairs outlines with the wrong slot.
            ulong poly = (ulong)polys[i++];
            if ((poly).Cast().IsNull()) {
              // A slot whose handle casts to null gets a fresh custom handle from the core, so the
              // outline is written to a new object instead.
              if (t.FailTaskIf(API.createCustomHandle(0x0200020000000000UL, out poly), nameof(API.createCustomHandle)))
                return;
            }
            // The segment's index list is copied into an array for the core call, and the outline
            // is written into poly.
            if (t.FailTaskIf(API.computeMeshSegmentOutline((ulong)src, [.. kvp.Value], 1.2f, poly), nameof(API.computeMeshSegmentOutline), src))
              return;
            // Resamples the outline to a target segment length of 0.5, the same value Suggest uses
            // as its default.
            if (t.FailTaskIf(API.refinePolyline(poly, 0.5f), nameof(API.refinePolyline), poly))
              return;
            var obj = (poly).Cast();
            t.AddOutput(obj);
            objs.Add(obj);
          }
          t.SetTaskResult(objs);
        }, [src], null, polys
      );
    }

    /// <summary>
    /// Asks the core for a new mask from the polyline, color and current mask. srcMesh only appears
    /// in the dependency list and is not passed to the core.
    /// </summary>
    public static DispatchedParallelTaskC<uint[]> AdjustSegmentation(eDentalObject srcPoly, eDentalObject srcMesh, uint color, uint[] mask) {
      return new DispatchedParallelTaskC<uint[]>(
        (t) => {
          if (t.FailTaskIf(API.adjustMeshSegmentation((ulong)srcPoly, color, mask, out var newMask), nameof(API.adjustMeshSegmentation), srcPoly))
            return;
          t.SetTaskResult(newMask);
        }, [srcPoly, srcMesh]
        );
    }

    [Obsolete("It always returns no intersection from the core!")]
    public static DispatchedParallelTaskS<eDentalObject> TestPolylineSelfIntersection(IEnumerable<eDentalObject> srcs) {
      // The per-object result is false when the core call fails or reports an intersection, and
      // true otherwise.
      return AllDispatchedParallelTasks.Batch<eDentalObject>(srcs,
        (t, o, i) => {
          if (t.FailTaskIf(API.computePolylineSelfIntersection((ulong)o, out bool intersects), nameof(API.computePolylineSelfIntersection), o))
            return false;
          if (intersects)
            return false;
          return true;
        });
    }

    /// <summary>
    /// For each object, runs suggest, then refinePolyline only when the object has
    /// COLLIDER_TEETH_MODEL, then updateFunctionalLinks. The &amp;&amp; chain skips every later
    /// step once one step fails.
    /// </summary>
    public static DispatchedParallelTask Suggest(IEnumerable<eDentalObject> dsts, float desiredSegmentLength = 0.5f, bool preventFetching = true) {
      DataManager dm = DataManager.Instance;
      return AllDispatchedParallelTasks.Batch(dsts, (t, dst, i) => {
        // The suggest arguments (functional impression, correction area method, antagonist jaw
        // info) are read from DataManager each time an object runs, not once per batch.
        if (!t.FailTaskIf(API.suggest((ulong)dst, dm.FunctionalImpression, dm.CorrectionAreaMethodForCore(), dm.AntagonistJawInfoForCore()), nameof(API.suggest), dst) &&
          (!dst.HasFlag(eDentalObject.COLLIDER_TEETH_MODEL) || !t.FailTaskIf(API.refinePolyline((ulong)dst, desiredSegmentLength), nameof(API.refinePolyline), dst)))
          return t.FailTaskIf(API.updateFunctionalLinks(), nameof(API.updateFunctionalLinks));
        return true;
      }, true, false, true, false, preventFetching);
    }
    /// <summary>
    /// Works like Suggest but calls destroy on the object first, so the suggestion is rebuilt from
    /// scratch. A failed destroy skips every later step for that object.
    /// </summary>
    public static DispatchedParallelTask ReSuggest(IEnumerable<eDentalObject> dsts, float desiredSegmentLength = 0.5f, bool preventFetching = true) {
      DataManager dm = DataManager.Instance;
      return AllDispatchedParallelTasks.Batch(dsts, (t, dst, i) => {
        if (!t.FailTaskIf(API.destroy((ulong)dst), nameof(API.destroy), dst) && !t.FailTaskIf(API.suggest((ulong)dst, dm.FunctionalImpression, dm.CorrectionAreaMethodForCore(), dm.AntagonistJawInfoForCore()), nameof(API.suggest), dst) && (!dst.HasFlag(eDentalObject.COLLIDER_TEETH_MODEL) || !t.FailTaskIf(API.refinePolyline((ulong)dst, desiredSegmentLength), nameof(API.refinePolyline), dst)))
          return t.FailTaskIf(API.updateFunctionalLinks(), nameof(API.updateFunctionalLinks));
        return true;
      }, true, false, true, false, preventFetching);
    }

    /// <summary>
    /// Returns null for a null or empty input. It also returns null if any single object fails, so
    /// callers get either every point or none.
    /// </summary>
    public static async Task<Vector3[]?> SuggestAndGetPointsAsync(IEnumerable<eDentalObject>? srcs, bool preventFetching = false) {
      if (srcs == null)
        return null;
      // An array input is reused as is, and any other sequence is copied once so the batch can
      // index it.
      var localSrcs = srcs as eDentalObject[] ?? [.. srcs];
      if (localSrcs.Length == 0)
        return null;
      int count = localSrcs.Length;
      var returns = new Vector3[count];
      var failures = new bool[count];
      DataManager dm = DataManager.Instance;
      await AllDispatchedParallelTasks.Batch(localSrcs, (t, o, i) => {
        // Objects that already exist in Sm skip suggest and go straight to getPoint. Example: for
        // three objects where only the second fails getPoint, failures[1] is set and the method
        // returns null.
        if ((o.ExistsInSm() || !t.FailTaskIf(API.suggest((ulong)o, dm.FunctionalImpression, dm.CorrectionAreaMethodForCore(), dm.AntagonistJawInfoForCore()), nameof(API.suggest), o)) &&
          !t.FailTaskIf(API.getPoint((ulong)o, out float[] point), nameof(API.getPoint), o) &&
          !t.FailTaskIf(API.updateFunctionalLinks(), nameof(API.updateFunctionalLinks))) {
          returns[i] = point.ToVector3();
          return true;
        }
        // The lambda still returns true after a failure. The failure is tracked only in the
        // failures array, which is checked after the batch finishes.
        failures[i] = true;
        return true;
      }, true, false, true, false, preventFetching).WaitUntilFinished();

      if (failures.Any((failure) => failure))
        return null;
      return returns;
    }

    /// <summary>
    /// Applies transform when one is given and m otherwise. m is returned unchanged in both cases,
    /// so the caller gets back its own matrix.
    /// </summary>
    public static async Task<Matrix4x4> TransformMillingBlankAsync(bool isUpper, Matrix4x4 m, Matrix4x4? transform = null) {
      Matrix4x4 t = transform ?? m;
      eDentalObject handle = (eDentalObject)(isUpper ? 0x0400041000080000L : 0x0400042000080000L);
      await VisTools.Transform(t, [handle], true).WaitUntilFinished();
      return m;
    }

    /// <summary>
    /// Replaces one jaw's blank mesh and keeps its placement: the total transform read before the
    /// mesh change is reapplied afterwards. A null teethmaster or library folder returns false.
    /// </summary>
    public static async Task<bool> LoadOrReplaceMillingBlankAsync(Teethmaster t, bool upper, bool isConfigurable = false) {
      if (t?.LibraryFolder == null)
        return false;
      eDentalObject blankHandle = (eDentalObject)(upper ? 0x0400041000080000L : 0x0400042000080000L);
      Matrix4x4? m = await VisTools.GetTotalTransformAsync(blankHandle);
      string blankFilename;
      if (isConfigurable) {
        blankFilename = upper ? t.UpperConfigurableGingivaLoadFilename : t.LowerConfigurableGingivaLoadFilename;
      } else {
        blankFilename = upper ? t.UpperGingivaLoadFilename : t.LowerGingivaLoadFilename;
      }
      BalticCore core = BalticCore.Instance;
      EBaseConfiguration upperCfg = core.UpperBaseConfiguration.Value;
      EBaseConfiguration lowerCfg = core.LowerBaseConfiguration.Value;
      // True unless the jaw being handled is configured as Printed or MilledGeneric. Only the
      // configuration of the requested jaw matters.
      bool isOnlyLoadOrConfigurableLoad =
        !(upper && (upperCfg == EBaseConfiguration.Printed || upperCfg == EBaseConfiguration.MilledGeneric)) &&
        !(!upper && (lowerCfg == EBaseConfiguration.Printed || lowerCfg == EBaseConfiguration.MilledGeneric));
      // Printed and MilledGeneric configurations get a generated blank mesh instead of a mesh
      // loaded from a file.
      if (!isOnlyLoadOrConfigurableLoad) {
        Matrix4x4? extraM = null;
        if (m != null) {
          MeshData md = await VisTools.GetMesh(blankHandle).WaitUntilFinishedAndGetResultEx();
          Geometry geo = md.AsGeometry();
          // Brings the current mesh back into its untransformed frame, so the bounding box is
          // measured without the placement.
          Matrix4x4 invM = m.Value.InvertM();
          geo.Transform(invM);
          Vector3 center = geo.BBCenter;
          Vector3 size = geo.BBSize;
          // Centers the generated blank in X and Y and shifts it in Z by jaw. Example: with a box
          // center Z of 5 and a size Z of 10, the upper shift is 30-5-5=20 and the lower is
          // 5+30-5=30.
          extraM = Matrix4x4.CreateTranslation(center.X, center.Y, upper ? 30 - center.Z - size.Z / 2 : center.Z + 30 - size.Z / 2);
        }
        await VisTools.FakeBlankMeshEx(blankHandle, extraM, false).WaitUntilFinishedAndReportStatus();
      } else {
        // With no file name the method logs and still returns true, leaving the blank as it was.
        if (string.IsNullOrEmpty(blankFilename)) {
          RunningLog.Instance.WriteLine("{0} *** Couldn't load meshes of {1} teethmaster", nameof(LoadOrReplaceMillingBlankAsync), t);
          return true;
        }
        if (!await VisTools.SetMeshEx(t.LibraryFolder, blankFilename, App.Current.D3DMain.GeometryManager, blankHandle, false).WaitUntilFinishedAndReportStatus())
          return false;
      }
      // A transform that existed before the replacement takes precedence, and the teethmaster's
      // occlusion matrix is used only when there was none.
      if (m != null) {
        if (!await VisTools.Transform(m.Value, [blankHandle], false).WaitUntilFinishedAndReportStatus())
          return false;
        return true;
      }
      // If neither a previous transform nor an occlusion matrix exists, the mesh stays
      // untransformed and the method returns true.
      Matrix4x4? transformation = upper ? t.InformationUpperJaw?.OcclusionPositionMatrix?.Matrix : t.InformationLowerJaw?.OcclusionPositionMatrix?.Matrix;
      if (transformation != null) {
        DispatchedParallelTask task = VisTools.Transform((Matrix4x4)transformation, [blankHandle], false);
        await task.WaitUntilFinished();
        if (!task.Succeeded)
          return false;
      }
      return true;
    }

    /// <summary>
    /// Loads both jaws' blanks from the library match for the teethmaster key. A jaw that gets no
    /// blank receives a generated one aligned to its source object.
    /// </summary>
    public static async Task LoadMillingBlanksAsync(Solbenor lib, TeethMasterModel teethmaster, TeethmasterViewModel vm) {
      // load: jaw objects
      eDentalObject uSrc = (eDentalObject)0x0400041000060000L;
      eDentalObject lSrc = (eDentalObject)0x0400042000060000L;
      eDentalObject uDst = (eDentalObject)0x0400041000080000L;
      eDentalObject lDst = (eDentalObject)0x0400042000080000L;
      BalticCore core = BalticCore.Instance;

      (Teethmaster? uj, Teethmaster? lj) = lib.Match(teethmaster.Key);
      // Every flag starts true, and only a match for both jaws can clear them. If either side of
      // the match is null, both jaws are treated as having no blank and no load.
      bool deleteUpperBlank = true;
      bool deleteUpperLoad = true;
      bool deleteUpperConfigurableLoad = true;
      bool deleteLowerBlank = true;
      bool deleteLowerLoad = true;
      bool deleteLowerConfigurableLoad = true;
      GeometryManager gm = App.Current.D3DMain.GeometryManager;

      if (uj != null && lj != null) {
        if (!string.IsNullOrEmpty(uj.UpperGingivaLoadFilename)) {
          deleteUpperLoad = false;
          deleteUpperBlank = false;
        }
        if (!string.IsNullOrEmpty(lj.LowerGingivaLoadFilename)) {
          deleteLowerLoad = false;
          deleteLowerBlank = false;
        }
        if (!string.IsNullOrEmpty(uj.UpperConfigurableGingivaLoadFilename)) {
          deleteUpperConfigurableLoad = false;
          deleteUpperBlank = false;
        }
        if (!string.IsNullOrEmpty(lj.LowerConfigurableGingivaLoadFilename)) {
          deleteLowerConfigurableLoad = false;
          deleteLowerBlank = false;
        }
        // The plain load file wins over the configurable one when both are set, although both
        // still clear their delete flags above.
        if (!string.IsNullOrEmpty(uj.UpperGingivaLoadFilename)) {
          await VisLibExtensions.WhenAllNonNull(VisTools.SetMeshEx(uj.LibraryFolder, uj.UpperGingivaLoadFilename!, gm, uDst, true));
          await VisLibExtensions.WhenAllNonNull(TransformAsSource(uSrc, [uDst], true));
        } else if (!string.IsNullOrEmpty(uj.UpperConfigurableGingivaLoadFilename)) {
          await VisLibExtensions.WhenAllNonNull(VisTools.SetMeshEx(uj.LibraryFolder, uj.UpperConfigurableGingivaLoadFilename!, gm, uDst, true));
          await VisLibExtensions.WhenAllNonNull(TransformAsSource(uSrc, [uDst], true));
        }
        if (!string.IsNullOrEmpty(lj.LowerGingivaLoadFilename)) {
          await VisLibExtensions.WhenAllNonNull(VisTools.SetMeshEx(lj.LibraryFolder, lj.LowerGingivaLoadFilename!, gm, lDst, true));
          await VisLibExtensions.WhenAllNonNull(TransformAsSource(lSrc, [lDst], true));
        } else if (!string.IsNullOrEmpty(lj.LowerConfigurableGingivaLoadFilename)) {
          await VisLibExtensions.WhenAllNonNull(VisTools.SetMeshEx(lj.LibraryFolder, lj.LowerConfigurableGingivaLoadFilename!, gm, lDst, true));
          await VisLibExtensions.WhenAllNonNull(TransformAsSource(lSrc, [lDst], true));
        }
      }
      core.NoUpperMillingBlank.Set(deleteUpperBlank);
      core.NoUpperLoad.Set(deleteUpperLoad);
      core.NoUpperConfigurableLoad.Set(deleteUpperConfigurableLoad);
      core.NoLowerMillingBlank.Set(deleteLowerBlank);
      core.NoLowerLoad.Set(deleteLowerLoad);
      core.NoLowerConfigurableLoad.Set(deleteLowerConfigurableLoad);
      // Runs after all six flags are set, so the constraint check sees the final state of both
      // jaws.
      core.EnsureBaseConfigConstrains(null);
      if (deleteUpperBlank) {
        await VisLibExtensions.WhenAllNonNull(VisTools.FakeBlankMeshEx(uDst, null, true));
        await VisLibExtensions.WhenAllNonNull(AlignToTeethmaster(uSrc, uDst));
      }
      if (deleteLowerBlank) {
        await VisLibExtensions.WhenAllNonNull(VisTools.FakeBlankMeshEx(lDst, null, true));
        await VisLibExtensions.WhenAllNonNull(AlignToTeethmaster(lSrc, lDst));
      }
      // The renderer lookup is null-conditional, so a handle without a DentalMeshRenderer adds a
      // null entry instead of throwing.
      await VisLibExtensions.WhenAllNonNull(App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(uDst)?.RefreshMeshFromCoreAsync(), App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(lDst)?.RefreshMeshFromCoreAsync());
    }

    /// <summary>
    /// Moves dst so that its XY bounding center matches src's XY center in src's own frame, then
    /// applies src's total transform to it. Z centers are ignored because XY0 flattens every
    /// vertex.
    /// </summary>
    public static DispatchedParallelTask AlignToTeethmaster(eDentalObject src, eDentalObject dst) {
      return new DispatchedParallelTask(
        (t) => {
          // Set before any core call so the task does not fetch results afterwards.
          t.PreventFetching = true;
          if (t.FailTaskIf(API.getMesh((ulong)dst, out var dmd), nameof(API.getMesh), dst))
            return;
          Vector3[] vsD = [.. dmd.Vertices.SplitByIntoArray(3, (v) => v.ToVector3().XY0())];
          Vector3 cD = Extensions2.ComputeBoundingBodyCenter(vsD);
          if (t.FailTaskIf(API.getTotalTransform((ulong)src, out var tm), nameof(API.getTotalTransform), src) ||
              t.FailTaskIf(API.getMesh((ulong)src, out var smd), nameof(API.getMesh), src))
            return;
          Matrix4x4 im = tm.ToMatrix4x4().InvertM();
          // Source vertices are taken through the inverse total transform, so both centers are
          // compared in untransformed coordinates.
          Vector3[] vsS = [.. smd.Vertices.SplitByIntoArray(3, (v) => Vector3.Transform(v.ToVector3(), im).XY0())];
          Vector3 cS = Extensions2.ComputeBoundingBodyCenter(vsS);
          Vector3 d = cS - cD;
          // With System.Numerics row vectors, the translation applies before tm. Example:
          // cD=(1,2,0) and cS=(4,6,0) give d=(3,4,0), which shifts dst by (3,4,0) before src's
          // placement.
          Matrix4x4 m = Matrix4x4.CreateTranslation(d) * tm.ToMatrix4x4();
          if (t.FailTaskIf(API.transform((ulong)dst, m.ToArray()), nameof(API.transform), dst))
            return;
        }, [src], null, [dst]);
    }

  }
}
