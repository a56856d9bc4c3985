/*
 * Part of the print-studio singleton that merges support data across several build platforms and
 * holds helpers for bounds, materials, export naming, navigation, layout and JSON persistence.
 * MergePlatformsAsync backs up each platform's united mesh and sets LatePlatformMerge. With more
 * than one platform it then pools thickening starts and support lines into world space and writes
 * the pooled set back into every platform's local frame. RefreshSupportsAsync reads the same flag
 * and replaces the shared _instances list with merged sphere, cylinder and cone renderers.
 * ReleaseRenewableResourcesAsync clears that merge state and disposes all tracked renderers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dental.Utils;
using Dental.CAD.History;
using Dental.CAD.Logic.PrSt.FileFormats;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Pages;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using Windows.Storage.AccessCache;
using Dental.VisLibPP.Renderers;
using System.ComponentModel.DataAnnotations;
using Dental.VisLibPP.DirectX;
using static Dental.Utils.MVVM.SmartNavigator;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked, IHistoryProvider
{
    /// <summary>
    /// Gathers every platform's support primitives, moved into one common frame by each platform's
    /// visible world matrix, and builds at most one renderer per primitive kind. The old renderers
    /// are disposed only after the new ones exist. When LatePlatformMerge is off, no renderers are
    /// built and _instances ends up empty.
    /// </summary>
    public async Task RefreshSupportsAsync()
    {
        var plas = (await Platforms.Source.FromUIAsync()).ToArray();

        var instances = new List<IInstancedRenderer>();
        if (LatePlatformMerge.Value)
        {
            var cones = new List<(Vector4 position, Vector4 supporterGeom)>();
            var cylinders = new List<(Vector4 v1, Vector4 v2)>();
            var spheres = new List<Vector4>();
            // Each platform overwrites this value, so the merged renderers use the tessellation of
            // the last platform enumerated.
            int? tessellation = null;
            // Platform placement is already applied to the instance data through mV, so the shared
            // world matrix carries only the interactive scale.
            var m = Matrix4x4.CreateScale(GetInteractiveScaleVector());
            foreach (var pla in plas)
            {
                tessellation = pla.Tessellation;
                var mV = pla.UnitedMesh.Value.VisibleWorld;
                var conesR = pla.SupportStructuresCones.Value;
                if (conesR != null)
                    cones.AddRange(conesR.GetTransformedData(mV));

                var cylindersR = pla.SupportStructuresCylinders.Value;
                if (cylindersR != null)
                    cylinders.AddRange(cylindersR.GetTransformedData(mV));

                var spheresR = pla.SupportStructuresSpheres.Value;
                if (spheresR != null)
                    spheres.AddRange(spheresR.GetTransformedData(mV));
            }
            // A kind with no instances gets no renderer, so between zero and three renderers are
            // created.
            if (spheres.Any())
            {
                var newR = new SpheresRenderer(_target) { CurrentToolObject = eToolObject.Person_SupportStructure, Tessellation = tessellation.GetValueOrDefault() };
                newR.SetInstances(spheres);
                instances.Add(newR);
                newR.World = m;
                _target.VList.Add(newR);
            }
            if (cylinders.Any())
            {
                var newR = new CylindersRenderer(_target) { CurrentToolObject = eToolObject.Person_SupportStructure, Tessellation = tessellation.GetValueOrDefault() };
                newR.SetInstances(cylinders);
                instances.Add(newR);
                newR.World = m;
                _target.VList.Add(newR);
            }
            if (cones.Any())
            {
                var newR = new ConesRenderer(_target) { CurrentToolObject = eToolObject.Person_SupportStructure, Tessellation = tessellation.GetValueOrDefault() };
                newR.SetInstances(cones);
                instances.Add(newR);
                newR.World = m;
                _target.VList.Add(newR);
            }
        }

        // Null entries are skipped; the new renderers replace the old ones only after disposal
        // completes.
        foreach (var v in _instances)
            if (v != null)
                await v.DisposeAsync();
        _instances.Clear();
        _instances.AddRange(instances);
    }

    /// <summary>
    /// Resets all merge state: watcher items, the late-merge flag, the final output mesh, the
    /// united mesh and backups, and the offset and compensation values. It then disposes the
    /// tracked renderers and lets each platform release its own resources.
    /// </summary>
    public async Task ReleaseRenewableResourcesAsync()
    {
        await WatcherItems.Source.UIClearAsync();
        LatePlatformMerge.Set(false);
        await _outputFinalMesh.SetAsync(null);
        _united = null;
        _meshBackup = null;
        _supportsBackup.Clear();
        _usedOffset = 0;
        _usedCompensationU = 0;
        _usedCompensationL = 0;

        await ReleaseInstancesAsync();
        foreach (var pla in Platforms.Source)
            await pla.ReleaseRenewableResourcesAsync();
    }

    /// <summary>
    /// Disposes and empties the merged support instances, the additional renderers and the negative
    /// volumes, skipping null entries.
    /// </summary>
    private async Task ReleaseInstancesAsync()
    {
        foreach (var v in _instances)
            if (v != null)
                await v.DisposeAsync();
        _instances.Clear();
        foreach (var v in _additionalRenderers)
            if (v != null)
                await v.DisposeAsync();
        _additionalRenderers.Clear();
        foreach (var v in _negativeVolumes)
            if (v != null)
                await v.DisposeAsync();
        _negativeVolumes.Clear();
    }

    /// <summary>
    /// Yields MinSupportLength when b is true and 1 otherwise.
    /// </summary>
    private float TransparencyForPreview(bool b) => b ? MinSupportLength : 1;

    /// <summary>
    /// Arguments are in Y, X order, and each zero size falls back to 0.075 so the bounds never
    /// collapse; YSizeMM 0 and XSizeMM 120 give (0.075, 120).
    /// </summary>
    public Decimal2 ComputePrintBounds() => new(YSizeMM.Value == 0 ? 0.075m : YSizeMM.Value, XSizeMM.Value == 0 ? 0.075m : XSizeMM.Value);

    /// <summary>
    /// Math.Round rounds midpoints to even, so a thickness of 50.5 gives 50 and 51.5 gives 52.
    /// </summary>
    public int ZResolutionUM => (int)Math.Round(GetFloatParameter("ModelThickness", DefaultSlicing.ToString()));

    /// <summary>
    /// Uses only the first platform and returns null when there are no platforms.
    /// </summary>
    public BoundingBox? GetBoundingBody() => Platforms.FirstOrDefault()?.GetPlatformBoundingBody(true);

    /// <summary>
    /// Looks the material up by its numeric ID first and falls back to the short name; the result
    /// is null if neither matches.
    /// </summary>
    public Material? GetPrintingMaterial()
    {
        var mat = PrintingWTDLPL.Instance.Traverse(PrintingMaterialID.Value.ToString())?.Item1;
        mat ??= PrintingWTDLPL.Instance.Traverse(PrintingMaterialShortName.Value)?.Item1;
        return mat;
    }

    /// <summary>
    /// The first component uses the Y global scalings and the second the X ones, matching the Y, X
    /// order of ComputePrintBounds. With ScalingInteractive 2 and GlobalScalingZ 1.5, the Z
    /// component is 3.
    /// </summary>
    public Vector3 GetInteractiveScaleVector() => new(
        ScalingInteractive.Value * ScalingXYInteractive.Value * GlobalScalingY.Value * GlobalScalingYInteractive.Value,
        ScalingInteractive.Value * ScalingXYInteractive.Value * GlobalScalingX.Value * GlobalScalingXInteractive.Value,
        ScalingInteractive.Value * GlobalScalingZ.Value
    );

    /// <summary>
    /// The three selection pages are never redirected. Otherwise a missing-packages flag is cleared
    /// before redirecting, so the redirect to the local cache settings happens once per flag set.
    /// </summary>
    public Redirect? RedirectIfMissingPackages(Type t)
    {
        if (t == typeof(ModuleSelectionPage)) return null; // always allow return to main menu
        if (t == typeof(HistorySelectionPage)) return null;
        if (t == typeof(ProjectSelectionPage)) return null;
        if (HasMissingPackages.Value)
        {
            HasMissingPackages.Set(false);
            return new(true, new(typeof(Dental.CAD.Pages.SettingsPage), null), SettingsPage.NavigateTo<SettingsLocalCachePage>);
        }
        return null;
    }

    /// <summary>
    /// Lazily yields items in platform order whose mesh renderer is in rs, and yields nothing for
    /// null. IList.Contains is a linear search, so cost grows with items times renderers.
    /// </summary>
    public IEnumerable<PrintStudioItem> Convert(IList<RendererBase> rs)
    {
        if (rs == null) yield break;
        foreach (var pla in Platforms)
            foreach (var pi in pla.EnumItems(false))
                if (rs.Contains(pi.MeshRenderer))
                    yield return pi;
    }

    /// <summary>
    /// A flat box centred on the origin at half of each print bound: bounds Y 100 and X 60 give
    /// (-50,-30,0) to (50,30,0).
    /// </summary>
    public QuickBoundingBox GetBoundingBox()
    {
        var cb = ComputePrintBounds();
        return new(new Vector3(-(float)cb.Y / 2, -(float)cb.X / 2, 0), new((float)cb.Y / 2, (float)cb.X / 2, 0));
    }

    /// <summary>
    /// Creates the dictionary when null and stores the singleton's JSON under the tag, replacing
    /// any key that differs only in case.
    /// </summary>
    public static void Serialize(ref Dictionary<string, object>? dict)
    {
        dict ??= [];
        dict.AddOrReplaceNoCase(TagPrintStudioCoreData, JsonConvert.SerializeObject(Instance));
    }
    /// <summary>
    /// A missing tag becomes an empty string before it is handed to the instance deserializer.
    /// </summary>
    public static async Task DeserializeAsync(Messages.RestoreToolStateMessage e)
    {
        e.ParseSafely(TagPrintStudioCoreData, out string? data);
        data ??= string.Empty;
        await Instance.DeserializeAsync(data);
    }
    /// <summary>
    /// Both instance methods work on the singleton Instance rather than on this.
    /// </summary>
    public string Serialize()
    {
        return JsonConvert.SerializeObject(Instance);
    }
    public async Task DeserializeAsync(string content)
    {
        await Instance.PopulateAsync(content);
    }

    public string ID() => TagPrintStudioCoreData;

    /// <summary>
    /// Clears the sparse platform, the preselection flag and the parent project before delegating
    /// to ClearAsync.
    /// </summary>
    public Task CleanUpAsync()
    {
        SparseSupportPlatform = null;
        PreselectedEntities.Set(false);
        ParentProjectID.Set(Guid.Empty);
        return ClearAsync();
    }

    public void RewriteFuture()
    {
        PreselectedEntities.Set(false);
    }

    /// <summary>
    /// LaserControl mode always exports stl; other modes take the extension of the configured
    /// export format.
    /// </summary>
    public string PrintOutputExtension => "." + (Resources.AppModeProperty.Value == EAppMode.LaserControl ? "stl" : GetExportFormat().Extension);
    public string PressOutputExtension => Resources.GetStringOrDefault("PressFileExtension", ".dds");
    public string JobCardOutputExtension => Resources.GetStringOrDefault("JobCardFileExtension", ".xml");
    /// <summary>
    /// Background tasks stop before item lists are cleared. Plunger items are cleared before
    /// platform items, and the filtered view is refreshed before the watcher restarts on the newly
    /// read folder with the supported extensions.
    /// </summary>
    async Task AfterWatchedFolderChangedAsync()
    {
        await StopBackgroundTasksAsync();
        await SelectedItem.SetAsync(null);
        foreach (var pla in Platforms)
        {
            foreach (var plu in pla.Plungers)
                await plu.Items.UIClearAsync();
            await pla.Items.UIClearAsync();
        }
        WatcherFilteredItems.TriggerUpdate();
        var primary = GeometryManager.EnumSupportedExtensions();
        LTSFolder watched = await PrintStudioStatics.GetWatchedFolderAsync();
        if (_ioWatcher != null)
            await _ioWatcher.WatchAsync(watched, primary, false);
    }

    /// <summary>
    /// Ignores its folder argument; the folder is re-read from PrintStudioStatics.
    /// </summary>
    Task AfterWatchedFolderChangedAsync(LTSFolder a) => AfterWatchedFolderChangedAsync();

    /// <summary>
    /// Picks the first format whose WorkTypeName matches the SupportedFormat parameter, ignoring
    /// case; it is null when none matches.
    /// </summary>
    public PrintFileFormat GetExportFormat() => FormatFactory.Instance.Formats.FirstOrDefault(f =>
                                                 f.WorkTypeName.Equals(GetParameter("SupportedFormat", string.Empty), StringComparison.InvariantCultureIgnoreCase));

    /// <summary>
    /// When the format's option is neither External nor Internal, both checks return false.
    /// </summary>
    public bool UseExternalSlicing() => Instance.GetExportFormat().SlicingOption == ESlicingOption.External;
    public bool UseInternalSlicing() => Instance.GetExportFormat().SlicingOption == ESlicingOption.Internal;

    /// <summary>
    /// True only when the MirrorMode parameter converts to LCD_Mirrored.
    /// </summary>
    public bool MirrorAlongShortestAxis() => GetParameter("MirrorMode", string.Empty)?.AsEnum<EMirrorMode>() == EMirrorMode.LCD_Mirrored;

    /// <summary>
    /// Prefers the export's first destination file name, then printFileName, and gives an empty
    /// string when that is blank. Platform 2 with "job.sl1" becomes "P2_job.sl1".
    /// </summary>
    public static string FormatPressFileName(ExportHelper? print, string printFileName, PrintStudioPlatform platform)
     => print?.DestinationFile1 == null ? string.IsNullOrWhiteSpace(printFileName) ? string.Empty : FormatPressFileName(printFileName, platform) : FormatPressFileName(print.DestinationFile1.Name, platform);

    public static string FormatPressFileName(string printFileName, PrintStudioPlatform platform)
        => $"P{platform.PlatformNr.Value}_{printFileName}";

    /// <summary>
    /// int.MaxValue stands for an unset material when the ID is 0.
    /// </summary>
    public int GetMaterialID()
    {
        int materialID = int.MaxValue;
        if (PrintingMaterialID.Value != 0) materialID = PrintingMaterialID.Value;
        return materialID;
    }

    /// <summary>
    /// The nested class's static constructor runs on first access, so the singleton is created
    /// lazily and once, as guaranteed by the runtime's type initialization.
    /// </summary>
    public static PrintStudioCore Instance => Nested.SingletonInstance;

    private class Nested
    {
        internal static readonly PrintStudioCore SingletonInstance;

        static Nested() => SingletonInstance = new PrintStudioCore();
    }


    /// <summary>
    /// Coordinates the merging process for multiple platforms
    /// </summary>
    public async Task MergePlatformsAsync()
    {
        // Platforms lacking either a united mesh or a backup are skipped. Buffers are refilled
        // after the geometry and transforms are set.
        var plas = Platforms.ToArray();
        foreach (var pla in plas)
        {
            var src = pla.UnitedMesh.Value;
            var dst = pla.UnitedMeshBackup.Value;
            if (src == null)
                continue;
            if (dst == null)
                continue;
            dst.ExtVertices = src.ExtVertices.ToArrayCopy();
            dst.ExtIndices = src.ExtIndices.ToArrayCopy();
            dst.SetTransformationsFrom(src);
            dst.FillBuffers();
        }
        // The flag is set and the final mesh cleared even for a single platform; pooling is
        // skipped then because there is nothing to share.
        LatePlatformMerge.Set(true);
        await _outputFinalMesh.SetAsync(null);
        if (plas.Length == 1)
            return;

        // Per platform: world, normal transform of world, inverse world, normal transform of
        // inverse. UniteObjects indexes these by position in Platforms, so the platform list must
        // not change before the calls below.
        var matrices = new List<Tuple<Matrix4x4, Matrix4x4, Matrix4x4, Matrix4x4>>();
        foreach (var pla in plas)
        {
            var r = pla.UnitedMesh.Value;
            var mV = r?.VisibleWorld ?? Matrix4x4.Identity;
            var mN = Vertex.GetNormalTransformation(mV);
            var mVInv = mV.InvertM();
            var mNInv = Vertex.GetNormalTransformation(mVInv);
            matrices.Add(new(mV, mN, mVInv, mNInv));
        }

        // Only XYZ is transformed and W is kept, so each platform ends up with every platform's
        // thickening starts in its own frame.
        UniteObjects(matrices,
            (pla, m) => pla.ThickeningStarts.Select(v => new Vector4(Vector3.Transform(v.XYZ(), m), v.W)),
            (pla, m, data) => pla.ThickeningStarts.SyncCollection(data.Select(v => new Vector4(Vector3.Transform(v.XYZ(), m), v.W))));

        UniteObjects(matrices,
            (pla, m) => pla.SupportLines.Select(v => Vector3.Transform(v, m)),
            (pla, m, data) => pla.SupportLines.SyncCollection(data.Select(v => Vector3.Transform(v, m))));
    }

    /// <summary>
    /// Runs in two passes: f maps each platform's items to world space with Item1 into one pooled
    /// list. Then a receives each platform's inverse matrix and that same shared list.
    /// </summary>
    void UniteObjects<T>(List<Tuple<Matrix4x4, Matrix4x4, Matrix4x4, Matrix4x4>> matrices,
        Func<PrintStudioPlatform, Matrix4x4, IEnumerable<T>?> f,
        Action<PrintStudioPlatform, Matrix4x4, List<T>> a)
    {
        var plas = Platforms.ToArray();
        var list = new List<T>();
        for (int i = 0; i < plas.Length; i++)
        {
            var pla = plas[i];
            var m = f(pla, matrices[i].Item1);
            if (m is not null)
            {
                list.AddRange(m);
            }
        }
        for (int i = 0; i < plas.Length; i++)
        {
            var pla = plas[i];
            a(pla, matrices[i].Item3, list);
        }
    }
    /// <summary>
    /// f2 gets the pooled T1 count before the platform's own items are added, which is the offset
    /// of its first element. If platform 0 adds 10 items, platform 1 receives 10. a1 receives the
    /// inverse and inverse normal matrices.
    /// </summary>
    void UniteObjects<T1, T2>(List<Tuple<Matrix4x4, Matrix4x4, Matrix4x4, Matrix4x4>> matrices,
        Func<PrintStudioPlatform, Matrix4x4, Matrix4x4, IEnumerable<T1>?> f1,
        Func<PrintStudioPlatform, int, IEnumerable<T2>?> f2,
        Action<PrintStudioPlatform, Matrix4x4, Matrix4x4, List<T1>> a1,
        Action<PrintStudioPlatform, List<T2>> a2)
    {
        var plas = Platforms.ToArray();
        var list = new List<T1>();
        var list2 = new List<T2>();
        for (int i = 0; i < plas.Length; i++)
        {
            var pla = plas[i];
            var cnt = list.Count;
            var m = f1(pla, matrices[i].Item1, matrices[i].Item2);
            if (m is not null)
            {
                list.AddRange(m);
            }
            var m2 = f2(pla, cnt);
            if (m2 is not null)
            {
                list2.AddRange(m2);
            }
        }
        for (int i = 0; i < plas.Length; i++)
        {
            var pla = plas[i];
            a1(pla, matrices[i].Item3, matrices[i].Item4, list);
            a2(pla, list2);
        }
    }

    /// <summary>
    /// Suggests an orientation for an item from its segmentation, connector point and axis point.
    /// The segmentation is computed first if it is not yet available.
    /// </summary>
    public async Task<Matrix4x4?> PreSuggestAsync(PrintStudioItem pi)
    {
        // Handle, connector and axis are read before the segmentation is awaited.
        var handle = pi.MeshHandle.Value;
        var connector = pi.ConnectorPoint.ValueOrDefault;
        var axis = pi.AxisPoint.ValueOrDefault;
        // Ensure the item has a segmentation prepared
        await pi.ComputeSegmentationAsync(enforce: false);
        // Height of the owner plunger's parent minus the plunger's own height.
        var heightAbovePlatform = pi.OwnerPlu.Value.Parent.Height.Value - pi.OwnerPlu.Value.Height.Value;
        return await PrintStudioTasks.SuggestItemOrientationAsync(handle, pi.Indication.Value.ToString(),
            pi.SegmentationMask, connector, axis, heightAbovePlatform, 1f);
    }

    public Task AutomaticLayoutAsync(bool enforce = false, bool differential = false, bool simulatedAnnealing = false)
        => AutomaticLayoutAsync(Platforms.ToArray(), enforce, differential, simulatedAnnealing);

    public Task AutomaticLayoutAsync(PrintStudioPlatform pla, bool enforce = false, bool differential = false, bool simulatedAnnealing = false)
        => AutomaticLayoutAsync(new[] { pla }, enforce, differential, simulatedAnnealing);

    /// <summary>
    /// All platforms lay out concurrently. CreatingLayout is true only while that runs, while
    /// LayoutCreated stays true even if a layout throws. After-layout work starts once every layout
    /// finishes, and height equalization then runs in turn only for platforms whose layout returned
    /// true.
    /// </summary>
    private async Task AutomaticLayoutAsync(PrintStudioPlatform[] plas, bool enforce, bool differential, bool simulatedAnnealing = false)
    {
        bool[] updates;
        try
        {
            CreatingLayout.Set(true);
            LayoutCreated.Set(true);
            updates = await Task.WhenAll(plas.Select(pla => pla.LayoutAsync(enforce, simulatedAnnealing, differential)));
        }
        finally
        {
            CreatingLayout.Set(false);
        }
        await Task.WhenAll(plas.Select(pla => pla.AfterAutomaticLayoutAsync()));
        for (int i = 0; i < updates.Length; i++)
            if (updates[i])
                await EqualizeHeightPlatformAsync(plas[i]);
    }



    /// <summary>
    /// The counter passes from platform to platform: each union starts at the value the previous
    /// one returned. This is why platforms run one after another, with connectors updated right
    /// after each union.
    /// </summary>
    public async Task UniteGeometryAsync()
    {
        int counter = 0;
        foreach (var m in Platforms)
        {
            counter = await m.UniteGeometryAsync(counter);
            await m.UpdateConnectorsAsync();
        }
    }
}
