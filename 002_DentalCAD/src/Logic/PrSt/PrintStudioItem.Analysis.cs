/*
 * Runs the support analysis for one print item and handles its interactive connectors.
 * PerformAnalysisCoreAsync gets the mesh renderer through GetOrCreateRendererAsync. In the molding
 * process it asks PrintStudioTasks for a code per vertex, stores the flagged vertex indices in
 * _overhang and _airBubbles, and publishes arrow glyph renderers and the two detection flags.
 * RefreshToStyleAsync applies visibility styles to the mesh, the arrow glyphs and the connectors.
 * ItemPointReaction turns a left click on the mesh in multi-teeth connector mode into a new
 * connector point and axis point, appended at index NumConnectors after an undo backup.
 */
using Dental.CAD.Logic;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using File = System.IO.File;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked, Dental.Utils.Core.IAsyncDisposable, IPropertyChanged
{
    async Task PerformAnalysisCoreAsync(Vector3 printDir, float printAngle, Vector3 upDir, float minD, bool applySettings, bool rare)
    {
        // When Rectangular is on, no detection runs, res stays null, and the finally block clears
        // both arrow renderers.
        bool isMoldingProcess = !PrintStudioCore.Instance.Rectangular.Value;

        // The index lists are cleared before the renderer check, so a missing renderer leaves them
        // empty while the arrows and flags keep their old values.
        _overhang.Clear();
        _airBubbles.Clear();
        var arrows1 = new List<(Vector4 Pt1, Vector4 Pt2)>();
        var arrows2 = new List<(Vector4 Pt1, Vector4 Pt2)>();

        var target = App.Current.D3DMain;
        var r = await GetOrCreateRendererAsync();
        if (r == null) return;
        UpdateDataPaths();
        // The restyle is skipped when the renderer is already set to LODLow_Mesh.
        if (r.CurrentToolObject != eToolObject.LODLow_Mesh)
        {
            // we use 'CurrentToolObject' for all kinds of styles (besides visibility), including us
            r.CurrentToolObject = eToolObject.LODLow_Mesh;
            await r.RefreshToStyle(new Style(true), true); // style + RefreshToStyle, highlighting can be kept (only CurrentToolObject changed)
            r.HighlightLoops = OpenBoundariesEx.Value.ToArray();
        }
        try
        {
            // calculation
            var world = Dental.VisLibPP.Extensions.Cvt(MeshRendererWorld.Value);
            var postWorld = Dental.VisLibPP.Extensions.Cvt(MeshRendererPostWorld.Value);
            // The combined matrix maps mesh space to world, so its inverse brings upDir into the
            // space of the vertex positions read below.
            var m = world * postWorld; // 'RendererBase' (typ)
            var invM = m.InvertM(); // always rigid
            var trUpDir = Vector3.TransformNormal(upDir, invM); // world->MESH space
            // Multi-teeth items pass all connector points, or a single zero point if none exist;
            // single items pass their one connector point.
            var connectorPoints = MultiTeeth.Value ? (ConnectorPoints.Value is { Length: > 0 } x1 ? x1 : [Vector3.Zero]) : ([ConnectorPoint.ValueOrDefault]);
            var res = isMoldingProcess ? await PrintStudioTasks.DetectOverhangsAndAirBubbleTrapsAsync(MeshHandle.Value, trUpDir, connectorPoints, 1.5f) : null; // FileMgr thread (direct)
            // This runs before the null check on res, so transforms and connectors are updated
            // even when no analysis was done.
            if (applySettings)
            {
                // retransform
                r.World = world; // a mass update anyway (omit updating ".Data")
                r.CurrentMoveWorld = postWorld;
                await UpdateConnectorAsync(); // can run without analysis
            }
            if (res == null)
            {
                // Returning here still runs the finally block: the empty arrow lists reset both
                // glyph slots and the flags are recomputed.
                return;
            }

            var vs = r.ExtVertices;
            var n = r.NumVertices;
            float
                offMesh = 1,
                offNormal = offMesh + 2.5f;
            trUpDir = trUpDir.PatchedNormalize();
            // res is read by vertex index, with one code for each renderer vertex.
            for (var it = 0; it < n; it++)
            {
                // Bit 1 marks an overhang, bit 2 an air-bubble trap, and bit 4 the vertex that
                // gets the arrow.
                var code = res[it];
                bool ptOverhang = (code & 1) != 0,
                    ptAirBubble = (code & 2) != 0,
                    center = (code & 4) != 0;
                var pt = vs[it].Position;
                // Only vertices with bit 4 get an arrow, but every flagged vertex is added to the
                // index lists.
                if (center)
                {
                    // The arrow spans 3.5 to 1 unit below the vertex along the up direction, e.g.
                    // vertex (0,0,10) with up (0,0,1) gives pt1 (0,0,6.5) and pt2 (0,0,9).
                    var pt1 = pt - trUpDir * offNormal;
                    var pt2 = pt - trUpDir * offMesh;
                    if (ptOverhang)
                    {
                        // The w component carries the glyph type on the first point and 0 on the
                        // second.
                        arrows1.Add((new Vector4(pt1.X, pt1.Y, pt1.Z, .666f/*type overhang*/), new Vector4(pt2.X, pt2.Y, pt2.Z, .0f)));
                    }
                    if (ptAirBubble)
                    {
                        arrows2.Add((new Vector4(pt1.X, pt1.Y, pt1.Z, .666f/*type (.7) airb*/), new Vector4(pt2.X, pt2.Y, pt2.Z, .0f)));
                    }
                }
                if (ptOverhang)
                {
                    _overhang.Add(it);
                }
                if (ptAirBubble)
                {
                    _airBubbles.Add(it);
                }
            }
        }
        finally
        {
            // Building the glyphs in finally keeps them matched to this run, even after the early
            // return above.
            if (arrows1.Any())
            {
                // The glyphs are attached to the mesh renderer through MoveWith and start with the
                // mesh's current visibility.
                var arrows = new GlyphsRenderer(target) { CurrentToolObject = eToolObject.VoxelShellPoints, MoveWith = r, IsDecoration = true, Readonly = true, FlatOnly = true };
                arrows.SetInstances(arrows1);
                await arrows.RefreshToStyle(new Style(r.IsVisible), false);
                await _arrows1.SetAsync(arrows); // to be destroyed
            }
            else
            {
                await _arrows1.SetAsync(null); // to be destroyed
            }
            if (arrows2.Any())
            {
                var arrows = new GlyphsRenderer(target) { CurrentToolObject = eToolObject.VoxelShellSource, MoveWith = r, IsDecoration = true, Readonly = true, FlatOnly = true };
                arrows.SetInstances(arrows2);
                await arrows.RefreshToStyle(new Style(r.IsVisible), false);
                await _arrows2.SetAsync(arrows); // to be destroyed
            }
            else
            {
                await _arrows2.SetAsync(null); // to be destroyed
            }

            UpdateRenderer(rare);
            // Without the molding process, overhangs are always reported as detected.
            OverhangsDetected.Set(_overhang.Any() || !isMoldingProcess, false);
            AirBubblesDetected.Set(_airBubbles.Any(), false);
        }
    }

    // ---

    public async Task<RendererBase> GetOrCreateRendererAsync()
    {
        // A cached renderer is returned first; a null handle yields null; otherwise the target
        // fetches the object.
        var r = MeshRenderer;
        if (r != null) return r;
        var handle = MeshHandle.Value;
        if (handle.IsNull()) return null;
        var target = PrintStudioCore.Instance.Target;
        return await target.FetchObjectAsync(handle);
    }

    // ! final call
    public async Task RefreshToStyleAsync(bool visible)
    {
        var core = PrintStudioCore.Instance;
        var r = MeshRenderer;
        if (r == null) return; // see '.Checked'
        await r.RefreshToStyle(core.GetItemStyle(visible), true); // hide and show (not per-Z and color stuff)
        // The arrow glyphs get the base style rather than the item style.
        GlyphsRenderer a1 = _arrows1.Value, a2 = _arrows2.Value;
        if (a1 != null)
        {
            await a1.RefreshToStyle(PrintStudioCore.GetBaseStyle(visible), true);
        }
        if (a2 != null)
        {
            await a2.RefreshToStyle(PrintStudioCore.GetBaseStyle(visible), true);
        }

        // connectors
        if (ConnectorPoint.Value is { } cp1 && AxisPoint.Value is { } ap1)
        {
            await SetConnectorStateAsync(cp1, ap1, PlungerPoint.Value, r, OwnerPlu.Value, -1, _connector.Value, visible);
        }
        // each
        for (int i = 0; i < NumConnectors; i++)
        {
            // we know they are all 'Connectors', no more possible
            if (ConnectorPoints.Value?.ElementAtOrNullS(i) is not { } cp2) continue;
            if (AxisPoints.Value?.ElementAtOrNullS(i) is not { } ap2) continue;
            // The plunger point may be null; the entry is skipped only when the connector point,
            // axis point or plunger is missing.
            var pp = PlungersPoints.Value?.ElementAtOrNullN(i);
            if (GetConnector2Plunger(i) is { } plu)
            {
                await SetConnectorStateAsync(cp2, ap2, pp, r, plu, i, _connectors.Value?.ElementAtOrNullC(i), visible);
            }
        }
    }

    // core
    Task<bool> ItemPointReaction(InteractionSource start, InteractionSource end, bool captured, bool released)
    {
        // Each guard returns false, meaning the interaction was not handled.
        if (!captured) return Task.FromResult(false);

        if (start.ActiveRenderer is not { } r) return Task.FromResult(false);

        var multi = MultiTeeth.Value;
        if (!multi) return Task.FromResult(false); // do not even continue (should not happen actually)

        var target = App.Current.D3DMain;
        if (target.Constraints.Value != D3DApp.EConstraints.TooltipOrContextConnector || !start.IsLeftMouseButtonClicked) return Task.FromResult(false);

        // single hits enough
        var r2 = MeshRenderer;
        // Only this item's mesh is hit-tested.
        target.HitTestOnGPU(end, new[] { r2 });
        var hits = r2.GetHits();
        if (!hits.Any()) return Task.FromResult(false);

        // hits
        PrintStudioCore.Instance.UndoRedo4.BackupData(new[] { this }, Resources.GetString("UndoRedo_Item_AddConnector", SourceName));
        var nearest = hits[0];
        // The hit with the smallest visible-world Z wins, e.g. Z values 5 and 2 choose the hit at
        // 2.
        foreach (var hit in hits)
        {
            if (nearest.PointInVisibleWorldSpace.Z > hit.PointInVisibleWorldSpace.Z)
            {
                nearest = hit;
            }
        }
        var pt = nearest.PointObjectSpace; // 'Plunger.CoreCSOrigin' base space
        var m = r2.VisibleWorld; // this time
        var mI = m.InvertM(); // always rigid
        // The object-space hit is moved to world space so it can be compared with plunger origins.
        Vector3 pt2 = Vector3.Transform(pt, m), trN;
        var plungers = OwnerPla.Value.Plungers;
        var nearestPlu = plungers.FirstOrDefault();
        var nearestO = nearestPlu?.CoreCSOrigin ?? Vector3.Zero;
        // The plunger is chosen by XY distance only, and ties keep the earlier one; e.g. a hit at
        // (10,0) against origins (0,0) and (8,1) gives 100 and 5, so the second plunger wins.
        foreach (var plunger in plungers)
        {
            var orig = plunger?.CoreCSOrigin ?? Vector3.Zero;
            if ((pt2 - nearestO).XY().LengthSquared() <= (pt2 - orig).XY().LengthSquared()) continue; // closest to hit (as the plunger it should attach to)
            nearestPlu = plunger;
            nearestO = orig;
        }
        trN = nearestO - pt2;
        // The direction toward the plunger is converted back to object space to match pt.
        trN = Vector3.TransformNormal(trN, mI).PatchedNormalize();
        // The axis point lies 10 units from the hit, on the side away from the plunger.
        var pt3 = pt - trN * 10;

        // also init groups
        var nc = NumConnectors;
        var cPt = ConnectorPoints.Value;
        // The array is grown so index nc can be written, and the new point follows the existing
        // ones.
        Dental.Utils.Extensions.EnsureCapacity(ref cPt, nc + 1);
        cPt[nc] = pt;
        ConnectorPoints.Set(cPt, false);
        // The XML form is regenerated so it stays in step with the point array.
        ConnectorPointsXML.Set(PointRenderer.GenerateXML(cPt, -1, "MultipleConnectorPoints", "MultipleConnectorPoints").ToString(), false);
        var aPt = AxisPoints.Value;
        Dental.Utils.Extensions.EnsureCapacity(ref aPt, nc + 1);
        aPt[nc] = pt3;
        AxisPoints.Set(aPt, false);
        var plPt = PlungersPoints.Value;
        if (plPt is { })
        {
            Dental.Utils.Extensions.EnsureCapacity(ref plPt, nc + 1);
            // A null plunger slot is appended only when a plunger array already exists.
            plPt[nc] = null;
            PlungersPoints.Set(plPt, false);
        }

        // postprocess
        SetPivotPoint();
        // The pivot is updated before the connectors are rebuilt, and the rebuild task is returned
        // as the reaction result.
        return UpdateConnectorAsync();
    }
}
