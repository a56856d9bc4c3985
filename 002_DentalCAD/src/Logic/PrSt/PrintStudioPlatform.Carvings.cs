/*
 * Builds the carving renderers for a support request, supplies localized hover text for rendered
 * instances, and keeps the tessellation of the support renderers in step with SupportD. It also
 * centers or packs the platform's items. ComputeCAsync gathers carving instances through
 * AddCarvingAsync, then reuses or creates one renderer per carving kind and stores them in
 * Carvings2. The multi-region SimulatedAnnealing sorts items by area and deals them round-robin
 * into one bin per region. Each bin is solved by the single-region overload, and the results are
 * written back in the caller's original item order.
 */
using Dental.CAD.Logic.PrSt.Anneal;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLibPP;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt;

#pragma warning disable IDE0018 // In-line variable declaration

public partial class PrintStudioPlatform
{
    public int Tessellation
    {
        // The cast truncates, so a SupportD of 0.45 gives 3 + (int)4.5 = 7, and a SupportD of 0
        // gives 3.
        get => 3 + (int)(10f * this.SupportD.Value);
    }

    #region Renderers

    /// <summary>
    /// Records one outline mesh for each distinct SupportPlatform in the instance map. A platform
    /// whose outlines come back empty keeps any entry it already had in PlatformToOutline. The
    /// IGeometryShaderRenderer overload below does the same work.
    /// </summary>
    private void GetPlatformData(IInstancedRenderer r)
    {
        if (r is IContourTraced contoured)
        {
            foreach (var sp in contoured.InstanceMap.Distinct().OfType<SupportPlatform>())
            {
                var outlines = contoured.GetOutlines(sp);
                if (outlines.Any())
                {
                    PlatformToOutline.AddOrReplace(sp, new OutlineMesh(outlines));
                }
            }
        }
    }
    private void GetPlatformData(IGeometryShaderRenderer r)
    {
        if (r is IContourTraced contoured)
        {
            foreach (var sp in contoured.InstanceMap.Distinct().OfType<SupportPlatform>())
            {
                var outlines = contoured.GetOutlines(sp);
                if (outlines.Any())
                {
                    PlatformToOutline.AddOrReplace(sp, new OutlineMesh(outlines));
                }
            }
        }
    }
    public CorelessMeshRenderer MeshBeforeSupports
    {
        // Prefers the summed backup and falls back to the united backup when the summed one is
        // null.
        get => this.SummatedMeshBackup.Value ?? this.UnitedMeshBackup.Value;
    }
    /// <summary>
    /// Returns early when either mesh is missing, which leaves Carvings and Carvings2 untouched.
    /// </summary>
    public async Task ComputeCAsync(List<CarvingPreset> runningPresets, SupportStructuresRequest req)
    {
        var src = this.MeshBeforeSupports;
        var dst = this.UnitedMesh.Value;
        if (src == null)
            return;
        if (dst == null)
            return;
        // Type-1 entries carry a point, a Vector2 and their Carving; type-2 entries carry two
        // points, a float and their Carving.
        List<(Vector3 M, Vector2 D, Carving tag)> carvingType1s = [];
        List<(Vector3 A, Vector3 B, float D, Carving tag)> carvingType2s = [];
        var app = this.Parent.Target;
        // When the request is disabled both lists stay empty, so the carving properties below are
        // set to null.
        if (req.Enabled)
        {
            await this.AddCarvingAsync(carvingType1s, carvingType2s, runningPresets, req);
        }

        List<IInstancedRenderer> newOnes = [];
        List<IGeometryShaderRenderer> newOnes2 = [];

        if (carvingType1s.Any())
        {
            // Reuses the CarvingType1Renderer already held in Carvings2 if there is one, replacing
            // its instances instead of building a new renderer on every run.
            var rc1 = this.Carvings2.Value.OfType<CarvingType1Renderer>().FirstOrDefault() ?? new CarvingType1Renderer(app);
            rc1.SetInstances(carvingType1s.Select(t => (t.M, t.D)));
            // InstanceMap is filled in the same order as SetInstances, so instance i maps back to
            // tag i; InstanceInformation relies on this to name what is under the cursor.
            rc1.InstanceMap = [.. carvingType1s.Select(t => t.tag)];
            rc1.InstanceInformation = this.InstanceInformation;
            newOnes2.Add(rc1);
        }
        if (carvingType2s.Any())
        {
            var rc2 = this.Carvings2.Value.OfType<CarvingType2Renderer>().FirstOrDefault() ?? new CarvingType2Renderer(app);
            rc2.SetInstances(carvingType2s.Select(t => (t.A, t.B, t.D)));
            rc2.InstanceMap = [.. carvingType2s.Select(t => t.tag)];
            rc2.InstanceInformation = this.InstanceInformation;
            newOnes2.Add(rc2);

        }

        if (newOnes.Any())
        {
            foreach (var r in newOnes)
            {
                r.SubtrahendBody = true;
                await r.RefreshToStyle(new Style(true));
            }
            await this.Carvings.SetAsync([.. newOnes]);
        }
        else
        {
            await this.Carvings.SetAsync(null);
        }
        // Each renderer is marked as a subtrahend body and restyled before it is published through
        // Carvings2.
        if (newOnes2.Any())
        {
            foreach (var r in newOnes2)
            {
                r.SubtrahendBody = true;
                await r.RefreshToStyle(new Style(true));
            }
            await this.Carvings2.SetAsync([.. newOnes2]);
        }
        else
        {
            await this.Carvings2.SetAsync(null);
        }
    }
    /// <summary>
    /// Indexes UsedSSPresets by materialID and returns null when the index is past the end. A key
    /// "Indication_&lt;name&gt;_Name" replaces the display name only when the resources contain it.
    /// </summary>
    private string? MaterialInformation(int materialID)
    {
        var ssps = this.Parent.UsedSSPresets;
        if (materialID >= ssps.Count)
            return null;
        var p = ssps[materialID];
        var rname = p.DisplayName.Value;
        var rnameKey = string.Concat("Indication_", rname, "_Name");
        if (Resources.HasString(rnameKey))
            rname = Resources.GetString(rnameKey);
        return Resources.GetString("PrintStudio_Preset_InfoText", rname);
    }
    /// <summary>
    /// Picks the text by runtime type: support platforms and carvings each use their own preset
    /// manager and format key. An unknown preset or any other object yields null.
    /// </summary>
    private string? InstanceInformation(object o)
    {
        if (o is SupportPlatform spp)
        {
            if (SupportPlatformPresetManager.Instance.Get(spp.Preset) is SupportPlatformPreset p)
            {
                var rname = p.DisplayName.Value;
                var rnameKey = string.Concat("Indication_", rname, "_Name");
                if (Resources.HasString(rnameKey))
                    rname = Resources.GetString(rnameKey);
                return Resources.GetString("PrintStudio_SPPreset_InfoText", rname);
            }
            return null;
        }
        if (o is Carving c)
        {
            if (CarvingPresetManager.Instance.Get(c.Preset) is CarvingPreset p)
            {
                var rname = p.DisplayName.Value;
                var rnameKey = string.Concat("Indication_", rname, "_Name");
                if (Resources.HasString(rnameKey))
                    rname = Resources.GetString(rnameKey);
                return Resources.GetString("PrintStudio_CPreset_InfoText", rname);
            }
            return null;
        }
        return null;
    }
    /// <summary>
    /// Returns text only when i equals the value of an indication other than Undefined or Default.
    /// Passing the value of Undefined, or a value with no matching member, yields null.
    /// </summary>
    private string? AttributeInformation(int i)
    {
        var indications = Dental.Utils.Extensions.GetValues<EIndication>();
        foreach (var indication in indications)
        {
            if (indication == EIndication.Undefined)
                continue;
            if (indication == EIndication.Default)
                continue;
            if (i == (int)indication)
            {
                var rname = indication.ToString();
                var rnameKey = string.Concat("Indication_", rname, "_Name");
                if (Resources.HasString(rnameKey))
                    rname = Resources.GetString(rnameKey);
                return Resources.GetString("PrintStudio_Indication_InfoText", rname);
            }
        }
        return null;
    }
    /// <summary>
    /// Gives cones, spheres and cylinders the same tessellation and skips any renderer that is not
    /// present.
    /// </summary>
    private void SetTessellation()
    {
        var ts = this.Tessellation;
        var rc = this.SupportStructuresCones.Value;
        if (rc != null)
            rc.Tessellation = ts;
        var rs = this.SupportStructuresSpheres.Value;
        if (rs != null)
            rs.Tessellation = ts;
        var rk = this.SupportStructuresCylinders.Value;
        if (rk != null)
            rk.Tessellation = ts;
    }
    #endregion
    #region Methods

    /// <summary>
    /// Works only on rectangular platforms. When objects are selected in the 3D view, only items
    /// whose MeshRenderer is selected are centered; otherwise all items are.
    /// </summary>
    public void CenterLayout()
    {
        if (!this.Rectangular.Value)
            return;
        var bb = this.GetPlatformBoundingBox();
        var pis = this.Items.ToArray();
        var app = App.Current.D3DMain;
        if (app.SelectedObjects.Any())
        {
            var rs = app.SelectedObjects.ToArray();
            pis = [.. this.Items.Where(pi => rs.Any(r => r == pi.MeshRenderer))];
        }
        Center(pis, bb, i => i.GetBoundingBox(), (pi, shift) =>
        {
            var m0 = pi.MeshRendererPostWorld.Value.Cvt();
            // With System.Numerics row-vector matrices, appending the translation applies the
            // shift after the item's existing transform, that is, in world space.
            var m = m0 *= Matrix4x4.CreateTranslation(shift);
            pi.MeshRendererPostWorld.Set(m.Cvt(), callCallback: true);
            if (pi.MeshRenderer is RendererBase r)
            {
                // The renderer's move matrix is kept equal to the stored post-world matrix, and
                // its pivot is cleared.
                r.CurrentMoveWorld = m;
                r.GlobalPivotPoint = null;
            }
        });
        App.Current.D3DMain.RequestUpdate();
    }

    private static void SimplifyMesh(Vector2[] inVertices, int[] inIndices, int maxLevel, out List<Vector2> outVertices, out List<int> outIndices)
    {
        var bvh = new BVH2D(inVertices, inIndices, maxLevel);
        var ffl = bvh.Flatten();

        outIndices = [];
        // Flatten is taken to list the tree level by level. Skipping the first 2^maxLevel - 1
        // entries and taking the next 2^maxLevel keeps one level only. For maxLevel 3 that is
        // entries 7..14, whose boxes become 4 corners each.
        outVertices = [.. ffl.ToList().GetRange((1 << maxLevel) - 1, 1 << maxLevel).SelectMany(x => x.EnumCorners())];
        // Each box's four corners become two triangles, (i-3, i-2, i) and (i-3, i-1, i), which
        // share the edge from the first corner to the fourth. No vertex is shared between boxes.
        for (int i = 3; i < outVertices.Count; i += 4)
        {
            outIndices.Add(i - 3); outIndices.Add(i - 2); outIndices.Add(i);
            outIndices.Add(i - 3); outIndices.Add(i - 1); outIndices.Add(i);
        }
    }

    /// <summary>
    /// Lays items on a square grid with ceil(sqrt(n)) cells per side. Cells are 1.51 times the
    /// largest width and height of any item's first geometry. With 5 items the grid is 3 by 3, and
    /// item 4 lands at x = 1, y = 1 in cell units.
    /// </summary>
    private static void PrearrangeItems(Item[] items)
    {
        Vector2 maxItemSize = Vector2.Zero;
        foreach (var item in items)
        {
            Vector4 g = item.Geometry[0];
            maxItemSize.X = MathF.Max(maxItemSize.X, g.Width());
            maxItemSize.Y = MathF.Max(maxItemSize.Y, g.Height());
        }
        maxItemSize *= 1.51f;

        var rows = (int)Math.Ceiling(Math.Sqrt(items.Length));
        for (int x = 0; x < rows; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                var i = x * rows + y;
                // The break only leaves the inner loop, but every later index is also past the
                // end, so the remaining outer passes break at once.
                if (i >= items.Length)
                    break;
                var item = items[i];
                item.Translation = new(x * maxItemSize.X, y * maxItemSize.Y);
            }
        }
    }

    /// <summary>
    /// Packs the box as Min.X, Min.Y, Max.X, Max.Y, the layout the region vectors use with Width,
    /// Height and Center.
    /// </summary>
    private static Vector4 BBToVec4(QuickBoundingBox entire)
    {
        return new(entire.Min.XY(), entire.Max.X, entire.Max.Y);
    }

    /// <summary>
    /// Recomputes the nesting plan and reports true at the first item whose current post-world
    /// matrix differs from the planned one. The comparison is exact, so any floating-point
    /// difference counts as a change.
    /// </summary>
    private bool DidTheUserChangeAnyItem(PrintStudioItem[] pis, List<QuickBoundingBox> projFields, float itemD)
    {
        bool thisOneWasChanged = false;
        var nestingPlan = this.SimpleNestingGlobal(pis, projFields, itemD);
        foreach (var pi in pis)
        {
            var preMatrix = pi.MeshRendererPostWorld.Value.Cvt();
            var postMatrix = nestingPlan[pi];
            if (preMatrix != postMatrix)
            {
                thisOneWasChanged = true;
                break;
            }
        }
        return thisOneWasChanged;
    }

    private static (bool fillsExactly, Item[] res) SimulatedAnnealing(Item[] items, List<Vector2> translations, Vector4 region, CancellationToken ct = default)
    {
        // An empty input counts as fitting exactly.
        if (items.Length == 0)
            return (true, []);
        PrearrangeItems(items);

        var state = new State(items);
        SimplePackingFunction packingFunc = new(state, translations, region);
        PackingSolver solver = new(1000000, 3f, 0.001f);

        var initBB = state.UnitedBoundingBox();
        var regBB = region;
        // Moves the prearranged grid so its bounding box is centered on the region before solving.
        state.Translate(regBB.Center() - initBB.Center());

        State res = (State)solver.Solve(packingFunc, ct);
        var resBB = res.UnitedBoundingBox();
        // xD and yD measure overflow past the region. For a 100 by 50 region and a 110 by 40
        // result, xD = 10 * 50 = 500 and yD = 0, so the result does not fit exactly.
        var xD = MathF.Max(resBB.Width() - regBB.Width(), 0) * regBB.Height();
        var yD = MathF.Max(resBB.Height() - regBB.Height(), 0) * regBB.Width();
        bool fillsExactly = xD == 0 && yD == 0;
        // A fitting result is centered on the region; an overflowing one is aligned to the
        // region's lower-left corner, so the excess extends past the far sides.
        if (fillsExactly)
        {
            res.Center();
            res.Translate(regBB.Center());
        }
        else
        {
            var downLeftCorner = res.UnitedBoundingBox().Min();
            res.Translate(regBB.Min() - downLeftCorner);
        }
        return (fillsExactly, res.Items);
    }
    private static (bool fillsExactly, Item[] res) SimulatedAnnealing(Item[] items, List<Vector2> translations, Vector4[] regions, CancellationToken ct = default)
    {
        // Sorts items by the area of their first geometry, largest first, while keeping each
        // item's original index.
        var ixed = items.ToList().Select((x, i) => new Tuple<Item, int>(x, i)).OrderBy(x => -x.Item1.Geometry[0].Area()).ToArray();
        var regionsCount = regions.Length;
        var bins = new List<Item>[regionsCount];
        for (int i = 0; i < regionsCount; i++)
            bins[i] = new List<Item>();
        for (int i = 0; i < items.Length; i++)
        {
            // Round-robin dealing: with 3 regions, sorted positions 0, 3 and 6 go to bin 0, and
            // positions 1 and 4 go to bin 1. Sorted position i sits at index i / 3 inside its bin.
            int regionIndex = i % regionsCount;
            bins[regionIndex].Add(ixed[i].Item1);
        }
        var tasks = bins.Select((ipr, idx) => Task.Run(() => SimulatedAnnealing([.. ipr], translations, regions[idx], ct), ct));
        List<Item[]> resItemsUnrearranged = [];
        var fillsExactly = true;
        foreach (var t in tasks)
        {
            // Each bin is solved in its own Task.Run and awaited in bin order. Wait(ct) throws on
            // cancellation. The combined flag is true only if every bin fits exactly.
            t.Wait(ct);
            fillsExactly &= t.Result.fillsExactly;
            resItemsUnrearranged.Add(t.Result.res);
        }
        Item[] resItems = new Item[items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            var geoIdx = ixed[i].Item2;

            int regionIndex = i % regionsCount;
            // Maps each result back through its original index, assuming the single-region
            // overload returns items in the order it received them.
            resItems[geoIdx] = resItemsUnrearranged[regionIndex][i / regionsCount];
        }
        return (fillsExactly, resItems);
    }
    #endregion
}
#pragma warning restore IDE0018 // In-line variable declaration
