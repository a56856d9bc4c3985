/*
 * Builds, initializes and caches renderers for tool objects and dental objects, and keeps the
 * point-to-region and point-to-line mappings. Tool renderers come from GetToolRendererForAsync,
 * which first asks the app for a cached renderer and otherwise runs the matching delegate from
 * RendererInitializers, then tags and styles the result. Dental renderers come from
 * GetDentalRendererForAsync: a renderer already in the app gets its data updated, while a new one
 * is chosen by a switch over known objects and then by object flags, styled, registered and given
 * a data path from StateMachine. AddMapping and CheckMapping share MapPoint2Line with the fixed
 * MapPoint2Region, and MappingUpdated is raised when the line map changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using static Dental.VisLib.Application3D.D3DAppExtensions;

namespace Dental.VisLib.Renderer;

/// <summary>
/// Has only static members, so the mappings and the MappingUpdated event are shared by every caller
/// in the process.
/// </summary>
public class RendererFactory
{
    /// <summary>
    /// Each delegate receives the app and the reference dental object and returns the initialized
    /// renderer, or null. A tool missing from this table makes GetToolRendererForAsync return null.
    /// The two arrow tools and the two attachment planes all build the same vertical
    /// RectanglePlaneRenderer. The commissura entry ignores the reference object.
    /// </summary>
    private static readonly Dictionary<eToolObject, Func<D3DApp, eDentalObject, Task<RendererBase>>>
        RendererInitializers = new()
        {
            { eToolObject.oket, (d3DApp, refDentalObj) => InitRendererAsync(new OKETRenderer(0, refDentalObj, d3DApp)) },
            {
                eToolObject.oket_occlusal_plane,
                (d3DApp, refDentalObj) => InitRendererAsync(new OketOcclusionalPlaneRenderer(0, refDentalObj, d3DApp))
            },
            {
                eToolObject.correction_area_plane,
                (d3DApp, refDentalObj) => InitRendererAsync(new FinalCorrectionAreaPlaneRenderer(0, refDentalObj,
                    d3DApp))
            },
            {
                eToolObject.left_teeth_master_select,
                (d3DApp, refDentalObj) => InitRendererAsync(new SolbeNorelectToolRenderer(
                    eDentalObject.left_teeth_master_select, refDentalObj, d3DApp))
            },
            {
                eToolObject.right_teeth_master_select,
                (d3DApp, refDentalObj) => InitRendererAsync(new SolbeNorelectToolRenderer(
                    eDentalObject.right_teeth_master_select, refDentalObj, d3DApp))
            },
            {
                eToolObject.undercuts_arrow_renderer,
                (d3DApp, refDentalObj) => InitRendererWithStyleAsync(
                    new UndercutsArrowRenderer(0, refDentalObj, d3DApp), Style.OnlyGrabbable)
            },
            { eToolObject.sagittal_plane, InitSagittalPlaneRendererAsync },
            {
                eToolObject.free_forming_plane,
                (d3DApp, refDentalObj) => InitRendererAsync(new FreeFormingPlaneRenderer(0, refDentalObj, d3DApp))
            },
            {
                eToolObject.commissura,
                (d3DApp, _) => InitRendererAsync(new CoordinateAxisXZYRenderer(d3DApp))
            },
            {
                eToolObject.left_arrow_renderer,
                (d3DApp, refDentalObj) => InitRendererAsync(new RectanglePlaneRenderer(0, refDentalObj, d3DApp,
                    RectanglePlaneRenderer.EOrientation.Vertical))
            },
            {
                eToolObject.right_arrow_renderer,
                (d3DApp, refDentalObj) => InitRendererAsync(new RectanglePlaneRenderer(0, refDentalObj, d3DApp,
                    RectanglePlaneRenderer.EOrientation.Vertical))
            },
            {
                eToolObject.attachment_tool_plane,
                (d3DApp, refDentalObj) => InitRendererAsync(new RectanglePlaneRenderer(0, refDentalObj, d3DApp,
                    RectanglePlaneRenderer.EOrientation.Vertical))
            },
            {
                eToolObject.attachment_auto_plane,
                (d3DApp, refDentalObj) => InitRendererAsync(new RectanglePlaneRenderer(0, refDentalObj, d3DApp,
                    RectanglePlaneRenderer.EOrientation.Vertical))
            }
        };


    /// <summary>
    /// Wraps RendererBase.InitRendererAsync so the plain table entries match the delegate shape of
    /// the styled and sagittal initializers, and passes on its result unchanged, null included.
    /// </summary>
    private static async Task<RendererBase> InitRendererAsync(RendererBase renderer)
        => await RendererBase.InitRendererAsync(renderer);


    /// <summary>
    /// Decorates the InitRendererAsync method with style refresh.
    /// </summary>
    private static async Task<RendererBase> InitRendererWithStyleAsync(RendererBase renderer, Style style)
    {
        var initializedRenderer = await RendererBase.InitRendererAsync(renderer);
        // A null result means initialization produced no renderer, so the style step is skipped
        // and null is passed up.
        if (initializedRenderer is null)
            return null;

        await initializedRenderer.RefreshToStyle(style, false);

        return initializedRenderer;
    }

    /// <summary>
    /// Builds a vertical rectangle plane from the origin and Vector3.UnitY, then sizes it to a box
    /// made from the upper and lower red meshes when those renderers exist.
    /// </summary>
    private static async Task<RendererBase> InitSagittalPlaneRendererAsync(
        D3DApp d3DApp, eDentalObject refDentalObj)
    {
        var renderer = new RectanglePlaneRenderer(0, refDentalObj, d3DApp, RectanglePlaneRenderer.EOrientation.Vertical);

        // The local is replaced with the initialized instance. A null result ends here before any
        // plane or box is set.
        renderer = await RendererBase.InitRendererAsync(renderer);
        if (renderer is null)
            return null;

        renderer.SetPlane(new Vector3(0, 0, 0).ToPlane(Vector3.UnitY));

        // qbb stays a default box unless an upper mesh is found. bbLower stays a default box when
        // there is no lower mesh.
        var qbb = new QuickBoundingBox();
        QuickBoundingBox? bbUpper = null;
        var bbLower = new QuickBoundingBox();
        var meshRenderer = d3DApp.GetRenderer<DentalMeshRenderer>(eDentalObject.mesh_red_upper);

        if (meshRenderer != null)
            bbUpper = meshRenderer.OrientedBoundingBox;

        meshRenderer = d3DApp.GetRenderer<DentalMeshRenderer>(eDentalObject.mesh_red_lower);
        if (meshRenderer != null)
            bbLower = meshRenderer.OrientedBoundingBox;

        // Only the upper mesh decides whether the boxes are combined. With only a lower mesh the
        // plane still gets the default box. With only an upper mesh, the upper box is combined
        // with a default lower box.
        if (bbUpper is not null)
            qbb = new QuickBoundingBox(bbUpper.Value, bbLower);

        await renderer.SetBBAsync(qbb);

        return renderer;
    }

    /// <summary>
    /// Returns a tool renderer for the pair of tool object and reference object, either from the
    /// app cache or newly built. Returns null when the tool has no initializer or its initializer
    /// fails.
    /// </summary>
    internal static async Task<RendererBase> GetToolRendererForAsync(D3DApp d3DApp, eToolObject currentObj,
        eDentalObject refDentalObj)
    {
        // The cache query runs first, so repeat calls for the same pair reuse the cached renderer
        // and skip all setup below, including the style refresh.
        var cache = await d3DApp.QueryToolObjectRendererAsync(currentObj, refDentalObj);
        if (cache != null)
            return cache;

        // Tools without a table entry return null instead of throwing.
        if (!RendererInitializers.TryGetValue(currentObj, out var renderer))
            return null;

        var initializedRenderer = await renderer(d3DApp, refDentalObj);
        if (initializedRenderer is null)
            return null;

        // The two arrow tools and the two attachment planes are not added to TList. Every other
        // tool renderer is added under its tool object. The Add call below is the body of this if.
        if (currentObj != eToolObject.left_arrow_renderer &&
            currentObj != eToolObject.right_arrow_renderer &&
            currentObj != eToolObject.attachment_tool_plane &&
            currentObj != eToolObject.attachment_auto_plane)

            d3DApp.TList.Add(currentObj, initializedRenderer);

        // Each tool renderer, including those not added to TList, is tagged with the tool that
        // created it before the null-style refresh.
        initializedRenderer.CurrentToolObject = currentObj;
        await initializedRenderer.RefreshToStyle(null, false);

        return initializedRenderer;
    }


    /// <summary>
    /// Map containing point to region relationships.
    /// </summary>
    private static readonly IReadOnlyDictionary<eDentalObject, eDentalObject> MapPoint2Region =
        new Dictionary<eDentalObject, eDentalObject>
        {
            { eDentalObject.point_e, eDentalObject.region_aee_r },
            { eDentalObject.point_a, eDentalObject.region_aae_r },
            { eDentalObject.point_c, eDentalObject.region_aae_c },
            { eDentalObject.point_g, eDentalObject.region_aae_g },
            { eDentalObject.point_f, eDentalObject.region_aee_f }
        };

    /// <summary>
    /// Thread-safe map containing point to line relationships.
    /// </summary>
    private static readonly ConcurrentDictionary<eDentalObject, eDentalObject> MapPoint2Line = new();

    /// <summary>
    /// Removes the mappings from points to lines.
    /// </summary>
    public static void RemoveMappings()
    {
        // Clearing does not raise MappingUpdated, so listeners are not notified of this change.
        MapPoint2Line.Clear();
    }

    /// <summary>
    /// Adds a mapping of a point to a line or removes a mapping.
    /// </summary>
    /// <param name="p">The point eDentalObject.</param>
    /// <param name="l">The line eDentalObject to map to, or null to remove the mapping.</param>
    public static void AddMapping(eDentalObject p, eDentalObject l)
    {
        // A key without the group_point flag is ignored without an error or an event.
        if (!p.HasFlag(eDentalObject.group_point))
            return;

        bool isMappingChanged;
        // A null line removes the mapping. It counts as a change only if the point had a mapping
        // to remove.
        if (l.IsNull())
            isMappingChanged = MapPoint2Line.TryRemove(p, out _);
        else
        {
            // A value without the group_line flag is ignored, and any existing mapping of the
            // point stays.
            if (!l.HasFlag(eDentalObject.group_line))
                return;

            // oldValue stays null_object when AddOrUpdate inserts a new key. Because l is not null
            // here, a first mapping always counts as a change.
            var oldValue = eDentalObject.null_object;
            // The update lambda records the value being replaced so the result can be compared
            // with the new line.
            MapPoint2Line.AddOrUpdate(p, l, (_, previousValue) =>
            {
                oldValue = previousValue;
                return l;
            });

            // Mapping a point to line X twice: the second call finds oldValue equal to X, so no
            // event is raised.
            isMappingChanged = l != oldValue;
        }

        // The sender is null because the event is static.
        if (isMappingChanged)
            MappingUpdated?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Checks the mapping of a point to either a region or a line.
    /// </summary>
    public static eDentalObject CheckMapping(eDentalObject p)
    {
        // A point resolves to its fixed region first. The five points in MapPoint2Region therefore
        // return their region even when they also have a line mapping.
        if (p.HasFlag(eDentalObject.group_point))
        {
            if (MapPoint2Region.ContainsKey(p))
                return MapPoint2Region[p];

            // Any other point returns its mapped line, or null_object when it has none.
            return MapPoint2Line.TryGetValue(p, out var valueOfKey)
                ? valueOfKey
                : eDentalObject.null_object;
        }

        // Objects that are neither points nor regions always map to null_object.
        if (!p.HasFlag(eDentalObject.group_region))
            return eDentalObject.null_object;

        // Reverse lookup from region to point. If no point maps to the region, key stays
        // null_object and is then looked up as it is.
        var key = eDentalObject.null_object;
        foreach (var pair in MapPoint2Region)
            if (pair.Value == p)
                key = pair.Key;

        // A known region resolves through its point to that point's line. For example,
        // region_aae_r resolves through point_a to point_a's line, or to null_object when point_a
        // has no line.
        return MapPoint2Line.TryGetValue(key, out var value)
            ? value
            : eDentalObject.null_object;
    }

    /// <summary>
    /// Raised only by AddMapping, and only when the point-to-line map actually changed.
    /// </summary>
    public static event EventHandler MappingUpdated;

    /// <summary>
    /// Returns the renderer for a dental object. A renderer already in the app is updated and
    /// returned. Otherwise a new one is built, styled, registered and given a data path. Returns
    /// null when no renderer can be built.
    /// </summary>
    public static async Task<RendererBase> GetDentalRendererForAsync(D3DApp d3DApp, eDentalObject o,
        eDentalObject refO = eDentalObject.Null)
    {
        var renderer = d3DApp.GetRenderer<RendererBase>(o);

        // The existing-renderer path returns the result of UpdateRendererDataAsync and skips the
        // style refresh, registration and data path below.
        if (renderer != null)
            return await d3DApp.UpdateRendererDataAsync(o);

        RendererBase rc = null;
        // Only the five points in MapPoint2Region get a region id here. All five appear in the
        // point case list below.
        var regionId = MapPoint2Region.ContainsKey(o) ? MapPoint2Region[o] : eDentalObject.null_object;
        // Stays null unless a case sets it. A null style is still passed to RefreshToStyle.
        Style codeStyle = null;
        switch (o)
        {
            // Every listed point gets an undeleteable sphere. Points with a region id get the
            // region-aware renderer instead.
            case eDentalObject.point_center_01:
            case eDentalObject.point_upper_02:
            case eDentalObject.point_upper_10:
            case eDentalObject.point_e:
            case eDentalObject.point_lower_02:
            case eDentalObject.point_lower_09:
            case eDentalObject.point_lower_10:
            case eDentalObject.point_lower_17:
            case eDentalObject.point_left_01:

            case eDentalObject.point_upper_left_03:
            case eDentalObject.point_upper_left_04:
            case eDentalObject.point_upper_left_06:
            case eDentalObject.point_a:
            case eDentalObject.point_upper_left_09:
            case eDentalObject.point_upper_left_10:
            case eDentalObject.point_upper_left_12:
            case eDentalObject.point_upper_left_16:
            case eDentalObject.point_upper_left_17:

            case eDentalObject.point_lower_left_03:
            case eDentalObject.point_lower_left_04:
            case eDentalObject.point_lower_left_05:
            case eDentalObject.point_g:
            case eDentalObject.point_lower_left_10:
            case eDentalObject.point_lower_left_11:
            case eDentalObject.point_lower_left_14:
            case eDentalObject.point_lower_left_15:
            case eDentalObject.point_right_01:

            case eDentalObject.point_upper_right_03:
            case eDentalObject.point_upper_right_04:
            case eDentalObject.point_upper_right_06:
            case eDentalObject.point_c:
            case eDentalObject.point_upper_right_11:
            case eDentalObject.point_upper_right_12:
            case eDentalObject.point_upper_right_14:
            case eDentalObject.point_upper_right_18:
            case eDentalObject.point_upper_right_19:

            case eDentalObject.point_lower_right_03:
            case eDentalObject.point_lower_right_04:
            case eDentalObject.point_lower_right_05:
            case eDentalObject.point_f:
            case eDentalObject.point_lower_right_10:
            case eDentalObject.point_lower_right_11:
            case eDentalObject.point_lower_right_14:
            case eDentalObject.point_lower_right_15:
            {
                if (regionId.IsNull())
                    rc = await RendererBase.InitRendererAsync(
                        new DentalPointRenderer(o, refO, d3DApp, SphereRenderer.EType.Undeleteable));
                else
                    rc = await RendererBase.InitRendererAsync(
                        new DentalPointRegionRenderer(o, refO, d3DApp, SphereRenderer.EType.Undeleteable, regionId,
                            true));

                // Only these three points are grabbable. All other listed points get a style with
                // CanGrab false and a null opacity.
                var canGrab = o == eDentalObject.point_upper_left_16 ||
                              o == eDentalObject.point_upper_right_18 ||
                              o == eDentalObject.point_e;
                codeStyle = new Style { Opacity = null, CanGrab = canGrab };

                // lower_left_15 follows position changes of lower_left_04 only if 04's renderer
                // already exists when 15 is created. The lambda reads rc when it runs, and the
                // as-cast yields null, so no call is made, when rc is not a DentalPointRenderer.
                if (o == eDentalObject.point_lower_left_15)
                    d3DApp.GetRenderer<DentalPointRenderer>(eDentalObject.point_lower_left_04)?.PositionChangedAsync
                        .Add(v => (rc as DentalPointRenderer)?.GrabSphereChangedAsync(v));

                if (o == eDentalObject.point_lower_right_15)
                    d3DApp.GetRenderer<DentalPointRenderer>(eDentalObject.point_lower_right_04)?.PositionChangedAsync
                        .Add(v => (rc as DentalPointRenderer)?.GrabSphereChangedAsync(v));

                break;
            }
            // All these mesh objects share the plain DentalMeshRenderer with no extra setup.
            case eDentalObject.mesh_04:
            case eDentalObject.mesh_red_upper:
            case eDentalObject.mesh_temp_upper:
            case eDentalObject.jaw_model_upper:
            case eDentalObject.mesh_leading_edge_upper:
            case eDentalObject.mesh_upper_15:
            case eDentalObject.mesh_upper_24:
            case eDentalObject.mesh_red_lower:
            case eDentalObject.mesh_temp_lower:
            case eDentalObject.jaw_model_lower:
            case eDentalObject.mesh_leading_edge_lower:
            case eDentalObject.mesh_lower_15:
            case eDentalObject.mesh_lower_24:
            case eDentalObject.mesh_upper_25:
            case eDentalObject.mesh_lower_25:
            {
                var mesh = await RendererBase.InitRendererAsync(
                    new DentalMeshRenderer(o, refO, d3DApp));
                rc = mesh;
                break;
            }
            case eDentalObject.tex_mesh_red_upper:
            {
                var texMesh = await RendererBase.InitRendererAsync(
                    new TexDentalMeshRenderer(o, refO, d3DApp));
                rc = texMesh;
                break;
            }
            case eDentalObject.mesh_leading_edge_gum_and_teeth_upper:
            case eDentalObject.mesh_leading_edge_gum_and_teeth_lower:
            {
                var gumAndTeeth = await RendererBase.InitRendererAsync(
                    new DentalGumAndTeethRenderer(o, refO, d3DApp));
                rc = gumAndTeeth;
                break;
            }
            case eDentalObject.plane_raphe_median_upper:
            case eDentalObject.plane_raphe_median_lower:
            {
                var raphePlane = await RendererBase.InitRendererAsync(
                    new RapheMedianPlaneRenderer(o, refO, d3DApp));
                rc = raphePlane;
                break;
            }
            // The oket dental object builds the same renderer type as the oket tool entry and sets
            // its tool object, but it passes refO and goes through registration here instead of
            // TList.
            case eDentalObject.oket:
            {
                var oket = await RendererBase.InitRendererAsync(new OKETRenderer(0, refO, d3DApp)
                    { CurrentToolObject = eToolObject.oket });
                rc = oket;
                break;
            }
            case eDentalObject.plane_correction_area_upper_left:
            case eDentalObject.plane_correction_area_upper_left_1:
            case eDentalObject.plane_correction_area_upper_left_2:
            case eDentalObject.plane_correction_area_lower_left:
            case eDentalObject.plane_correction_area_blocking_dummy_lower_left:
            case eDentalObject.plane_correction_area_lower_left_1:
            case eDentalObject.plane_correction_area_lower_left_2:
            case eDentalObject.plane_correction_area_upper_right:
            case eDentalObject.plane_correction_area_upper_right_1:
            case eDentalObject.plane_correction_area_upper_right_2:
            case eDentalObject.plane_correction_area_lower_right:
            case eDentalObject.plane_correction_area_blocking_dummy_lower_right:
            case eDentalObject.plane_correction_area_lower_right_1:
            case eDentalObject.plane_correction_area_lower_right_2:
            {
                codeStyle = Style.OnlyGrabbable;
                rc = await RendererBase.InitRendererAsync(new CorrectionAreaPlaneRenderer(o, refO, d3DApp));
                // A failed initialization breaks out with rc null, so the flag-based fallback
                // below may still build a different renderer for this object.
                if (rc is null)
                    break;

                // The upper box points span x from -80 to 20, y from -30 to 30 and z from 0 to 30.
                // The lower box mirrors z to the range -30 to 0.
                Vector3[] corners;
                if (o.IsUpper())
                    corners =
                    [
                        new Vector3(20, 0, 0),
                        new Vector3(-80, 0, 0),
                        new Vector3(0, 30, 0),
                        new Vector3(0, -30, 0),
                        new Vector3(0, 0, 30)
                    ];

                else
                    corners =
                    [
                        new Vector3(20, 0, 0),
                        new Vector3(-80, 0, 0),
                        new Vector3(0, 30, 0),
                        new Vector3(0, -30, 0),
                        new Vector3(0, 0, -30)
                    ];

                // The cast holds because rc was just built as a CorrectionAreaPlaneRenderer and
                // checked for null.
                var bb = new QuickBoundingBox(corners);
                await ((CorrectionAreaPlaneRenderer)rc).SetBBAsync(bb);
                break;
            }

            case eDentalObject.m_plane_lab_upper:
            case eDentalObject.m_plane_lab_lower:
            case eDentalObject.plane_mask_box_lower:
            {
                codeStyle = Style.OnlyGrabbable;

                rc = await RendererBase.InitRendererAsync(
                    new LabialSurfacesLimitPlaneRenderer(o, refO, d3DApp));
                if (rc is null)
                    break;

                // These limit planes use a narrower x span, -30 to 30, than the correction areas.
                // z again depends on whether the object is upper or lower.
                Vector3[] corners;
                if (o.IsUpper())
                    corners =
                    [
                        new Vector3(30, 0, 0),
                        new Vector3(-30, 0, 0),
                        new Vector3(0, 30, 0),
                        new Vector3(0, -30, 0),
                        new Vector3(0, 0, 30)
                    ];

                else
                    corners =
                    [
                        new Vector3(30, 0, 0),
                        new Vector3(-30, 0, 0),
                        new Vector3(0, 30, 0),
                        new Vector3(0, -30, 0),
                        new Vector3(0, 0, -30)
                    ];

                var bb = new QuickBoundingBox(corners);
                await ((LabialSurfacesLimitPlaneRenderer)rc).SetBBAsync(bb);
                break;
            }
            // Each plane is centred midway between the 04 and 15 lower points on its side and
            // follows later moves of the 04 point.
            case eDentalObject.plane_mesial:
            case eDentalObject.plane_distal:
            {
                var plane = await RendererBase.InitRendererAsync(
                    new RectanglePlaneByPointRenderer(o, refO, d3DApp));
                rc = plane;
                if (rc is not null)
                {
                    DentalPointRenderer point;
                    Vector3[] points;
                    if (o.IsLeft())
                    {
                        points = await Tools.GetPoints([eDentalObject.point_lower_left_04,
                            eDentalObject.point_lower_left_15]);
                        point = d3DApp.GetRenderer<DentalPointRenderer>(eDentalObject.point_lower_left_04);
                    }
                    else
                    {
                        points = await Tools.GetPoints([eDentalObject.point_lower_right_04,
                            eDentalObject.point_lower_right_15]);
                        point = d3DApp.GetRenderer<DentalPointRenderer>(eDentalObject.point_lower_right_04);
                    }

                    // Without exactly two points, the fresh renderer is disposed and null is
                    // returned before any registration.
                    if (points == null || 2 != points.Length)
                    {
                        await rc.DisposeAsync();
                        return null;
                    }

                    // For example, points (0,0,0) and (10,2,0) put the centre at (5,1,0).
                    await ((RectanglePlaneByPointRenderer)rc).SetPlaneCenterAsync(
                        (points[0] + points[1]) / 2);

                    // If the 04 point has no renderer yet, no subscription is made and the plane
                    // stays at its initial centre.
                    point?.PositionChangedAsync.Add(
                        ((RectanglePlaneByPointRenderer)rc).GrabSphereChangedAsync);
                }

                break;
            }
        }

        // The fallback runs for objects no case handled and for cases whose initialization
        // returned null. Flags are tested in order, so an rt_group mesh is checked before points,
        // lines and planes, and plain rt_group comes last.
        if (rc is null)
        {
            if (o.HasFlag(eDentalObject.group_mesh) &&
                o.HasFlag(eDentalObject.rt_group))
            {
                var mesh = await RendererBase.InitRendererAsync(
                    new DentalMeshRenderer(o, refO, d3DApp));
                rc = mesh;
            }
            else if (o.HasFlag(eDentalObject.group_point))
            {
                // Render spheres
                var sphere = await RendererBase.InitRendererAsync(new DentalPointRenderer(o, refO, d3DApp));
                rc = sphere;
            }
            else if (o.HasFlag(eDentalObject.group_line))
            {
                var line = await RendererBase.InitRendererAsync(new DentalLineRenderer(o, refO, d3DApp));
                rc = line;
                // Fallback lines are the only fallback renderers given a grabbable-only style.
                codeStyle = Style.OnlyGrabbable;
            }
            else if (o.HasFlag(eDentalObject.shape_plane))
            {
                var plane = await RendererBase.InitRendererAsync(new RectanglePlaneRenderer(o, refO, d3DApp,
                    RectanglePlaneRenderer.EOrientation.Vertical));
                rc = plane;
            }
            else if (o.HasFlag(eDentalObject.rt_group))
            {
                var mesh = await RendererBase.InitRendererAsync(new DentalMeshRenderer(o, refO, d3DApp));
                rc = mesh;
            }
        }

        // When nothing could be built, nothing is registered and the caller gets null.
        if (rc is null)
            return null;

        await rc.RefreshToStyle(codeStyle, false);

        // Registration lets the next call for this object take the update path at the top.
        d3DApp.Register(o, rc);

        // The data path is set only when the state machine has a handle for the object.
        var handleEx = StateMachine.Instance.GetHandleExOfNoBlock(o);
        if (handleEx != null)
            rc.DataPath = handleEx.FileSource;

        return rc;
    }
}
