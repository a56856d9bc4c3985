/*
 * Support generation for a print platform. It builds the keep-out boxes at the X split lines,
 * refreshes item and plunger renderers after automatic layout, checks the platform and plunger
 * meshes for holes, and lists items. Its main job is to turn the platform mesh into support
 * structures: it resolves presets for points, curves and attribute values, then computes overhang
 * and stability points. It syncs those points with the core point set held in _corePoints, keyed
 * by core index. Finally it builds the geometry and writes it into caller-owned sphere, cone,
 * cylinder, glyph and material lists. The _support* arrays and SupportLines are rewritten on each
 * support pass.
 */
using ColorCode.Common;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Managing;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.Storage.Pickers;
using Newtonsoft.Json;
using OxyPlot;
using SkiaSharp;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Windows.Input;
using VL = Dental.VisLib.Core;
using VO = System.Collections.ObjectModel;
using Style = Dental.VisLibPP.XMLUtils.Style;
using static Dental.VisLibPP.Extensions;

#nullable enable
namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked {
    /// <summary>
    /// Returns one box per X split line, spaced evenly across the scaled width at fractions
    /// (i+1)/(n+1). For example, n = 3 puts centers at -0.25w, 0 and +0.25w from Shift. Each box
    /// spans Z from 0 to Height. The box width is XSplitMargin pixels times the Y pixel size in mm,
    /// YSizeMM / YResolutionPX, so YResolutionPX must be nonzero because decimal division by zero
    /// throws. The result is empty when there are no splits or the margin is zero, and forCounting
    /// adds the AffectMoveCount flag.
    /// </summary>
    public BoundingBox[] GetAvoidanceZone(bool forCounting) {
        PrintStudioCore core = PrintStudioCore.Instance;

        float sample = core.ScalingXY.Value;
        Vector3 shift = Shift.Value ?? new Vector3();
        float w = Width.Value / sample;
        float h = Height.Value;
        float d = Depth.Value / sample;

        int n = core.XSplitNumber.Value;

        decimal pd = core.YSizeMM.Value / core.YResolutionPX.Value;

        float w2 = (float)(core.XSplitMargin.Value * pd);
        List<BoundingBox> avoids = [];
        if (n == 0 || w2 == 0) return avoids.ToArray();

        for (int i = 0; i < n; i++) {
            float x = (i + 1) / (float)(n + 1);
            avoids.Add(new BoundingBox() {
                Center = shift + new Vector3((x - .5f) * w, 0, h / 2),
                Size = new Vector3(w2, d, h),
                Op = BoundingBodyGPU.EOp.Or | (forCounting ? BoundingBodyGPU.EOp.AffectMoveCount : BoundingBodyGPU.EOp.None),
                Color = PrintStudioCore.CollidingColor
            });
        }

        return avoids.ToArray();
    }
    /// <summary>
    /// Copies the stored world and post-move matrices into each renderer and restyles it. A
    /// plunger's items also depend on the plunger's own visibility and pivot on its world shift.
    /// Connectors are then updated first and their updaters installed afterwards, for plunger items
    /// plus, on non-rectangular platforms, the direct items. After the platform-wide connector
    /// update, every item is analysed.
    /// </summary>
    public async Task AfterAutomaticLayoutAsync() {
        PrintStudioCore core = PrintStudioCore.Instance;
        bool isVisible = core.PlatformVisible(this);

        foreach (PrintStudioItem pi in Items) {
            RendererBase? r = pi.MeshRenderer;
            if (r is null) continue;

            r.World = pi.MeshRendererWorld.Value.Cvt();
            r.CurrentMoveWorld = pi.MeshRendererPostWorld.Value.Cvt();
            r.GlobalPivotPoint = pi.MultiTeeth.Value ? Shift.Value : null;
            await r.RefreshToStyle(core.GetItemStyle(isVisible));
        }
        foreach (PrintStudioPlunger plu in Plungers) {
            bool pluVisible = isVisible && PlungerVisible(plu);
            Vector3 worldShift = plu.WorldShift;

            CorelessMeshRenderer? pUnit = plu.PlungerMesh;
            if (pUnit is not null) await pUnit.RefreshToStyle(new Style(pluVisible));
            foreach (PrintStudioItem pi in plu.Items) {
                RendererBase? r = pi.MeshRenderer;
                if (r is null) continue;

                r.World = pi.MeshRendererWorld.Value.Cvt();
                r.CurrentMoveWorld = pi.MeshRendererPostWorld.Value.Cvt();
                r.GlobalPivotPoint = worldShift;
                await r.RefreshToStyle(core.GetItemStyle(pluVisible));
            }
        }

        List<PrintStudioItem> pis = Plungers.SelectMany(plu => plu.Items).ToList();
        if (!Rectangular.Value) pis.AddRange(Items);
        await pis.Select(pi => pi.UpdateConnectorAsync()).WhenAllNonNull();

        foreach (PrintStudioItem pi in pis) {
            pi.InstallConnectorUpdater();
        }

        await UpdateConnectorsAsync();

        foreach (PrintStudioItem pi in EnumItems()) {
            await pi.PerformAnalysisAsync(false, true);
        }
    }
    /// <summary>
    /// Returns true if any platform or plunger mesh has holes. A null answer from HasHolesAsync
    /// counts as a problem. Compound |= still evaluates every check, so all meshes are awaited even
    /// after a problem is found.
    /// </summary>
    public async Task<bool> CheckMeshesAsync() {
        bool problem = (await VisLib.Core.Tools.HasHolesAsync(MeshHandle.Value)) ?? true;
        problem |= (await VisLib.Core.Tools.HasHolesAsync(UnitedMesh.Value)) ?? true;
        problem |= (await VisLib.Core.Tools.HasHolesAsync(UnitedMeshBackup.Value)) ?? true;
        problem |= (await VisLib.Core.Tools.HasHolesAsync(SummatedMeshBackup.Value)) ?? true;

        foreach (PrintStudioPlunger plu in Plungers) {
            problem |= (await VisLib.Core.Tools.HasHolesAsync(plu.MeshHandle.Value)) ?? true;
            problem |= (await VisLib.Core.Tools.HasHolesAsync(plu.UnitedMesh.Value)) ?? true;
            problem |= (await VisLib.Core.Tools.HasHolesAsync(plu.UnitedMeshBackup.Value)) ?? true;
            problem |= (await VisLib.Core.Tools.HasHolesAsync(plu.SummatedMeshBackup.Value)) ?? true;
            problem |= await plu.CheckMeshesAsync();
        }

        return problem;
    }

    /// <summary>
    /// Lazily yields plunger items first, in plunger order, then the platform's direct items unless
    /// exceptDirect is true.
    /// </summary>
    public IEnumerable<PrintStudioItem> EnumItems(bool exceptDirect = false) {
        foreach (PrintStudioPlunger plu in Plungers) {
            foreach (PrintStudioItem pi in plu.Items) yield return pi;
        }

        if (exceptDirect is true) yield break;
        foreach (PrintStudioItem pi in Items) yield return pi;
    }

    /// <summary>
    /// The items of one of this platform's plungers; none for a plunger of another platform.
    /// </summary>
    public IEnumerable<PrintStudioItem> GroupedItems(PrintStudioPlunger plunger) =>
        Plungers.Source.Contains(plunger) ? plunger.Items.Source : [];

    /// <summary>
    /// Maps a core point index to its preset name through _coreReverse. Unknown indices fall back
    /// to the parent's default point preset, and the result is null if the manager has no preset by
    /// that name.
    /// </summary>
    private SupportStructurePreset? GetPreset(uint presetID) {
        string presetStr = Parent.DefaultPointPreset.Value;
        if (_coreReverse.ContainsKey(presetID)) presetStr = _coreReverse[presetID];
        return SupportStructurePresetManager.Instance.Get(presetStr);
    }

    /// <summary>
    /// Generates supports for this platform and appends them to the caller's lists. runningPresets
    /// is shared across calls and only grows, with no duplicate names, while presets is local and
    /// lists what this platform uses.
    /// </summary>
    private async Task AddSupportStructureAsync(List<MaterialInstancedRenderer<Vector4>.MaterialT> spheres, List<MaterialInstancedRenderer<(Vector4, Vector4)>.MaterialT> cones, List<MaterialInstancedRenderer<(Vector4, Vector4)>.MaterialT> cylinders, List<(Vector4 low, Vector4 high)> overhangGlyphs, List<PerMaterial> materials, List<SupportStructurePreset> runningPresets, SupportStructuresRequest req) {
        // SupportLines receives the endpoints of ground edges in pairs, low then high. It is
        // cleared only after the mesh and handle checks pass, so an early return leaves the
        // previous lines in place.
        ManagedList<Vector3> dstLs = SupportLines;

        eDentalObject src = MeshHandle.Value;
        if (src.IsNull()) return;

        HandleEx? h = StateMachine.Instance.GetHandleExOf(src);
        if (h is null) return;

        dstLs.Clear();
        await UpdateFromMeshAsync(h);

        List<SupportStructurePreset> presets = [];

        // Presets named by manually placed points and curves come first. Names the manager does
        // not know are skipped.
        foreach (string? name in UsedPoints.Source.Select(p => p.Preset).Distinct()) {
            SupportStructurePreset? preset = SupportStructurePresetManager.Instance.Get(name);
            if (preset is null) continue;

            presets.Add(preset);
            StyleManager.Instance.AddGroupInfoMapping(preset.Name);

            if (runningPresets.IndexOf(p => string.Equals(p.Name, name)) == -1) {
                runningPresets.Add(preset);
            }
        }
        foreach (string? name in UsedCurves.Source.Select(c => c.Preset).Distinct()) {
            SupportStructurePreset? preset = SupportStructurePresetManager.Instance.Get(name);
            if (preset is null) continue;

            presets.Add(preset);
            StyleManager.Instance.AddGroupInfoMapping(preset.Name);

            if (runningPresets.IndexOf(p => string.Equals(p.Name, name)) == -1) {
                runningPresets.Add(preset);
            }
        }

        CorelessMeshRenderer r = MeshBeforeSupports;
        req.AttributesMap = MeshHandleMapEx.Value;
        req.AttributesValues = r.GetAttachedAttributesValues();
        req.AvoidVertices = PrintStudioCore.Instance.UseAvoidVertices.Value
            ? AvoidVerticesEx.Value
            : null;

        // Gives each real indication a coarse structure name, Heavy, Light or Medium, from its
        // default preset. The match ignores case, and a missing or unmatched setting yields
        // Medium.
        Dictionary<int, string> attributesNames = new();
        foreach (EIndication indication in Dental.Utils.Extensions.GetValues<EIndication>()) {
            if (indication == EIndication.Undefined) continue;
            if (indication == EIndication.Default) continue;

            XMLDefaultPreset? defaults = IndicationsManager.Instance.Get(indication.ToString());
            if (string.Equals(defaults?.SupportStructures, nameof(StructuresEnum.Heavy), StringComparison.OrdinalIgnoreCase)) attributesNames.Add((int)indication, nameof(StructuresEnum.Heavy));
            else if (string.Equals(defaults?.SupportStructures, nameof(StructuresEnum.Light), StringComparison.OrdinalIgnoreCase)) attributesNames.Add((int)indication, nameof(StructuresEnum.Light));
            else attributesNames.Add((int)indication, nameof(StructuresEnum.Medium));
        }
        req.AttributesNames = attributesNames;

        // set exact attribute names.
        IEnumerable<EIndication> exactMatches = Dental.Utils.Extensions.GetValues<EIndication>();
        // Overrides the coarse names with a preset named exactly like the indication, or with Any.
        // This loop also covers Undefined and Default, which the previous loop skipped. When
        // neither preset exists, the coarse name set above stays.
        foreach (EIndication exactMatch in exactMatches) {
            // get preset by attribute name.
            SupportStructurePreset? preset = SupportStructurePresetManager.Instance.Get(exactMatch.ToString());
            if (preset is null) {
                // if not defined in the indication, load the fallback "any" preset.
                preset = SupportStructurePresetManager.Instance.Get("Any");
                // if "any" preset also not defined, just skip it.
                // it will be handled below as an empty vertex.
                if (preset is null) continue;
            }

            int indicationKey = (int)exactMatch;
            // do not add the key if exists already, as uncertain index.
            if (req.AttributesNames.ContainsKey(indicationKey)) {
                req.AttributesNames[indicationKey] = preset.Name;
            }
            else {
                req.AttributesNames.Add(indicationKey, preset.Name);
            }
        }

        // The parent adjusts the request after the attribute names are set and before any preset
        // is resolved from them.
        Parent.PatchRequest(req);

        // if still no presets are associated, just apply "medium".

        if (!presets.Any()) {
            // With no points or curves in use, the presets come from the names of the attribute
            // values present on the mesh.
            foreach (int value in req.AttributesValues) {
                string? name = req.GetName(value);
                SupportStructurePreset? preset = SupportStructurePresetManager.Instance.Get(name);
                if (preset is null) continue;

                presets.Add(preset);
                StyleManager.Instance.AddGroupInfoMapping(preset.Name);

                if (runningPresets.IndexOf(p => string.Equals(p.Name, name)) == -1) {
                    runningPresets.Add(preset);
                }
            }
        }

        // Last resort: Medium, else Any. If neither exists, presets stays empty.
        if (!presets.Any()) {
            string name = nameof(StructuresEnum.Medium);
            SupportStructurePreset? preset = SupportStructurePresetManager.Instance.Get(name);
            if (preset is null) {
                name = "Any";
                preset = SupportStructurePresetManager.Instance.Get(name);
            }

            if (preset is not null) {
                presets.Add(preset);
                StyleManager.Instance.AddGroupInfoMapping(preset.Name);

                if (runningPresets.IndexOf(p => string.Equals(p.Name, name)) == -1) {
                    runningPresets.Add(preset);
                }
            }
        }

        // Every attribute value's preset is added here once by name, even when points or curves
        // already supplied presets.
        foreach (int value in req.AttributesValues) {
            // associating presets names with every attribute value.
            SupportStructurePreset? preset = GetPreset(req.GetName(value));

            // intentionally ignore the case that preset is null, it will be treated as an unknown indication put manually.
            if (preset is null) continue;

            string name = preset.Name;
            if (presets.IndexOf(p => string.Equals(p.Name, name)) == -1) {
                presets.Add(preset);
                StyleManager.Instance.AddGroupInfoMapping(preset.Name);
            }
            if (runningPresets.IndexOf(p => string.Equals(p.Name, name)) == -1) {
                runningPresets.Add(preset);
            }
        }

        // The request is first updated from the mesh with the resolved presets, and only then does
        // each preset apply its settings to it.
        await UpdateFromRequestAsync(h, req, presets);

        foreach (SupportStructurePreset preset in presets) preset.ApplyToRequest(req);

        // The diameters end up as the request holds them after all presets applied, and are stored
        // with callCallback set to false.
        SupportD.Set(req.SupportD, callCallback: false);
        SupportMinD.Set(req.SupportMinD, callCallback: false);

        (SupportPoint[] overhangs, Vector3[] overhangPos) = await UpdateOverhangsAsync(h, req);

        List<SupportPoint> stabilities = await UpdateStabilitiesAsync(h, req);

        // drop overhang supports on the base.
        if (!req.SupportBase) {
            // Unless base supports are wanted, overhangs within 0.05 of the build plate are
            // dropped from both arrays.
            overhangs = overhangs.Where(p => p.Position.Z > 0.05f).ToArray();
            overhangPos = overhangPos.Where(p => p.Z > 0.05f).ToArray();
        }

        // On non-rectangular platforms, overhangs near connector points are removed. Each
        // connector point is moved by world then post-move matrix first, since connectors occupy
        // those spots.
        if (!Rectangular.Value) {
            foreach (PrintStudioItem? pi in EnumItems()) {
                Matrix4x4 m1 = pi.MeshRendererWorld.Value.Cvt();
                Matrix4x4 m2 = pi.MeshRendererPostWorld.Value.Cvt();
                Matrix4x4 m = m1 * m2;

                // The comparison uses squared distance 2.56. A point 1.5 away is removed (2.25),
                // and one 1.7 away is kept (2.89).
                float rad = 1.6f;
                float r2 = rad * rad;
                if (pi.MultiTeeth.Value) {
                    Vector3[]? cps = pi.ConnectorPoints.Value;
                    if (cps is null) continue;
                    foreach (Vector3 cp in cps) {
                        Vector3 cpm = Vector3.Transform(cp, m);
                        overhangs = overhangs.Where(p => (p.Position - cpm).LengthSquared() > r2).ToArray();
                        overhangPos = overhangPos.Where(p => (p - cpm).LengthSquared() > r2).ToArray();
                    }
                }
                else {
                    Vector3? cp = pi.ConnectorPoint.Value;
                    if (cp is null) continue;
                    Vector3 cpm = Vector3.Transform(cp.Value, m);
                    overhangs = overhangs.Where(p => (p.Position - cpm).LengthSquared() > r2).ToArray();
                    overhangPos = overhangPos.Where(p => (p - cpm).LengthSquared() > r2).ToArray();
                }
            }
        }

        // eliminates overhang points already existing as stability points.
        float eps = 0.01f;
        // eps is compared with squared distance, so overhangs closer than 0.1 to a stability point
        // are discarded and the drop is logged.
        int before = overhangs.Length;
        overhangs = overhangs.Where(o => stabilities.All(s => (o.Position - s.Position).LengthSquared() >= eps)).ToArray();
        int after = overhangs.Length;
        if (before != after) {
            RunningLog.Instance.WriteLine("Duplicates detected! Check SuggestStabilityPointsAsync()");
        }

        // Each non-empty curve is sampled along the mesh at its rate, and every sample becomes a
        // stability point carrying the curve's preset.
        foreach (SupportCurve c in UsedCurves) {
            if (!c.Points.Any()) continue;

            foreach (Vector3 pt in await VL.Tools.SamplePolylineAsync(src, c.Points.ToArray(), c.Closed, c.SamplingRate)) stabilities.Add(new SupportPoint(pt, true, c.Preset));
        }

        List<SupportPoint> csPoints = [.. overhangs, .. stabilities];

        // core modification.
        List<uint> toDelete = _corePoints.Where(v1 => csPoints.All(v2 => v1.Value != v2)).Select(v1 => v1.Key).ToList();
        // Diff against the core: indices whose point no longer appears are deleted, and points not
        // yet in the core are added. Only the difference is sent.
        List<SupportPoint> toAdd = csPoints.Where(v2 => _corePoints.All(v1 => v1.Value != v2)).ToList();
        // A null result becomes an empty array. Deletions are still removed from _corePoints, but
        // nothing is added.
        uint[]? newIdc = await PrintStudioCore.AddAndRemovePointsAsync(src, toAdd, toDelete, _corePresets) ?? new uint[0];

        foreach (uint v in toDelete) _corePoints.Remove(v);
        // newIdc is aligned with toAdd by position, and uint.MaxValue marks a point the core did
        // not accept. A copy is stored so later edits to the source point do not alter the cache.
        for (int i = 0; i < newIdc.Length; i++) {
            uint idx = newIdc[i];
            if (idx == uint.MaxValue) continue;
            if (_corePoints.ContainsKey(idx)) {
                RunningLog.Instance.WriteLine("Index duplication detected {0}", idx);
            }

            _corePoints.AddOrReplace(idx, toAdd[i].Copy());
        }

        // remove all error indices.
        _corePoints.Remove(uint.MaxValue);

        // On a null build the method returns before any geometry is appended. SupportLines stays
        // cleared.
        PrintStudioCore.SupportStructures? supports = await PrintStudioCore.BuildSupportStructureAsync(src);
        if (supports is null) return;

        // Fills parallel arrays: vertex positions and core IDs share one index, and edges refer to
        // that index.
        supports.ApplyTo(ref _supportVertices, ref _supportEdges, ref _supportIDs);

        List<Tuple<Vector3, Vector3>> supportedOverhangs = [];

        int badID = -1;
        // Materials for all running presets are generated before the edges, so each of them exists
        // even if no edge uses it.
        foreach (SupportStructurePreset p in runningPresets) {
            GenerateMaterialFromStyle(materials, p);
        }

        var edges = _supportEdges;
        foreach (PrintStudioCore.SupportEdge e in edges) {
            int i = e.Index1, j = e.Index2;
            // Edges with a negative end index carry no geometry and are skipped, as are edges
            // whose end presets cannot be resolved.
            if (i < 0 || j < 0) {
                continue;
            }

            // The first index is treated as the upper end, and the material comes from the upper
            // end's preset.
            Vector3 pHigh = _supportVertices[i];
            Vector3 pLow = _supportVertices[j];
            uint iHigh = _supportIDs[i];
            uint iLow = _supportIDs[j];

            SupportStructurePreset? presetHigh = GetPreset(iHigh);
            SupportStructurePreset? presetLow = GetPreset(iLow);
            if (presetHigh is null || presetLow is null) continue;
            int materialID = GenerateMaterialFromStyle(materials, presetHigh);

            switch (e.Type) {
                case PrintStudioCore.SupportEdge.EType.Mesh_Top:
                case PrintStudioCore.SupportEdge.EType.Mesh_Btm:
                    // Tip cones shrink the lower radius in proportion to the real tip length. With
                    // SupportMinD 0.4, preset TotalTipLength 2 and actual length 1, the radius is
                    // 0.5 × 0.4 × 1 / 2 = 0.1.
                    Vector3 d = pLow - pHigh;
                    float actualTotalTipLength = d.Length();
                    float actualMinR = .5f * presetLow.SupportMinD * actualTotalTipLength / presetLow.TotalTipLength;

                    // The last argument is the lower-to-upper radius ratio. With SupportD 1 this
                    // is 0.1 / 0.5 = 0.2. Each tip segment is kept for the coverage check below.
                    cones.Add(new(new(new(pHigh, presetHigh.SupportD * .5f), new(pLow, actualMinR)), materialID, badID, 0, actualMinR / (presetHigh.SupportD * .5f)));
                    supportedOverhangs.Add(new(pLow, pHigh));
                    break;
                case PrintStudioCore.SupportEdge.EType.Ordinary:
                case PrintStudioCore.SupportEdge.EType.Ground:
                case PrintStudioCore.SupportEdge.EType.Crossbar:
                    // Shafts, ground legs and crossbars are cylinders whose end radii come from
                    // each end's own preset.
                    cylinders.Add(new(new(new(pHigh, presetHigh.SupportD * .5f), new(pLow, presetLow.SupportD * .5f)), materialID, badID));
                    break;
            }

            switch (e.Type) {
                case PrintStudioCore.SupportEdge.EType.Ground:
                    // Only ground edges feed SupportLines.
                    dstLs.Add(pLow); dstLs.Add(pHigh);
                    break;
            }

            // A joint sphere is added at the upper end of each edge unless that end lies on the
            // build plate.
            if (pHigh.Z > 0.05f) spheres.Add(new(new(pHigh, presetHigh.SupportD * .5f), materialID, badID));
        }

        // very strange, some overhang points are not properly supported.
        // check tolerance.
        float tolerance = 0.1f;
        // Squared tolerance 0.01 means an overhang within 0.1 of some tip segment counts as
        // supported.
        float tolerance2 = tolerance * tolerance;
        float z = 0.05f;
        foreach (Vector3 p in overhangPos) {
            // filter out unsupported overhang points.
            // if the distance between overhangPos and a line segment is less than some tolerance,
            // the overhang is properly supported.
            bool isSupported = supportedOverhangs.Any(supportedTip => {
                // Projects p onto segment a-b and clamps it to the segment. For a = (0,0,0), b =
                // (0,0,2) and p = (0.05,0,1), t = 1 and c = (0,0,1), giving squared distance
                // 0.0025, so p is supported.
                Vector3 a = supportedTip.Item1;
                Vector3 b = supportedTip.Item2;
                Vector3 ab = b - a;
                float s = ab.Length();
                ab /= s;

                float t = Vector3.Dot(ab, p - a);
                t = Math.Clamp(t, 0f, s);
                Vector3 c = a + t * ab;
                return (c - p).LengthSquared() < tolerance2;
            });
            if (isSupported) continue;

            if (p.Z > z) {
                // Unsupported overhangs above the plate get a vertical glyph from 3 below the
                // point up to the point itself.
                overhangGlyphs.Add((new(p.X, p.Y, p.Z - 3, 1 - .6f), new(p.X, p.Y, p.Z, 1)));
            }
        }
    }
}
