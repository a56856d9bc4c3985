/*
 * Articulator collision code builds GPU collision data from the fixed and moving jaw renderers,
 * computes static depth maps once in InitCollision, and colours mesh vertices by how close they
 * come to the opposing jaw. DisplayCollisions is the central step: it picks dynamic or static
 * depth maps, publishes per-jaw preview maps through UpdateOcclusionCollisionInfo, and pushes
 * normalized per-vertex distances into the renderers through ApplyCollisions2Renderers. The async
 * methods compute shapes before displaying collisions. PreviewOcclusionCollisionRemovalAsync steps
 * through blend levels to animate removal. Range and min/max parameters are read through GetSafe
 * and SetSafe, which match lower-cased names with an optional "@" prefix.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Nito.AsyncEx;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Xml.Serialization;
using static Dental.VisLibPP.Application3D.D3DApp;

namespace Dental.VisLib.Articulator;

public partial class Articulator : ManagedEntity
{
    /// <summary>
    /// Value type holding one movement kind with its range and step; the fields are readonly, so a
    /// changed range needs a new instance.
    /// </summary>
    public struct Movement(EMovementType type, float min, float max, float step)
    {
        public readonly EMovementType Type = type;
        public readonly float Min = min;
        public readonly float Max = max;
        public readonly float Step = step;
    }

    /// <summary>
    /// Defaults to OnlyCollisions when nothing else has been set.
    /// </summary>
    public static readonly Property<ECollisionVisualization> CollisionsVisualization = new(new PropertyCA<ECollisionVisualization>(null, ECollisionVisualization.OnlyCollisions));
    public static readonly Property<bool> PreviewCollisionRemoval = new();

    #region Constants, fields, properties and conversion methods
    // Constants
    public static ArticulatorsManager Articulators = new("Dental.Libraries.Articulators", "Articulators", @"library\Articulators\Selvolia\config.xml");

    // Fields
    private float HeightIncisalNeedleOffset => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, HeightIncisalNeedleOffsetPName)?.Value ?? 0f;
    /// <summary>
    /// Each of these getters yields 0 when the named parameter is missing from _rangeParameters, so
    /// a missing entry reads as no rotation, tilt or shift rather than as an error.
    /// </summary>
    private float RotationFrontplateYRight => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, RotationFrontplateYRightPName)?.Value ?? 0f;
    private float RotationFrontplateYLeft => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, RotationFrontplateYLeftPName)?.Value ?? 0f;
    private float RotationFrontplateZ => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, RotationFrontplateZPName)?.Value ?? 0f;
    private float TiltFrontplate => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, TiltFrontplatePName)?.Value ?? 0f;
    private float ImmediateSideshiftRight => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, ImmediateSideshiftRightPName)?.Value ?? 0f;
    private float ImmediateSideshiftLeft => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, ImmediateSideshiftLeftPName)?.Value ?? 0f;

    /// <summary>
    /// The Min and Max getters below read the same entry's RangeMin and RangeMax and fall back to 0
    /// when it is absent.
    /// </summary>
    private ArticulatorMinMaxRangeParameter<float> ProtrusionParameter => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, ProtrusionPName);
    public float MinProtrusion => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, ProtrusionPName)?.RangeMin ?? 0f;
    public float MaxProtrusion => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, ProtrusionPName)?.RangeMax ?? 0f;
    private float Protrusion
    {
        // During dynamic occlusion, reads and writes go to the local field and leave the stored
        // parameter unchanged; outside it, writes go through SetSafe and are dropped silently when
        // the parameter does not exist. Retrusion and both laterotrusions below follow the same
        // pattern.
        get => _inDynamicOcclusion ? _localProtrusion : GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, ProtrusionPName)?.Value ?? 0f;
        set { if (_inDynamicOcclusion) { _localProtrusion = value; } else { _ = SetSafe(_minMaxRangeParameters, ProtrusionPName, value); } }
    }

    private ArticulatorMinMaxRangeParameter<float> RetrusionParameter => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, RetrusionPName);
    public float MinRetrusion => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, RetrusionPName)?.RangeMin ?? 0f;
    public float MaxRetrusion => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, RetrusionPName)?.RangeMax ?? 0f;
    private float Retrusion
    {
        get => _inDynamicOcclusion ? _localRetrusion : GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, RetrusionPName)?.Value ?? 0f;
        set { if (_inDynamicOcclusion) { _localRetrusion = value; } else { _ = SetSafe(_minMaxRangeParameters, RetrusionPName, value); } }
    }

    private ArticulatorMinMaxRangeParameter<float> LaterotrusionLeftParameter => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, LaterotrusionLeftPName);
    public float MinLaterotrusionLeft => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, LaterotrusionLeftPName)?.RangeMin ?? 0f;
    public float MaxLaterotrusionLeft => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, LaterotrusionLeftPName)?.RangeMax ?? 0f;
    private float LaterotrusionLeft
    {
        get => _inDynamicOcclusion ? _localLaterotrusionLeft : GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, LaterotrusionLeftPName)?.Value ?? 0f;
        set { if (_inDynamicOcclusion) { _localLaterotrusionLeft = value; } else { _ = SetSafe(_minMaxRangeParameters, LaterotrusionLeftPName, value); } }
    }

    private ArticulatorMinMaxRangeParameter<float> LaterotrusionRightParameter => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, LaterotrusionRightPName);
    public float MinLaterotrusionRight => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, LaterotrusionRightPName)?.RangeMin ?? 0f;
    public float MaxLaterotrusionRight => GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, LaterotrusionRightPName)?.RangeMax ?? 0f;
    private float LaterotrusionRight
    {
        get => _inDynamicOcclusion ? _localLaterotrusionRight : GetSafe<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters, LaterotrusionRightPName)?.Value ?? 0f;
        set { if (_inDynamicOcclusion) { _localLaterotrusionRight = value; } else { _ = SetSafe(_minMaxRangeParameters, LaterotrusionRightPName, value); } }
    }

    /// <summary>
    /// Missing opacity parameter means fully opaque (1), unlike the other getters, which default to
    /// 0.
    /// </summary>
    private float CastOpacity => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, OpacityPName)?.Value ?? 1f;
    private async Task SetOpacityAsync(float value)
    {
        // Clamps to [0, 1]: for example, 1.4 becomes 1 and -0.2 becomes 0, before the value
        // reaches either the parameter or the materials.
        value = Math.Max(Math.Min(value, 1f), 0f);

        var param = GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, OpacityPName);
        if (null != param) await param.SetValueAsync(value, true);

        // Visibility is refreshed after the parameter is stored, so it sees the new opacity.
        await SetupVisibilityAsync();

        // Each material is fetched, its opacity is changed on a local copy, the copy is assigned
        // back to item.Data, and the item is then overwritten in the manager; each material is
        // awaited in turn.
        foreach (var id in _materials)
        {
            var item = await Target.MaterialManager.GetItemAsync(id);
            var mtrl = item.Data;
            mtrl.Opacity = value;
            item.Data = mtrl;
            await Target.MaterialManager.OverwriteAsync(id, item);
        }
    }

    public string DisplayInformation => _displayInformation;

    // Methods
    private static void SetWorld(RendererBase r, Matrix4x4 m)
    {
        // Editable and coreless mesh renderers are positioned through PostWorld and all others
        // through CurrentMoveWorld; GetWorld uses the same split, so the two methods must change
        // together.
        if (r is EditableMeshRenderer || r is CorelessMeshRenderer)
        {
            r.PostWorld = m;
        }
        else
        {
            r.CurrentMoveWorld = m;
        }
    }

    private static Matrix4x4 GetWorld(RendererBase r)
    {
        if (r is EditableMeshRenderer || r is CorelessMeshRenderer)
        {
            return r.PostWorld;
        }
        else
        {
            return r.CurrentMoveWorld;
        }
    }

    public static T? GetSafe<T>(Dictionary<string, T> dict, string key)
    {
        if (!dict.TryGetValue(key.ToLowerInvariant(), out var param) &&
            !dict.TryGetValue($"@{key.ToLowerInvariant()}", out param))
        {
            param = default;
        }

        return param;
    }

    /// <summary>
    /// Uses the same two-step key lookup as GetSafe; it returns false and changes nothing when
    /// neither key exists.
    /// </summary>
    public static bool SetSafe<TParam, TValue>(Dictionary<string, TParam> dict, string key, TValue value)
        where TParam : ArticulatorValueParameter<TValue>
    {
        if (dict.TryGetValue(key.ToLowerInvariant(), out var param) ||
            dict.TryGetValue($"@{key.ToLowerInvariant()}", out param))
        {
            param.Value = value;
            return true;
        }
        return false;
    }
    #endregion
    #region Asynchronous methods
    public async Task ResetSceneAsync()
    {
        // Disposes the renderer held in _newRenderer, which DisplayCollisions uses as the preview
        // skull.
        await _newRenderer.DisposeAsync();
    }

    public async Task ResetToDefaultAsync()
    {
        foreach (var item in Parameters)
        {
            // Articulation-category parameters keep their values; every other parameter is reset,
            // and the geometry is rebuilt once after all resets.
            if (item.Category != EArticulatorParameterCategory.Articulation)
            {
                await item.ResetToDefaultAsync(false);
            }
        }
        await SetupGeometryAsync();
    }

    public async Task ComputeAndDisplayOcclusionAsync()
    {
        await Target.Dispatcher.Raise(false, 0, true, false);

        // ComputeShapesAsync is not awaited here; its task is passed to FillShapesAsync.
        // Collisions are displayed only after filling completes and the dispatcher has been raised
        // again.
        var computed = ComputeShapesAsync();
        await FillShapesAsync(computed);

        await Target.Dispatcher.Raise(false, 0, true, false);

        DisplayCollisions();
    }

    private async Task PreviewOcclusionCollisionRemovalAsync()
    {
        // With a step of 15, the loop runs (int)(100/15)+1 = 7 times, passing blend levels 0, 15,
        // 30, 45, 60, 75 and 90 to SetupGeometry.
        const float BlendStep = 15f;

        await Target.Dispatcher.Raise(false, 0, true, false);

        var computed = await ComputeShapesAsync();

        InitCollision();
        // No GPU collision data could be built, so the preview stops before Blending is touched.
        if (null == _gpuCollRenderer) return;

        _previewCollision.Value = _gpuCollRenderer.ComputePreviewMap();

        // Blending is held at 0 while the animation runs, which keeps DisplayCollisions on its
        // non-preview branch (below 50); the saved value is restored after the loop.
        var v = Blending.Value;
        Blending.Value = 0;
        DisplayCollisions();

        await Target.Dispatcher.Raise(false, 0, true, false);
        for (int i = 0; i < (int)(100 / BlendStep) + 1; ++i)
        {
            SetupGeometry(computed, (int)(i * BlendStep));
            DisplayCollisions();
            await Target.Dispatcher.Raise(false, 0, true, false);
        }
        Blending.Value = v;
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Builds the GPU collision object at most once; DeinitCollision must run before it can be
    /// rebuilt with new geometry.
    /// </summary>
    private void InitCollision()
    {
        if (null != _gpuCollRenderer) return;

        #region Fill source data
        var allVertices = new List<Vector4>();
        var allIndices = new List<int>();
        foreach (var r in FixedObjects.Value)
        {
            AppendMeshData(r, allVertices, allIndices);
        }

        var movingVertices = new List<Vector4>();
        var movingIndices = new List<int>();
        foreach (var r in MovingObjects.Value)
        {
            AppendMeshData(r, movingVertices, movingIndices);
        }

        // If either the fixed or the moving side has no vertices or no indices, no GPU object is
        // created and _gpuCollRenderer stays null.
        if (allIndices.Count == 0 || allVertices.Count == 0
            || movingIndices.Count == 0 || movingVertices.Count == 0) return;
        #endregion

        _gpuCollRenderer = new GPUCollision(
            Target,
            [..allVertices],
            [..allIndices],
            [..movingVertices],
            [..movingIndices]);

        // The lower static map is computed with the current IsUpperJawMovement flag and the upper
        // static map with its negation; each map is taken into a local, filled by ref, and stored
        // back.
        var isUpper = IsUpperJawMovement.Value;
        var dm = _lStaticCollision.Value;
        _gpuCollRenderer.ComputeDepthMap(isUpper, ref dm);
        _lStaticCollision.Value = dm;
        var dm2 = _uStaticCollision.Value;
        _gpuCollRenderer.ComputeDepthMap(!isUpper, ref dm2);
        _uStaticCollision.Value = dm2;
    }

    /// <summary>
    /// Clears every depth map, including the preview map, before disposing the GPU object, so no
    /// map from the old geometry outlives it.
    /// </summary>
    private void DeinitCollision()
    {
        _previewCollision.Value = null;

        _lStaticCollision.Value = null;
        _uStaticCollision.Value = null;
        _lDynamicCollision.Value = null;
        _uDynamicCollision.Value = null;

        _gpuCollRenderer?.Dispose();
        _gpuCollRenderer = null;
    }

    private void DisplayCollisions()
    {
        #region No collisions
        // Reset to null first; it is set to a true or false value only when both depth maps used
        // for colouring exist.
        NoCollisions.Set(null);
        #endregion

        // Collision info uses the dynamic maps with an identity transform when occlusion is
        // dynamic, and otherwise the static maps with the stored static matrix.
        var isOverDyn = IsOcclusionDynamic.Value;
        var lDm = isOverDyn ? _lDynamicCollision.Value : _lStaticCollision.Value;
        var uDm = isOverDyn ? _uDynamicCollision.Value : _uStaticCollision.Value;
        var xm = isOverDyn ? Matrix4x4.Identity : _staticCollisionM.Value;
        #region Update info about collisions
        UpdateOcclusionCollisionInfo(!MoveInverted.Value, lDm, xm);
        UpdateOcclusionCollisionInfo(MoveInverted.Value, uDm, xm);
        #endregion

        #region Updating of coloured skull
        var skull = _newRenderer.Value;
        // Colouring uses dynamic maps only when occlusion is dynamic and no static preview is
        // requested, so it can differ from the info choice above.
        var isDyn = IsOcclusionDynamic.Value && !StaticPreviewInDynamic.Value;
        var xxm = isDyn ? Matrix4x4.Identity : _staticCollisionM.Value;
        // The normal path runs when there is no preview skull, nothing has been previewed, or
        // blending is below 50. Here the fixed jaw gets an identity second matrix and the moving
        // jaw gets xxm for both, and only the fixed jaw's result decides NoCollisions.
        if (null == skull || !_previewed || Blending.Value < 50f)
        {
            bool cols = false;
            var lDm2 = isDyn ? _lDynamicCollision.Value : _lStaticCollision.Value;
            var uDm2 = isDyn ? _uDynamicCollision.Value : _uStaticCollision.Value;
            cols = UpdateGPUCollisionVertices(FixedObjects.Value, !MoveInverted.Value, lDm2, xxm, Matrix4x4.Identity);
            _ = UpdateGPUCollisionVertices(MovingObjects.Value, MoveInverted.Value, uDm2, xxm, xxm);
            if (null != lDm2 && null != uDm2) NoCollisions.Set(!cols);
        }
        else
        {
            bool cols = false;
            var previewDm = _previewCollision.Value;
            // In preview mode, the preview map replaces the side whose occlusion is being removed,
            // and the skull renderer takes that jaw's place in colouring. Only the remaining real
            // jaw's result feeds NoCollisions.
            var isLowerFixed = RemoveOcclusionFromLower.Value;
            var lDm2 = isLowerFixed ? previewDm : isDyn ? _lDynamicCollision.Value : _lStaticCollision.Value;
            var uDm2 = isLowerFixed ? (isDyn ? _uDynamicCollision.Value : _uStaticCollision.Value) : previewDm;
            if (isLowerFixed)
            {
                cols = UpdateGPUCollisionVertices(FixedObjects.Value, !MoveInverted.Value, lDm2, xxm, Matrix4x4.Identity);
                UpdateGPUCollisionVertices(skull, MoveInverted.Value, uDm2, xxm, xxm);
            }
            else
            {
                UpdateGPUCollisionVertices(skull, !MoveInverted.Value, lDm2, xxm, Matrix4x4.Identity);
                cols = UpdateGPUCollisionVertices(MovingObjects.Value, MoveInverted.Value, uDm2, xxm, xxm);
            }

            if (null != lDm2 && null != uDm2)
            {
                NoCollisions.Set(!cols);
            }
        }
        #endregion
    }

    /// <summary>
    /// A null renderer adds nothing.
    /// </summary>
    private void AppendMeshData(RendererBase? r, List<Vector4> vs, List<int> es)
    {
        if (null == r) return;

        #region Get vertices and indices, extend the had data
        // Indices are offset by the vertex count before this mesh. For example, if 300 vertices
        // are already present, this mesh's index 0 becomes 300.
        var baseIndex = vs.Count;
        var m = r.VisibleWorld;
        #region Adding vertices
        // Vertices are moved into world space with VisibleWorld as homogeneous points (w = 1), so
        // all meshes share one coordinate frame.
        vs.AddRange(r.ExtVertices.Select(v => Vector4.Transform(new Vector4(v.Position, 1f), m)));
        #endregion
        #region Adding indices
        es.AddRange(r.ExtIndices.Select(e => e + baseIndex));
        #endregion
        #endregion
    }

    /// <summary>
    /// The collisions array is indexed over the concatenated vertices of rs in order; the renderers
    /// must be given in the same order used to build that array.
    /// </summary>
    private bool ApplyCollisions2Renderers(RendererBase[] rs, float[] collisions)
    {
        #region Normalize and create vectors of indices and values
        var numCollisions = collisions.Length;
        bool cols = false;
        var vs = new List<float>(numCollisions);
        var idxs = new List<int>(numCollisions);
        for (int i = 0; i < numCollisions; ++i)
        {
            var c = collisions[i];
            // Values above the radius leave their vertex untouched. The rest are scaled by the
            // radius and clamped to [-1, 1]. For example, with a radius of 0.5, -0.25 becomes -0.5
            // and -2 becomes -1. Any negative distance marks a collision.
            if (c > ArticulatorCollisionRadius) continue;
            var d = Math.Min(Math.Max(c / ArticulatorCollisionRadius, -1f), 1f);
            vs.Add(d);
            idxs.Add(i);
            if (c < 0f) cols = true;
        }
        #endregion

        #region Foreach renderer
        // offset walks the vertex ranges: with renderers of 100 and 50 vertices, global index 130
        // falls in [100, 150) and updates vertex 30 of the second renderer.
        int offset = 0;
        foreach (var r in rs)
        {
            #region Get data for given renderer and apply to it
            var nvs = offset + r.NumVertices;
            var updIdxs = new List<int>();
            var tmpVs = new List<float>();
            for (int i = 0; i < idxs.Count; ++i)
            {
                var index = idxs[i];
                if (offset <= index && index < nvs)
                {
                    updIdxs.Add(index - offset);
                    tmpVs.Add(vs[i]);
                }
            }

            UpdateVertices(updIdxs, tmpVs, r);
            offset = nvs;
            #endregion
        }
        #endregion

        return cols;
    }

    /// <summary>
    /// Returns false without colouring anything when the depth map is absent; otherwise it reports
    /// whether any vertex of rs has a negative distance.
    /// </summary>
    private bool UpdateGPUCollisionVertices(RendererBase[] rs, bool isUpper, DepthMap? dm, Matrix4x4 m, Matrix4x4 xm)
    {
        if (null == dm) return false;
        var collisions = _gpuCollRenderer.ComputeULCollisions(dm, isUpper, m, xm);
        return ApplyCollisions2Renderers(rs, collisions);
    }

    /// <summary>
    /// Single-renderer variant used for the preview skull: it uses ComputePCollisions instead of
    /// ComputeULCollisions, returns silently when the map or GPU object is missing, and ignores the
    /// collision flag.
    /// </summary>
    private void UpdateGPUCollisionVertices(RendererBase r, bool isUpper, DepthMap? dm, Matrix4x4 m, Matrix4x4 xm)
    {
        var collRenderer = _gpuCollRenderer;
        if (null == dm) return;
        if (null == collRenderer) return;
        var collisions = collRenderer.ComputePCollisions(dm, isUpper, m, xm);
        ApplyCollisions2Renderers([r], collisions);
    }

    private void UpdateOcclusionCollisionInfo(bool isUpper, DepthMap? dm, Matrix4x4 m)
    {
        // The external hook is invoked on every call, before the null check.
        D3DApp.SetOcclusionCollisionTeethmaster?.Invoke();

        // Without a depth map, the side's preview map is disposed and both its map and matrix are
        // cleared, so stale data is not displayed.
        if (null == dm)
        {
            (isUpper ? PreviewUpperMap : PreviewLowerMap)?.Value?.Dispose();
            (isUpper ? PreviewUpperMap : PreviewLowerMap)?.Set(null);
            (isUpper ? PreviewUpperMatrix : PreviewLowerMatrix)?.Set(null);
            return;
        }

        // The computed map and matrix are stored for the side first and then passed to the
        // external update callback.
        var (mV, map) = _gpuCollRenderer.ComputeMaps(dm, isUpper, m);
        (isUpper ? PreviewUpperMap : PreviewLowerMap)?.Set(map);
        (isUpper ? PreviewUpperMatrix : PreviewLowerMatrix)?.Set(mV);

        D3DApp.UpdateOcclusionCollisionInfo?.Invoke(isUpper, map, mV);
    }

    /// <summary>
    /// Builds a 512-texel, single-row lookup texture. ci falls from 1 at i = 0 to 0 at i = 511, so
    /// the first channel ramps from 1 down to 0.3 (min + ci·(1 − min)). The table is filled in
    /// reverse, so data[511] holds the i = 0 entry.
    /// </summary>
    private DX_Texture2D<int> CreateHeatmapTexture()
    {
        var data = new int[512];
        for (int i = 0; i < 512; i++)
        {
            var ci = 1f - (i / (512 - 1f));
            var min = 0.3f;
            var cc = GetHeatmapColor(1 - ci);
            var cCol = new Vortice.Mathematics.Color4(min + ci * (1 - min), cc.B, cc.G, cc.R);
            // Each channel is scaled to 0–255 and packed with the first channel in the top byte
            // and the fourth in the lowest.
            data[511 - i] = (((int)(cCol.R * 255f)) << 24) + (((int)(cCol.G * 255f)) << 16) + (((int)(cCol.B * 255f)) << 8) + (int)(cCol.A * 255f);
        }
        var result = new DX_Texture2D<int>(Target.ImmediateContext, Vortice.DXGI.Format.R8G8B8A8_UNorm, 512, 1, false);
        result.Upload(data);
        return result;
    }

    /// <summary>
    /// Piecewise-linear gradient through five colours at 0, 0.5, 0.6, 0.7 and 1. Inputs at or below
    /// 0 give the first colour and at or above 1 the last.
    /// </summary>
    private static Vector3 GetHeatmapGradient(float val)
    {
        var mC0 = new Vortice.Mathematics.Color3(1, 0, 0).ToVector3();
        var mC1 = new Vortice.Mathematics.Color3(1, 1, 0).ToVector3();
        var mC2 = new Vortice.Mathematics.Color3(0.1f, 1, 0.1f).ToVector3();
        var mC3 = new Vortice.Mathematics.Color3(0.3f, 0.3f, 1).ToVector3();
        var mC4 = new Vortice.Mathematics.Color3(1, 1, 1).ToVector3();
        if (val <= 0f) return mC0;
        if (val >= 1f) return mC4;

        var t01 = mC1 - mC0;
        var t12 = mC2 - mC1;
        var t23 = mC3 - mC2;
        var t34 = mC4 - mC3;
        var x0 = 0f;
        var x1 = 0.5f;
        var x2 = 0.6f;
        var x3 = 0.7f;
        var x4 = 1f;
        // Each case interpolates inside its segment. For example, 0.25 gives (1, 0.5, 0), halfway
        // from red to yellow, and 0.65 gives (0.2, 0.65, 0.55), halfway between the third and
        // fourth colours.
        return val switch
        {
            _ when val < x1 => mC0 + (Math.Abs(val - x0) / Math.Abs(x1 - x0)) * t01,
            _ when val < x2 => mC1 + (Math.Abs(val - x1) / Math.Abs(x2 - x1)) * t12,
            _ when val < x3 => mC2 + (Math.Abs(val - x2) / Math.Abs(x3 - x2)) * t23,
            _ => mC3 + (Math.Abs(val - x3) / Math.Abs(x4 - x3)) * t34,
        };
    }
    #endregion
}
