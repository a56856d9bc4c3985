using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Dental.Utils.Parameters;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;

namespace Dental.VisLib.Articulator;

/// <summary>
/// The articulator's state: the parsed parameters by kind, the loaded parts, the renderers it moves
/// and colours, the collision depth maps and the events the UI listens to.
/// </summary>
public partial class Articulator : ManagedEntity
{
    private readonly object _lock = new();
    private readonly object _validationLock = new();

    // Parameters by kind, keyed by their lower-case name (see GetSafe); _allParameters holds them all.
    private readonly Dictionary<string, IArticulatorValueParameter> _allParameters = new();
    private readonly Dictionary<string, ArticulatorVector3ValueParameter> _vectorParameters = new();
    private readonly Dictionary<string, ArticulatorSingleMinMaxRangeParameter> _minMaxRangeParameters = new();
    private readonly Dictionary<string, ArticulatorSingleRangeParameter> _rangeParameters = new();
    private readonly Dictionary<string, ArticulatorListParameter<string>> _listParameters = new();
    private readonly Dictionary<string, ArticulatorSingleValueParameter> _singleParameters = new();
    private readonly Dictionary<string, ArticulatorBoolValueParameter> _booleanParameters = new();
    private readonly Dictionary<string, ArticulatorColor4ValueParameter> _colorParameters = new();

    private readonly List<MultiPartRenderer> _mainParts = new();
    private readonly List<MultiPartRenderer> _decorations = new();
    private readonly List<PointRenderer> _debug = new();
    private readonly List<uint> _materials = new();

    private readonly Dictionary<RendererBase, System.Numerics.Matrix4x4> _keptWorlds = new();
    private readonly Dictionary<eDentalObject, float> _savedOpacitiesD = new();
    private readonly Dictionary<eToolObject, float> _savedOpacitiesT = new();
    private readonly HashSet<RendererBase> _attachedTo = new();

    /// <summary>
    /// The mesh that previews a jaw with the collisions removed.
    /// </summary>
    private readonly SafeAsyncDisposedHandle<CorelessMeshRenderer> _newRenderer = new();

    // Depth maps of the jaws (l: coloured onto the fixed objects, u: onto the moving ones), static
    // at one pose or dynamic over the traced movements; a replaced map is disposed.
    private readonly SafeDisposedHandle<DepthMap> _previewCollision = new();
    private readonly SafeDisposedHandle<DepthMap> _lStaticCollision = new();
    private readonly SafeDisposedHandle<DepthMap> _uStaticCollision = new();
    private readonly SafeDisposedHandle<DepthMap> _lDynamicCollision = new();
    private readonly SafeDisposedHandle<DepthMap> _uDynamicCollision = new();
    private readonly Property<System.Numerics.Matrix4x4> _staticCollisionM = new(new PropertyCA<System.Numerics.Matrix4x4>(null, System.Numerics.Matrix4x4.Identity));
    private readonly List<List<System.Numerics.Matrix4x4>> _lastDynamicTraces = new();

    /// <summary>
    /// True, false or unknown (null) whether the jaws collide in the shown occlusion.
    /// </summary>
    public readonly Property<bool?> NoCollisions = new();
    public readonly Property<bool> IsOcclusionDynamic = new();
    public readonly Property<bool> IsUpperJawMovement = new(new PropertyCA<bool>(null, true));
    public readonly Property<bool> RemoveOcclusionFromLower = new();
    public readonly Property<RendererBase> UpperRenderer = new();
    public readonly Property<RendererBase> LowerRenderer = new();
    public readonly Property<SoftwareImageF> PreviewUpperMap = new();
    public readonly Property<SoftwareImageF> PreviewLowerMap = new();
    public readonly Property<System.Numerics.Matrix4x4?> PreviewUpperMatrix = new();
    public readonly Property<System.Numerics.Matrix4x4?> PreviewLowerMatrix = new();

    /// <summary>
    /// The parameters shown in the UI, rebuilt by SetupParameters.
    /// </summary>
    public readonly ObservableCollection<IArticulatorValueParameter> Parameters = new();
    public readonly AsyncEventHandler<IValueParameter> ParameterValueChangedAsync = new();
    public readonly AsyncEventHandler<IMinMaxRangeParameter> ParameterRangeMinChangedAsync = new();
    public readonly AsyncEventHandler<IMinMaxRangeParameter> ParameterRangeMaxChangedAsync = new();

    public Articulator()
    {
        MoveInverted = new(new PropertyCA<bool>(null, DefaultOperation));
        KeepWorld = new();
        // A new set of moving or fixed objects rebuilds the collision data.
        MovingObjects = new(new AsyncPropertyCA<RendererBase[]>(ResetCollisionsAsync));
        FixedObjects = new(new AsyncPropertyCA<RendererBase[]>(ResetCollisionsAsync));
        MovingExtras = new(new AsyncPropertyCA<RendererBase[]>(MoveArticulator));
        StaticPreviewInDynamic = new(new PropertyCA<bool>(() => { if (_gpuCollRenderer != null) DisplayCollisions(); }));
        Opacity = new(new AsyncPropertyCA<float>(self => SetOpacityAsync(self.Value)));

        // In range while each movement lies inside its restricted range.
        _dynamicInRangeChain = MultiChain.Get<bool, bool, bool, bool, bool>(
            () => ProtrusionParameter?.InRange, () => RetrusionParameter?.InRange,
            () => LaterotrusionLeftParameter?.InRange, () => LaterotrusionRightParameter?.InRange,
            (p, r, ll, lr) => p && r && ll && lr);
        DynamicInRange = new(_dynamicInRangeChain);

        Blending = new SingleRangeParameter(nameof(Blending), 0f, 100f, 0f, 1f);
        PartsOpacity1 = new SingleRangeParameter(nameof(PartsOpacity1), 0f, 1f, 1f, 0.05f);
        PartsOpacity2 = new SingleRangeParameter(nameof(PartsOpacity2), 0f, 1f, 1f, 0.05f);
        PartsOpacity1.ValueChangedAsync.Add(_ => RefreshVisibility1Async());
        PartsOpacity2.ValueChangedAsync.Add(_ => RefreshVisibility2Async());

        _lazyParameterEvent = new LazyAsyncEvent(ApplyParameterUpdatesAsync);
    }

    private async Task ResetCollisionsAsync()
    {
        if (Target == null) return;
        Deinit();
        if (ComputeCollisions) await InitAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Registers a parsed parameter under its key and records which updates its changes need.
    /// </summary>
    private void UpdateParameterContainers<T>(T param, string key, Dictionary<string, T> container,
        bool updateGeometry, bool updateVisibility, bool updateMovement, bool updateSpreadSheet, bool updateOcclusion)
        where T : IArticulatorValueParameter
    {
        key = key.ToLowerInvariant();
        lock (_lock)
        {
            container[key] = param;
            _allParameters[key] = param;
        }

        param.ValueChangedAsync.Add(async p =>
        {
            // A movement set to a value resets the other movements; a reset to 0 resets nothing.
            if (!_inRestoring && p is ArticulatorSingleMinMaxRangeParameter m && m.Value != 0f)
                ValidateParameters(p);
            if (updateGeometry) Interlocked.Increment(ref _geometryUpdates);
            if (updateVisibility) Interlocked.Increment(ref _visibilityUpdates);
            if (updateMovement || updateOcclusion) Interlocked.Increment(ref _movementUpdates);
            if (updateSpreadSheet) SetupParameters();
            _lazyParameterEvent.NotifyStateChange();
            await ParameterValueChangedAsync.InvokeAsync(p);
        });
        if (param is IMinMaxRangeParameter mm)
        {
            mm.RangeMinChangedAsync.Add(p => ParameterRangeMinChangedAsync.InvokeAsync(p));
            mm.RangeMaxChangedAsync.Add(p => ParameterRangeMaxChangedAsync.InvokeAsync(p));
        }
    }

    /// <summary>
    /// Applies the updates the changed parameters asked for, once for a burst of changes. Geometry
    /// includes the movement.
    /// </summary>
    private async Task ApplyParameterUpdatesAsync(CancellationToken ct)
    {
        if (_inRestoring) return;
        bool geometry = Interlocked.Exchange(ref _geometryUpdates, 0) > 0;
        bool visibility = Interlocked.Exchange(ref _visibilityUpdates, 0) > 0;
        bool movement = Interlocked.Exchange(ref _movementUpdates, 0) > 0;
        if (geometry) await SetupGeometryAsync();
        else if (movement) await MoveArticulator();
        if (visibility) await SetupVisibilityAsync();
    }

    private void ResetParameters()
    {
        lock (_lock)
        {
            _allParameters.Clear();
            _vectorParameters.Clear();
            _minMaxRangeParameters.Clear();
            _rangeParameters.Clear();
            _listParameters.Clear();
            _singleParameters.Clear();
            _booleanParameters.Clear();
            _colorParameters.Clear();
        }
        _dynamicInRangeChain.Update();
    }

    private void ExposeParameters<T>(Dictionary<string, T> container) where T : IArticulatorValueParameter
    {
        foreach (var p in container.Values.Where(p => p.ExposedToUI()))
            Parameters.UIAdd(p);
    }

    /// <summary>
    /// Shows the collision-removal preview mesh instead of the jaw it replaces while a preview is
    /// computed; PartsOpacity1 (articulator step) or PartsOpacity2 (settings step) is the opacity
    /// left to the replaced jaw.
    /// </summary>
    public Task RefreshVisibility1Async() => RefreshVisibilityAsync(PartsOpacity1.Value);

    public Task RefreshVisibility2Async() => RefreshVisibilityAsync(PartsOpacity2.Value);

    private async Task RefreshVisibilityAsync(float partsOpacity)
    {
        var preview = _newRenderer.Value;
        if (preview != null)
            await preview.RefreshToStyle(new Style() { Opacity = _previewed ? 1f : 0f }, false);
        var replaced = (RemoveOcclusionFromLower.Value ? LowerRenderer : UpperRenderer).Value;
        if (replaced != null)
            await replaced.RefreshToStyle(new Style() { Opacity = _previewed ? partsOpacity : 1f }, true);
    }

    /// <summary>
    /// Rebuilds the collision-removal preview after the blending or the jaw to cut changed.
    /// </summary>
    public async Task UpdatePreviewStateAsync()
    {
        if (_gpuCollRenderer == null) return;
        await FillShapesAsync(ComputeShapesAsync());
        DisplayCollisions();
    }

    /// <summary>
    /// A jaw's preview mesh before (From) and after (To) its collisions are cut away.
    /// </summary>
    private sealed record Shapes(System.Numerics.Vector3[] From, System.Numerics.Vector3[] To);

    /// <summary>
    /// Builds the preview mesh of the jaw to cut and moves each of its vertices that reaches into
    /// the antagonist back onto the antagonist's surface.
    /// </summary>
    private async Task<Shapes> ComputeShapesAsync()
    {
        await GenerateNewRendererAsync();
        var r = _newRenderer.Value;
        if (r == null || _gpuCollRenderer == null || r.ExtVertices.Length == 0) return null;
        bool isLower = RemoveOcclusionFromLower.Value;
        bool dyn = IsOcclusionDynamic.Value && !StaticPreviewInDynamic.Value;
        // The lower jaw is cut by the upper jaw's map and the other way round.
        bool upperMapIsL = IsUpperJawMovement.Value == isLower;
        var dm = upperMapIsL ? (dyn ? _lDynamicCollision.Value : _lStaticCollision.Value)
                             : (dyn ? _uDynamicCollision.Value : _uStaticCollision.Value);
        if (dm == null) return null;
        var from = r.ExtVertices.Select(v => v.Position).ToArray();
        var m = dyn ? System.Numerics.Matrix4x4.Identity : _staticCollisionM.Value;
        var to = await Task.Run(() => _gpuCollRenderer.RemoveCollisions(dm, isLower, from, m));
        return new Shapes(from, to);
    }

    private async Task FillShapesAsync(Task<Shapes> computed)
    {
        SetupGeometry(await computed, (int)Blending.Value);
    }

    /// <summary>
    /// Puts the preview mesh blend% of the way from its shape to its cut shape.
    /// </summary>
    private void SetupGeometry(Shapes shapes, int blend)
    {
        var r = _newRenderer.Value;
        if (shapes == null || r == null || r.ExtVertices.Length != shapes.From.Length) return;
        float t = Math.Clamp(blend / 100f, 0f, 1f);
        var vs = r.ExtVertices;
        for (int i = 0; i < vs.Length; i++)
            vs[i] = vs[i].Move(System.Numerics.Vector3.Lerp(shapes.From[i], shapes.To[i], t) - vs[i].Position);
        r.ExtVertices = vs;
        r.FillBuffers();
    }

    /// <summary>
    /// The distance of each vertex (vs holds x, y, z of each) placed by mV1, at its closest over the
    /// poses of dynamic, to the antagonist's surface in map, the preview map of the jaw that is not
    /// cut. Fails for an index es names that vs does not hold. mV2 is where the preview shows it.
    /// </summary>
    private bool ComputeCollisionDM(bool isLower, float[] vs, int[] es, SoftwareImageF map,
        System.Numerics.Matrix4x4 mV1, System.Numerics.Matrix4x4 mV2, List<List<System.Numerics.Matrix4x4>> dynamic, out float[] depths)
    {
        int n = vs.Length / 3;
        if (es.Any(e => e < 0 || e >= n)) throw new ArgumentOutOfRangeException(nameof(es));
        var poses = dynamic?.SelectMany(t => t).ToList() ?? [];
        if (poses.Count == 0) poses.Add(System.Numerics.Matrix4x4.Identity);
        depths = new float[n];
        bool collides = false;
        for (int i = 0; i < n; i++)
        {
            var p = new System.Numerics.Vector3(vs[3 * i], vs[3 * i + 1], vs[3 * i + 2]);
            depths[i] = poses.Min(pose => _gpuCollRenderer.Distance(map, isLower, System.Numerics.Vector3.Transform(p, mV1 * pose)));
            collides |= depths[i] < 0f;
        }
        return collides;
    }

    /// <summary>
    /// Marks a point of the last movement (0 incisal point, 1 and 2 the condyles) with a debug
    /// point renderer, created on first use; SetupVisibilityAsync keeps them invisible.
    /// </summary>
    private async Task SetDebugPointAsync(int index, System.Numerics.Vector3 position)
    {
        PointRenderer p;
        lock (_lock)
        {
            while (_debug.Count <= index)
                _debug.Add(null);
            p = _debug[index];
        }
        if (p == null)
        {
            p = new PointRenderer(null, position, Target);
            lock (_lock)
                _debug[index] = p;
            await p.RefreshToStyle(new Style() { Opacity = 0.0f }, false);
            return;
        }
        await p.SetSpherePositionAsync(position);
    }
}

internal static class ArticulatorExtensions
{
    /// <summary>
    /// The value stored under key, or null when there is none.
    /// </summary>
    public static TValue? GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : struct =>
        dictionary.TryGetValue(key, out var value) ? value : null;
}
