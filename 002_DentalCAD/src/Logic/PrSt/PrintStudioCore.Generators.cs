/*
 * Builds hidden or visible renderers for a platform library's bases, shells and plungers, and
 * provides job-level upkeep for the print studio: pruning empty plungers and platforms, a deferred
 * destroy queue, analysis toggles, an unsaved-changes flag, version stamping, item lookup, a
 * preview image and compensation of the output mesh. The three generators filter the batch's
 * components by part kind and configuration, then share CreateRendererAsync, which loads a mesh
 * file or builds a box and places it at the library shift plus the component's own position.
 * GetAndCompensateOutputMeshAsync rescales the interactive offset and compensation values, runs
 * the native mesh operations on a copy of the backed-up mesh, and then moves each stored support
 * cone tip onto the new surface through its saved triangle and barycentric coordinates.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using FenneMex;
using Newtonsoft.Json;
using Vortice.Mathematics;
using WinRT;
using Windows.Foundation;
using Windows.Foundation.Collections;
using static Dental.VisLibPP.Renderers.RendererBase;
using static Dental.VisLibPP.XMLUtils.Style;
using Color = Windows.UI.Color;
using RenderGizmoMat = Dental.VisLibPP.Renderers.Primitive.MaterialInstancedRenderer<(System.Numerics.Vector4 point1, System.Numerics.Vector3 shift)>;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked, IPropertyChanged, INotifyPropertyChanged, IDisposable, Dental.Utils.Core.IAsyncDisposable, IHistoryProvider {
    #region generators

    /// <summary>
    /// A null batch gives an empty array. A component with a null Configuration counts as an empty
    /// string, so it matches config "" but nothing matches a null config. Renderers are created
    /// concurrently and start hidden.
    /// </summary>
    public static async Task<CorelessMeshRenderer[]> GenBasesAsync(Batch platformBatch, string config, string srcPath, Vector3 shiftInLibrary) {
        if (platformBatch is null) return [];

        D3DApp target = App.Current.D3DMain;

        PlatformComponent[] bases = platformBatch.Components.Where(c => c.IsBase && string.Equals(config, c.Configuration ?? string.Empty)).ToArray();
        CorelessMeshRenderer[] basesRs = await Task.WhenAll(bases.Select(c => {
            PlatformLibraryPosition d = c.Position;
            Vector3 correction = new Vector3(d.X, d.Y, d.Z);
            return CreateRendererAsync(target, srcPath, c, shiftInLibrary, correction, eToolObject.PlatformLibraryComponent, false);
        }));
        // Bases are forced to count as upper parts, after every renderer has been created.
        foreach (CorelessMeshRenderer baseR in basesRs) baseR.OverrideIsUpper = ETernary.Yes;
        return basesRs;
    }

    /// <summary>
    /// Shells are the outer parts of the configuration. Occluder shells get their own tool object
    /// so they can be styled apart from plain muffles, and all start hidden.
    /// </summary>
    public static async Task<CorelessMeshRenderer[]> GenShellsAsync(Batch platformBatch, string config, string srcPath, Vector3 shiftInLibrary) {
        if (platformBatch is null) return [];

        D3DApp target = App.Current.D3DMain;

        PlatformComponent[] shells = GetShells(platformBatch, config);
        CorelessMeshRenderer[] shellRs = await Task.WhenAll(shells.Select(c => {
            PlatformLibraryPosition d = c.Position;
            Vector3 correction = new Vector3(d.X, d.Y, d.Z);
            return CreateRendererAsync(target, srcPath, c, shiftInLibrary, correction, c.Occluder == true ? eToolObject.PlatformLibraryMuffleOccluder : eToolObject.PlatformLibraryMuffle, false);
        }));
        return shellRs;
    }
    private static PlatformComponent[] GetShells(Batch platformBatch, string config) => platformBatch.Components.Where(c => c.IsOuterPart && string.Equals(config, c.Configuration ?? string.Empty)).ToArray();

    /// <summary>
    /// Plungers are the inner parts and are the only generated renderers created visible. When
    /// plusInHistory is 1, the per-component position is dropped and only shiftInLibrary is
    /// applied.
    /// </summary>
    public static async Task<CorelessMeshRenderer[]> GenPlungersAsync(Batch platformBatch, string config, string srcPath, Vector3 shiftInLibrary, int plusInHistory) {
        if (platformBatch is null) return [];

        D3DApp target = App.Current.D3DMain;

        PlatformComponent[] plungers = GetPlungers(platformBatch, config);
        int h = plusInHistory;
        CorelessMeshRenderer[] plungerRs = await Task.WhenAll(plungers.Select(c => {
            PlatformLibraryPosition d = c.Position;
            Vector3 correction = new Vector3(d.X, d.Y, d.Z);
            if (1 == h) correction = Vector3.Zero; // the older history ones had a specific library with identical geometry but without the separate positions
            return CreateRendererAsync(target, srcPath, c, shiftInLibrary, correction, eToolObject.PlatformLibraryPlunger, true);
        }));
        return plungerRs;
    }
    private static PlatformComponent[] GetPlungers(Batch platformBatch, string config) => platformBatch.Components.Where(c => c.IsInnerPart && string.Equals(config, c.Configuration ?? string.Empty)).ToArray();

    /// <summary>
    /// A null or empty Filename yields a box of Dimensions width, depth and height. Otherwise the
    /// file path is srcFolder + Filename by plain concatenation, so srcFolder must already end with
    /// a separator. The translation is the sum of both shifts: shift1 (10,0,0) with shift2 (1,2,3)
    /// places the part at (11,2,3).
    /// </summary>
    private static async Task<CorelessMeshRenderer> CreateRendererAsync(D3DApp target, string srcFolder, PlatformComponent c, Vector3 shift1, Vector3 shift2, eToolObject to, bool visibility) {
        var r = string.IsNullOrEmpty(c.Filename) 
            ? await target.GeometryManager.ReadAsync(() => GeometryHelper.CreateBox((float)c.Dimensions.Width, (float)c.Dimensions.Depth, (float)c.Dimensions.Height), target, () => new CorelessMeshRenderer(target)) 
            : await target.GeometryManager.ReadAsync(srcFolder + c.Filename, target, () => new CorelessMeshRenderer(target));
        r.Readonly = true;
        r.World = Matrix4x4.CreateTranslation(shift1 + shift2);
        r.CurrentToolObject = to;
        await r.RefreshToStyle(new(visibility));
        // The renderer is marked undisposable only after its style has been refreshed.
        r.Undisposable = true;
        return r;
    }
    #endregion

    #region RemoveEmptyEntities
    /// <summary>
    /// Empty plungers are removed before empty platforms, because removing plungers can leave a
    /// platform empty and ready for the second step. Configuration sync, relayout and the
    /// LayoutModified event run only when something was actually removed.
    /// </summary>
    public async Task RemoveEmptyEntitiesAsync(bool relayout = false) {
        RemoveEmpty.Set(true, enforce: false);
        bool changed = false;
        var rerun = new List<PrintStudioPlatform>();
        foreach (var pla in Platforms) {
            var localChanged = await pla.RemoveEmptyPlungersAsync();
            changed |= localChanged;
            // Only platforms that changed and still hold content are relaid out; platforms that
            // became empty are dropped in the next step.
            if (localChanged && (pla.Items.Any() || pla.Plungers.Any())) {
                rerun.Add(pla);
            }
        }
        changed |= await RemoveEmptyPlatformsAsync();        
        if (changed) {
            await SyncConfigurationAsync(true);
            if (relayout) {
                // Layout runs platform by platform, the after-layout step runs in parallel, and
                // height equalization again runs in sequence, in that order for the whole set.
                foreach (var pla in rerun) await pla.LayoutAsync(true, false, false);
                await Task.WhenAll(rerun.Select(pla => pla.AfterAutomaticLayoutAsync()));
                foreach (var pla in rerun) await EqualizeHeightPlatformAsync(pla);
            }
            await LayoutModifiedAsync.InvokeAsync();
        }
    }

    private async Task<bool> RemoveEmptyPlatformsAsync() {
        // UIRemoveAllAsync returns the removed platforms, so an empty result means nothing
        // changed.
        if (!(await Platforms.UIRemoveAllAsync((p, i, j) => !p.Plungers.Any() && !p.Items.Any())).Any()) return false;
        return true;
    }
    #endregion

    #region QueueForFinalization
    public void QueueForFinalization(eDentalObject o) => _destroyQueue.Add(o);
    /// <summary>
    /// The queue is copied and cleared before the await, so objects queued while destruction runs
    /// wait for the next call.
    /// </summary>
    public async Task FinalizeQueueAsync() {
        eDentalObject[] pis = _destroyQueue.ToArray();
        _destroyQueue.Clear();
        await Dental.VisLib.Core.Tools.Destroy(pis).WaitUntilFinished();
    }
    #endregion

    #region Analyzes

    /// <summary>
    /// Only items already on platforms are touched, one at a time; unassigned items keep their
    /// state.
    /// </summary>
    public async Task DisableAnalysisAsync() {
        foreach (PrintStudioPlatform pla in Platforms) {
            foreach (PrintStudioItem pi in pla.EnumItems()) {
                await pi.AnalysisIsPerformed.SetAsync(false, enforce: false);
            }
        }
    }

    public async Task EnableAnalysisAsync() {
        foreach (PrintStudioPlatform pla in Platforms) {
            foreach (PrintStudioItem pi in pla.EnumItems()) {
                await pi.AnalysisIsPerformed.SetAsync(true, false);
            }
        }
    }
    #endregion

    public void SignalChanges() => _hasUnsavedChanges.Set(true, enforce: false);
    /// <summary>
    /// Reading clears the flag, so a second call returns false unless SignalChanges ran in between.
    /// </summary>
    public bool IfChanged() {
        bool val = _hasUnsavedChanges.Value;
        _hasUnsavedChanges.Set(false, enforce: false);
        return val;
    }

    public Task OnPlatformsChangedAsync(bool addedOrRemoved) => PlatformsChangedAsync.InvokeAsync(addedOrRemoved);
    public Task OnPlungersChangedAsync(bool addedOrRemoved) => PlungersChangedAsync.InvokeAsync(addedOrRemoved);
    public Task OnItemsChangedAsync(bool addedOrRemoved) => ItemsChangedAsync.InvokeAsync(addedOrRemoved);

    private System.Version GetHistoryVersion() {
        string value = HistoryVersion.Value;
        return string.IsNullOrEmpty(value) 
            ? new System.Version(0, 0, 0, 0) 
            : new System.Version(value);
    }
    /// <summary>
    /// Runs the milestone upgrades of a loaded job (see InitializeAsync).
    /// </summary>
    private Task MigrateAsync() => ((IAsyncInitializable)this).InitializeAsync();
    /// <summary>
    /// A missing package reads as version 0.0.0.0.
    /// </summary>
    private static async Task<System.Version> GetLibraryVersionAsync() 
        => (await OptionalPackages.FindPackageAsync(Dependency))?.Version ?? new System.Version(0, 0, 0, 0);
    public async Task SetVersionAsync() {
        HistoryVersion.Set((await GetLibraryVersionAsync()).ToString(), enforce: false);
        Version.Set(1, enforce: false);
    }

    /// <summary>
    /// Watcher items are searched first, comparing paths case-insensitively; only when none matches
    /// is each platform asked in turn.
    /// </summary>
    public PrintStudioItem FindItemWithFile(LTSFile f) => WatcherItems.Source.FirstOrDefault(pi => string.Equals(pi.FullSourcePath, f.Path, StringComparison.OrdinalIgnoreCase)) ?? Platforms.FirstNonNullOrDefault(pla => pla.FindItemWithFile(f));

    public IEnumerable<eDentalObject> EnumDentalObjects() { // printstudio
        foreach (var pla in Platforms) foreach (var x in pla.EnumDentalObjects()) yield return x;
    }

    /// <summary>
    /// Unassigned items are yielded before the items on platforms.
    /// </summary>
    public IEnumerable<PrintStudioItem> EnumAllItems() {
        foreach (var pi in AssignableItems.Result.UI) yield return pi;
        foreach (var pi in EnumAssignedItems()) yield return pi;
    }

    private IEnumerable<PrintStudioItem> EnumAssignedItems() {
        foreach (var pla in Platforms) foreach (var pi in pla.EnumItems()) yield return pi;
    }

    public async Task ResetLayoutAsync() {
        LayoutCreated.Set(false, enforce: false);
        await Platforms.UIRemoveAllAsync((p, i, j) => true);
    }

    #region GenerateImage
    /// <summary>
    /// Platforms without an output mesh are skipped. One normalization matrix is computed over the
    /// vertices of all meshes together, so the platforms keep their relative placement in the
    /// image.
    /// </summary>
    public async Task GenerateImageAsync() {
        var rs = (await Task.WhenAll(Platforms.Source.Select(pla => pla.GetOutputMeshAsync(true)))).Where(r => r != null).ToList();

        // Original world matrices are stored in the same order as rs so the finally block can
        // restore each by index.
        var bs = new List<Matrix4x4>();
        var m = GetNormalizationMatrix2D(rs.SelectMany(r => r.ExtVertices.Select(v => v.Position)));
        foreach (var r in rs) {
            r.CurrentToolObject = eToolObject.CheckingSurface;
            bs.Add(r.World);
            r.World = m;
        }
        var opt = GetScreenshotSettings();
        opt.OnlyRenderers.AddRange(rs);
        opt.AutoStyleRenderers = true;
        bool success;
        // Any exception from the capture counts as a failure, and the worlds are restored in every
        // case.
        try { success = await _target.CaptureScreenshotsAsync(new[] { opt }); } catch { success = false; } finally {
            for (int i = 0; i < rs.Count; ++i) {
                var r = rs[i];
                r.World = bs[i];
            }
        }
        if (success) {
            var image = _target.ConsumeLastCapturedImage();
            Image.Set(image, enforce: false);
        }
        else Image.Set(default, enforce: false);
    }
    public IEnumerable<PrintStudioItem> EnumerateItemsOf(IList<RendererBase> rs) {
        foreach (var pla in Platforms.Source) foreach (var pi in pla.EnumItems()) if (rs.Any(r => pi.MeshRenderer == r)) yield return pi;
    }

    /// <summary>
    /// Interactive values are converted into mesh units by dividing by the interactive scale after
    /// removing the global and XY scaling. For example, an X scale of 2 with Scaling 1 and
    /// ScalingXY 2 gives sc.X 1, so an offset of 0.1 stays 0.1.
    /// </summary>
    public async Task GetAndCompensateOutputMeshAsync() {
        await GetOutputMeshAsync();
        var sc = GetInteractiveScaleVector();
        sc /= Scaling.Value;
        sc /= new Vector3(ScalingXY.Value, ScalingXY.Value, 1);
        var offsetU = OffsetXYInteractive.Value / sc.X;
        var compensationU = UpperCompensationInteractive.Value / sc.Z;
        var compensationL = LowerCompensationInteractive.Value / sc.Z;
        // The used values are stored before the backup check, so when no backup exists a repeated
        // call with the same values also returns here.
        if (offsetU == _usedOffset && compensationU == _usedCompensationU && compensationL == _usedCompensationL) return;
        _usedOffset = offsetU;
        _usedCompensationU = compensationU;
        _usedCompensationL = compensationL;

        if (_meshBackup is not { } m) return;

        // Height is the first plunger of the first platform scaled by sc.Z, or 0 when there is
        // none; it serves as the Z origin for the compensation.
        var height = Platforms.FirstOrDefault()?.Plungers.FirstOrDefault()?.Height.Value * sc.Z ?? 0;
        // Working copies of the backup; they stay unchanged when no compensation is needed or a
        // native step fails.
        var vs = new List<Dental.VisLibPP.DirectX.Vertex>(m.Vertices);
        var es = new List<int>(m.Indices);
        var mustCompensate = (offsetU != 0 || compensationU != 0) || (compensationL != 0);
        if (mustCompensate) {
            var t = new DispatchedParallelTask(h => {
                using var e = new TemporaryDentalHandle(h, eDentalObject.CsMesh);
                if (h.FailTaskIf(API.setMesh(e.Cast, m.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()), [.. m.Indices]), "setMesh", e.Handle)) return;
                // Each step is skipped when its value is zero. The && chain stops at the first
                // failed step, getMesh runs only after all steps succeed, and any failure returns
                // with vs and es still holding the backup copies.
                if (!((height == 0 || !h.FailTaskIf(API.transform(e.Cast, Matrix4x4.CreateTranslation(0, 0, -height).ToArray()), "transform", e.Handle))
                        && (offsetU == 0 || !h.FailTaskIf(API.offsetMesh(e.Cast, offsetU, 3), "offsetMesh", e.Handle))
                        && (compensationU == 0 && compensationL == 0 || !h.FailTaskIf(API.applyZCompensation(e.Cast, compensationU, compensationL), "applyZCompensation", e.Handle))
                        && (height == 0 || !h.FailTaskIf(API.transform(e.Cast, Matrix4x4.CreateTranslation(0, 0, height).ToArray()), "transform", e.Handle)))
                    || h.FailTaskIf(API.getMesh(e.Cast, out var f), "getMesh", e.Handle)) return;
                var r = f.AsGeometry();
                vs.Clear(); vs.AddRange(r.Vertices);
                es.Clear(); es.AddRange(r.Indices);
            }, null);
            await t.WaitUntilFinished();
        }
        await CreateAndSetRendererAsync(_outputFinalMesh, vs, es);

        _united = _outputFinalMesh.Value;
        // _supportsBackup is keyed by platform position, so the index advances for every platform,
        // including those without stored supports.
        var index = 0;
        foreach (var pla in Platforms) {
            if (_supportsBackup.TryGetValue(index++, out var support)) {
                var src = pla.UnitedMesh.Value;
                var mV = src.VisibleWorld;
                var mVInv = mV.InvertM();
                var newPoints = new List<MaterialInstancedRenderer<(Vector4 point1, Vector4 point2)>.MaterialT>();
                foreach (var s in support) {
                    // Supports without a triangle, or any support when nothing was compensated,
                    // keep their original points.
                    if (s.Index == -1 || !mustCompensate) {
                        newPoints.Add(new((s.Pt1, s.Pt2), s.MaterialID, s.RendererID, s.ZBias, s.YShrink));
                    }
                    else {
                        // s.Index points to the first of the triangle's three index entries in es.
                        var indexA = es[s.Index];
                        var indexB = es[s.Index + 1];
                        var indexC = es[s.Index + 2];
                        // Barycentric point on the compensated triangle: U 0.25 and V 0.25 give
                        // half of A plus a quarter each of B and C.
                        var pt = (vs[indexA].Position * (1f - s.U - s.V) +
                             vs[indexB].Position * s.U +
                             vs[indexC].Position * s.V);
                        // The tip is pushed Tip units further along the direction from the support
                        // start, taken in world space, to the new surface point, then brought back
                        // into platform space.
                        var ray = (pt - Vector3.Transform(s.Pt1.XYZ(), mV)).PatchedNormalize();
                        pt += ray * s.Tip;
                        pt = Vector3.Transform(pt, mVInv);

                        // The W component of Pt2 is kept from the stored support.
                        newPoints.Add(new((s.Pt1, new Vector4(pt, s.Pt2.W)), s.MaterialID, s.RendererID, s.ZBias, s.YShrink));
                    }
                }
                // Platforms without a cone renderer are skipped.
                pla.SupportStructuresCones.Value?.SetInstances(newPoints);
            }
        }
        await RefreshSupportsAsync();
    }
    #endregion
}
