/*
 * Base class for renderers drawn into a D3DApp target. It keeps geometry arrays, GPU buffers,
 * style flags held as async properties, and a chain of transforms. World, or MoveWith's
 * VisibleWorld when that is set, is multiplied by PostWorld, then by two post-effect matrices,
 * then by Link2Parent's VisibleWorld when one exists. Matrix setters take _lockMatrix and request
 * an update only when the value actually changes. Parent and child links are written with
 * Interlocked and a concurrent dictionary, and DisposeGPUObjects removes them in both directions
 * before freeing buffers. SpreadSetter moves a group of renderers apart and scales them all by one
 * shared factor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.Interaction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using SharpGen.Runtime;
using Vortice.Direct3D11;
using Vortice.Mathematics;
using Point = Windows.Foundation.Point;

namespace Dental.VisLibPP.Renderers;

[JsonConverter(typeof(RendererBaseJSON))]
public abstract partial class RendererBase : IRendererBase, IRenderer, Dental.Utils.Core.IAsyncDisposable
{
    private Vector3? _anchorPoint;
    public float LocalZBias;
    public const float DefaultZBias = -0.0001f;
    public const int VicinitySize = 5;
    public const float HitTestThickness = 10f;
    public bool Undisposable;
    private DX_Buffer_Structured<BoundingBodyGPU> _bbb;
    private DX_Buffer_Structured<Vector3> _vb;
    private bool _onDeletedIsCalled;
    private Matrix4x4 _postWorld;
    private Matrix4x4? _safe;
    private Matrix4x4 _world;
    public eDentalObject CurrentDentalObject;
    private ERendererPosition _position;
    public PerMaterial? BaseMaterial;
    public readonly uint RendererID;
    public const int BadRendererID = -1;
    /// <summary>
    /// This and the int constant BadRendererID share one bit pattern, because -1 read as a uint is
    /// uint.MaxValue.
    /// </summary>
    private const uint _badRendererID = uint.MaxValue;
    private DX_Buffer_Vertex<Vertex> _oldVertexBuffer;
    protected DX_Buffer_Vertex<Vertex> VertexBuffer;
    protected DX_Buffer_Index IndexBuffer;
    protected DX_Buffer_Vertex<PointCloud> PointCloudBuffer;
    protected Vertex[] Vertices;
    protected int[] Indices;
    protected PointCloud[] PointCloud;
    private DX_Sampler _lookupSampler;
    private static uint _nextID;
    private static readonly object StaticLock = new();
    protected Matrix4x4 FromScreenToObject;
    protected Matrix4x4 FromObjectToScreen;
    protected Matrix4x4 FromObjectToGlobal;
    private bool? _lastVisibleAtOrientation;
    private static readonly float ObscuranceAngle;
    private bool _forceSymmetry;
    public const float InFrontZBias = -0.05f;
    protected float LastZBias;
    private RendererBase _parent;
    private DX_Buffer_Structured<HighlightPoint> _highlightBuffer;
    private bool _grayscaleOnTexture;
    public Dictionary<int, HashSet<int>> VertexMap;
    private float _radius;
    protected Lazy<UniversalMesh> _universalMesh;
    private bool _usesBlockGeometry;
    private Color3? _forcedDiffuseColor;
    public readonly Property<bool> UseZShadow;
    private int[] _highlightLoops;
    protected DX_Buffer_Index LoopsIndexBuffer;
    private uint _flags;
    public static readonly Property<bool> ShowRadiusWidget;
    private bool _hitsSorted;
    private InteractionSource _lastGrab;
    private Matrix4x4 _lastScreenToWorld;
    private Matrix4x4 _lastWorldToObject;
    private Matrix4x4 _lastObjectToWorld;
    private Matrix4x4 _lastAllPostEffectsInv;
    private Vector3 _lastGrabCenterScreenSpace;
    private bool _moved;
    private bool _reacted;
    public const float MinArcRadius = 0.001f;
    private int _modificationMessageID;
    public AsyncProperty<bool> Pinned;
    private bool _flatShading;
    private HighlightPoint[] _highlightPoints;
    private bool _axisX;
    private bool _axisY;
    private bool _axisZ;
    private readonly AsyncProperty<float> _opacity;
    public readonly Property<float> ExtOpacity;
    public readonly AsyncProperty<bool> Colliding;
    public readonly AsyncProperty<bool> Registration1;
    public readonly AsyncProperty<bool> Registration2;
    public readonly AsyncProperty<bool> TeethmasterFit;
    public readonly AsyncProperty<bool> Unused;
    public readonly AsyncProperty<bool> Context;
    private bool _showWireframe;
    private Color3? _wireframeColor;
    private bool _showPointCloud;
    private bool _showOutline;
    public readonly AsyncProperty<bool> ActiveSelection;
    public readonly AsyncProperty<bool> IsHovered;
    public readonly AsyncProperty<bool> IsInteractive;
    private readonly AsyncProperty<bool> _canGrab;
    private bool _noGrabUndo;
    private float _radiusScale;
    public const string CollisionStyle = "Collision";
    public const string Registration1Style = "Registration1";
    public const string Registration2Style = "Registration2";
    public const string TeethmasterFitStyle = "TeethmasterFit";
    public const string UnusedStyle = "Unused";
    public const string ActiveSelectionStyle = "AcSelection";
    public const string HoveredStyle = "Hovered";
    public const string InteractiveStyle = "Interactive";
    public const string ContextStyle = "Context";
    private readonly AsyncProperty<string> _style;
    private float? _lastOpacity;

    /// <summary>
    /// The equality check keeps repeated assignments of the same point from issuing extra slim
    /// update requests.
    /// </summary>
    public Vector3? AnchorPoint
    {
        get => _anchorPoint;
        set
        {
            if (_anchorPoint == value) return;
            _anchorPoint = value;
            Target.RequestSlimUpdate();
        }
    }

    public virtual bool DoesCustomRendering() => false;
    public bool PreserveDetails { get; set; }
    public bool DualHighlight { get; set; }
    public bool ForcedFSViaHandle { get; set; }

    private bool _subtrahendBody;

    /// <summary>
    /// Unlike AnchorPoint, a change here requests a full update rather than a slim one.
    /// </summary>
    public bool SubtrahendBody
    {
        get => _subtrahendBody;
        set
        {
            if (_subtrahendBody == value) return;
            _subtrahendBody = value;
            Target.RequestUpdate();
        }
    }

    private bool _minuendBody;

    /// <summary>
    /// Same pattern as SubtrahendBody: a full update is requested only when the flag flips.
    /// </summary>
    public bool MinuendBody
    {
        get => _minuendBody;
        set
        {
            if (_minuendBody == value) return;
            _minuendBody = value;
            Target.RequestUpdate();
        }
    }

    public bool OwnedObject { get; set; }
    public string TooltipText { get; set; }
    public bool TooltipVisible { get; set; } = true;
    public Vector3 OriginalCenter { get; set; }

    public bool Readonly { get; set; }
    public bool HasLocalTransparency { get; set; }
    public string Name { get; set; }
    public string CustomStyleName { get; set; }
    public Vector3 LibraryPivotPoint { get; set; } = Vector3.Zero;
    public string StyleOverrideSuffix { get; set; } = string.Empty;

    /// <summary>
    /// Used as a concurrent set. The bool value carries no meaning, since Link writes true both on
    /// insert and on update.
    /// </summary>
    private readonly ConcurrentDictionary<RendererBase, bool> _children = new();

    private readonly List<BoundingBodyCPU>
        _boundingBodies = [];

    private readonly List<int> _copyIndices = [];
    private readonly List<Vertex> _copyVertices = [];

    /// <summary>
    /// Guards _world, _postEffects0 and _postEffects1, so every read and write of those matrices
    /// goes through this lock.
    /// </summary>
    private readonly object _lockMatrix = new();
    private Matrix4x4 _currentMoveWorld = Matrix4x4.Identity;
    protected readonly object GPULock = new();
    public readonly Property<bool> VisibleAtOrientation = new(new PropertyCA<bool>(null, true));
    private Matrix4x4 _postEffects0 = Matrix4x4.Identity;
    private Matrix4x4 _postEffects1 = Matrix4x4.Identity;
    public readonly AsyncEventHandler<RendererBase> DeletedAsync = new();
    private readonly AsyncEventHandler<object> _onDisposingAsync = new();
    public readonly AsyncEventHandler<RendererBase> AfterMovingAsync = new();
    public bool CanBeClicked { get; set; } = true;
    public string UniquePart = string.Empty;

    private Vector3 _centroid = Vector3.Zero;

    private readonly List<Reaction> _reactions = [];
    private readonly List<Validator> _validators = [];
    private readonly List<RayHit> _hits = [], _massiveHits = [];

    /// <summary>
    /// Defaults are 0.75 for the minimum, 1.25 for the maximum, and 1 for both the current and the
    /// adjusted scale.
    /// </summary>
    public readonly Property<float> MinInteractiveScale = new(new PropertyCA<float>(null, 0.75f)),
        MaxInteractiveScale = new(new PropertyCA<float>(null, 1.25f)),
        InteractiveScale = new(new PropertyCA<float>(null, 1f)),
        InteractiveScaleAdjusted = new(new PropertyCA<float>(null, 1f));

    private readonly List<RendererBase> _multiparts = [];

    protected bool useSSAO = true;
    private bool _showFilledMesh = true;
    private bool _scalePointCloud = true;

    private readonly eDentalObject[] _traceVis = [];



    private Color4 _lastBlendOver = new(0f, 0f, 0f, 0f);


    /// <summary>
    /// Target is assigned first because later steps in the constructor, such as the World
    /// assignment and the UseZShadow callback, go through it.
    /// </summary>
    protected RendererBase(D3DApp target)
    {
        Target = target;
        _canGrab = new AsyncProperty<bool>(new AsyncPropertyCA<bool>(OnCanGrabChangedAsync));
        // A change raises NotifyOnOpacityChange, runs the opacity hook, raises the visibility
        // event and then requests a redraw, in that order. The validator clamps the value, so 1.4
        // is stored as 1 and -0.2 as 0.
        _opacity = new AsyncProperty<float>(new AsyncPropertyCA<float>(async () =>
        {
            NotifyOnOpacityChange?.Invoke(this, EventArgs.Empty);
            await OnOpacityChangedAsync();
            await OnVisibilityChangedAsync();
            RequestUpdate();
        }, ValidateOpacity));
        ExtOpacity = new Property<float>(AutoCompute.Get(_opacity));
        // A default Matrix4x4 is all zeros, so this Identity assignment passes the equality check
        // in the setter and triggers RequestUpdate during construction.
        World = Matrix4x4.Identity;
        _postWorld = Matrix4x4.Identity;
        RendererID = GetRendererID();

        FromScreenToObject = Matrix4x4.Identity;
            FromObjectToScreen = Matrix4x4.Identity;
            FromObjectToGlobal = Matrix4x4.Identity;
        // A null or empty style name is stored as "Default". Any change re-applies the style
        // through RefreshToStyle.
        _style = new AsyncProperty<string>(new AsyncPropertyCA<string>(
            async () => { await RefreshToStyle(); },
            static (value, _) => string.IsNullOrEmpty(value) ? "Default" : value));
        static float ValidateOpacity(float value, PropertyBase<float> self)
        {
            return Math.Min(Math.Max(value, 0), 1);
        }

        // All seven style flags share one change callback, so toggling any of them re-runs
        // SetStyleAsync. Context alone uses SetContextAsync.
        AsyncPropertyCA<bool> styleCa = new(SetStyleAsync);
        Colliding = new AsyncProperty<bool>(styleCa);
        Registration1 = new AsyncProperty<bool>(styleCa);
        Registration2 = new AsyncProperty<bool>(styleCa);
        TeethmasterFit = new AsyncProperty<bool>(styleCa);
        Unused = new AsyncProperty<bool>(styleCa);
        ActiveSelection = new AsyncProperty<bool>(styleCa);
        IsHovered = new AsyncProperty<bool>(styleCa);
        AsyncPropertyCA<bool> contextCa = new(SetContextAsync);
        Context = new AsyncProperty<bool>(contextCa);
        // Turning interactivity on also forces _canGrab to true and enables right-click grabbing.
        // Turning it off leaves both unchanged. Either way the style is refreshed.
        IsInteractive = new AsyncProperty<bool>(new AsyncPropertyCA<bool>(async () =>
        {
            if (IsInteractive.Value)
            {
                await _canGrab.SetAsync(true, false, true, true);
                AllowGrabOnRightClick = true;
            }

            await SetStyleAsync();
        }));
        _radiusScale = MinArcRadius;
        // Pinning selects the renderer, and unpinning deselects it.
        Pinned = new AsyncProperty<bool>(new AsyncPropertyCA<bool>(async () =>
        {
            if (Pinned.Value)
            {
                await SelectAsync();
            }
            else
            {
                await DeselectAsync();
            }
        }));
        // Built on first access. The true argument makes the Lazy thread-safe, so concurrent first
        // reads create only one UniversalMesh.
        _universalMesh = new Lazy<UniversalMesh>(() => new UniversalMesh(this), true);
        // Defaults to false. Any change asks the target to redraw.
        UseZShadow = new Property<bool>(new PropertyCA<bool>(() => Target.RequestUpdate(), null, false));
    }

    public RendererBase? Parent
    {
        get => _parent;
        // Only the back-reference is swapped here. Registering with the parent's _children happens
        // in Link.
        set => Interlocked.Exchange(ref _parent, value);
    }

    /// <summary>
    /// Recursive over a snapshot of the child keys, with this renderer added last. For A with child
    /// B, where B has child C, the result is C, B, A. Union drops a renderer reached twice.
    /// </summary>
    public IReadOnlyCollection<RendererBase> DescendantsAndSelf => _children.Keys.ToArray().SelectMany(c => c.DescendantsAndSelf).Union(new[] { this }).ToImmutableArray();
    /// <summary>
    /// Same recursion as DescendantsAndSelf, but over the multipart list instead of the linked
    /// children.
    /// </summary>
    public IReadOnlyCollection<RendererBase> PartsAndSelf => _multiparts.SelectMany(c => c.PartsAndSelf).Union(new[] { this }).ToImmutableArray();

    public eDentalObject ReferenceDentalObject { get; set; }

    /// <summary>
    /// When either argument is null the call does nothing. Otherwise the child points to the
    /// parent, and the parent records the child.
    /// </summary>
    public static void Link(RendererBase parent, RendererBase child)
    {
        if (child == null || parent == null)
        {
            return;
        }

        _ = Interlocked.Exchange(ref child._parent, parent);
        _ = parent._children.AddOrUpdate(child, true, (k, v) => true);
    }

    /// <summary>
    /// Links are removed before buffers are freed. First this renderer leaves its parent's set,
    /// then each child's back-reference is cleared and the child is dropped from _children.
    /// Removing entries while enumerating a ConcurrentDictionary is permitted. The buffer deletions
    /// run under GPULock.
    /// </summary>
    protected virtual void DisposeGPUObjects()
    {
        var p = Interlocked.Exchange(ref _parent, null);
        p?._children.TryRemove(this, out _);

        foreach (var child in _children.Keys)
        {
            _ = Interlocked.Exchange(ref child._parent, null);
            _ = _children.TryRemove(child, out _);
        }

        DisposeGeometry();
        lock (GPULock)
        {
            DX_Resource.Delete(ref _oldVertexBuffer);
            DX_Resource.Delete(ref _lookupSampler);
            DX_Resource.Delete(ref _bbb);
            DX_Resource.Delete(ref _vb);
        }
    }

    public void SetWorldTransform(Matrix4x4 transformationMatrix)
    {
        CurrentMoveWorld = transformationMatrix;
    }

    /// <summary>
    /// Resets the world transformation of the object to its original position.
    /// </summary>
    public void ResetWorldTransform()
    {
        CurrentMoveWorld = Matrix4x4.Identity;
    }

    /// <summary>
    /// UpdatePosition runs first so that Position is current when the world-view-projection is
    /// fetched. Pixel coordinates are truncated to integers before picking.
    /// </summary>
    public virtual Ray GetMouseRay(Point point)
    {
        UpdatePosition();

        Matrix4x4 worldViewProj = CurrentMoveWorld * Target.GetWorldViewProjection(Position);
        return Target.GetPickRay(worldViewProj, new Int2((int)point.X, (int)point.Y));
    }

    /// <summary>
    /// Maps normalized device coordinates to pixels, with Y flipped so +1 lands at the top row.
    /// With an 800×600 target, (0, 0.5) becomes (400, 150). Z passes through unchanged.
    /// </summary>
    protected Vector3 ToPixelSpace(Vector3 tempPosition)
    {
        float x = (tempPosition.X + 1.0f) / 2.0f * Target.Width;
        float y = (1.0f - tempPosition.Y) / 2.0f * Target.Height;
        float z = tempPosition.Z;
        return new Vector3(x, y, z);
    }

    public D3DApp Target { get; }
    public eToolObject CurrentToolObject { get; set; }
    public uint? SequenceID { get; set; }
    public bool LineMode { get; protected set; }
    /// <summary>
    /// An orientation check that has never run (null) counts as visible.
    /// </summary>
    public bool IsVisibleCompletely => (_lastVisibleAtOrientation ?? true) && IsVisible;

    /// <summary>
    /// A jaw is taken from either the reference or the current object. When those disagree, the
    /// current object decides. For example, a reference upper and a current lower give No. When
    /// neither side or both sides still match, the result is Maybe.
    /// </summary>
    public ETernary IsUpperJaw
    {
        get
        {
            var up = ReferenceDentalObject.IsUpper() || CurrentDentalObject.IsUpper();
            var dwn = ReferenceDentalObject.IsLower() || CurrentDentalObject.IsLower();
            if (up && dwn)
            {
                up = CurrentDentalObject.IsUpper();
                dwn = CurrentDentalObject.IsLower();
            }

            if (up == dwn)
            {
                return ETernary.Maybe;
            }

            return up ? ETernary.Yes : ETernary.No;
        }
    }

    public bool UpsideDown
    {
        get => _upsideDown;
        set => _upsideDown = value;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so opacity below 1 counts only while the renderer is
    /// visible. Transparent vertices or textures count regardless of visibility.
    /// </summary>
    public bool HasTransparency => IsVisible && _opacity.Value < 1 || HasTransparentVertex || HasTransparentTexture;

    private bool _upsideDown;

    /// <summary>
    /// The event is static, so its handlers receive visibility changes from every renderer.
    /// </summary>
    private async Task OnVisibilityChangedAsync()
    {
        await VisibilityChangedAsync.InvokeAsync(new VisibilityChangedEventArgs(CurrentDentalObject, this));
    }

    public static readonly AsyncEventHandler<VisibilityChangedEventArgs> VisibilityChangedAsync = new();

    /// <summary>
    /// Gets the visible world matrix, which represents the transformation matrix for rendering the object.
    /// </summary>
    public Matrix4x4 VisibleWorld
    {
        // With System.Numerics' row-vector order, a vertex passes through World·PostWorld, then
        // the post effects, then the parent's full visible world. That last step recurses up the
        // Link2Parent chain.
        get
        {
            if (Link2Parent != null)
            {
                return VisibleWorldWithoutPostEffects * AllPostEffects * Link2Parent.VisibleWorld;
            }

            return VisibleWorldWithoutPostEffects * AllPostEffects;
        }
    }

    public virtual Matrix4x4 VisibleWorldWithoutPostEffects => World * PostWorld;

    public Matrix4x4 AllPostEffects => PostEffects0 * PostEffects1;

    public Matrix4x4 RotationSpace => VisibleWorld * Target.GetRotationSpace(Position);
    public RendererBase MoveWith { get; set; }
    public Matrix4x4 World
    {
        get
        {
            // When MoveWith is set, the renderer follows that renderer's visible world and ignores
            // its own _world, though the setter still stores to _world.
            RendererBase mw = MoveWith;
            if (mw != null)
            {
                return mw.VisibleWorld;
            }

            lock (_lockMatrix)
            {
                return _world;
            }
        }
        set
        {
            // The comparison and the update request both happen inside the lock, so concurrent
            // setters cannot both see a stale value.
            lock (_lockMatrix)
            {
                if (_world == value)
                {
                    return;
                }

                _world = value;
                RequestUpdate();
            }
        }
    }

    /// <summary>
    /// Same locked compare-and-update pattern as World. SpreadSetter shifts renderers through
    /// PostEffects1, and PostEffects0 stays untouched by it.
    /// </summary>
    public Matrix4x4 PostEffects0
    {
        get
        {
            lock (_lockMatrix)
            {
                return _postEffects0;
            }
        }
        set
        {
            lock (_lockMatrix)
            {
                if (_postEffects0 == value)
                {
                    return;
                }

                _postEffects0 = value;
                RequestUpdate();
            }
        }
    }

    public Matrix4x4 PostEffects1
    {
        get
        {
            lock (_lockMatrix)
            {
                return _postEffects1;
            }
        }
        set
        {
            lock (_lockMatrix)
            {
                if (_postEffects1 == value)
                {
                    return;
                }

                _postEffects1 = value;
                RequestUpdate();
            }
        }
    }

    private bool _spread;

    /// <summary>
    /// Enabling gives each renderer an occlusion offset and then one common scale factor, stored
    /// together in PostEffects1, and recenters the view on the spread group. Disabling resets
    /// PostEffects1 and clears the center override.
    /// </summary>
    public static void SpreadSetter(IEnumerable<RendererBase> rs, bool value)
    {
        var rsa = rs as RendererBase[] ?? rs.ToArray();
        if (value)
        {
            var minScale = 1f;
            var offsets = new Matrix4x4[rsa.Length];
            for (var i = 0; i < rsa.Length; ++i)
            {
                var r = rsa[i];
                r._spread = true;
                // PostEffects1 is left out, so a spread that is already applied does not affect
                // the new measurement.
                var totalMove = r.VisibleWorldWithoutPostEffects * r.PostEffects0;
                var bb = new QuickBoundingBox(r.ExtVertices.Select(v => Vector3.Transform(v.Position, totalMove))
                    .ToArray());
                var offsetToOcclusion = Matrix4x4.Identity;
                switch (r.IsUpperJaw)
                {
                    case ETernary.Yes:
                        // For an upper jaw, the lowest Z is moved to +5. A box with Min.Z = -12 is
                        // shifted by 17. A lower jaw moves its highest Z to -5, and Maybe gets no
                        // offset.
                        offsetToOcclusion = Matrix4x4.CreateTranslation(0, 0, -bb.Min.Z + 5); //assumes absolute diagonality, a Z flip must be done if not so
                        break;
                    case ETernary.No:
                        offsetToOcclusion = Matrix4x4.CreateTranslation(0, 0, -bb.Max.Z - 5); //assumes absolute diagonality, a Z flip must be done if not so
                        break;
                }

                totalMove = totalMove * offsetToOcclusion;
                // The box is measured again after the offset, because the scale below depends on
                // the shifted extremes.
                bb = new QuickBoundingBox(r.ExtVertices
                    .Select(v => Vector3.Transform(v.Position, totalMove)).ToArray());

                var wvpInv = r.Target.GetWorldViewProjection(r._position);
                var resultScale = 1f;
                switch (r.IsUpperJaw)
                {
                    case ETernary.Yes:
                        var upperTest = new Vector3(0, 0, bb.Max.Z);
                        upperTest = Vector3.Transform(upperTest, wvpInv);
                        // The scale makes the projected Y of the far edge map to 0.8. A projected
                        // Y of 1.6 gives a scale of 0.5. Lower jaws use -0.8 with the minimum Z
                        // instead.
                        resultScale = Math.Abs((new Vector3(0, 0.8f, 0)).Y / upperTest.Y);
                        break;
                    case ETernary.No:
                        var lowerTest = new Vector3(0, 0, bb.Min.Z);
                        lowerTest = Vector3.Transform(lowerTest, wvpInv);
                        resultScale = Math.Abs((new Vector3(0, -0.8f, 0)).Y / lowerTest.Y);
                        break;
                }

                // Capped at 1 so spreading only ever shrinks. The minimum across all renderers is
                // kept so that every one is scaled equally.
                resultScale = Math.Min(resultScale, 1);
                minScale = Math.Min(minScale, resultScale);
                offsets[i] = offsetToOcclusion;
            }

            for (var i = 0; i < rsa.Length; ++i)
            {
                // The offset is applied before the scale, so the shift is scaled along with the
                // geometry.
                rsa[i].PostEffects1 = offsets[i] * Matrix4x4.CreateScale(minScale);
            }

            // VisibleWorld already includes the new PostEffects1 here, so the center is computed
            // from the spread positions of all renderers together.
            var center = rsa.SelectMany(r =>
            {
                var m = r.VisibleWorld;
                return r.ExtVertices.Select(v => Vector3.Transform(v.Position, m));
            }).ComputeBoundingBodyCenter();
            foreach (var r in rsa)
            {
                r.Target.ToCenterOverride = -center;
            }
        }
        else
        {
            // Resets every renderer, whatever offsets or scale the earlier enable applied.
            foreach (var r in rsa)
            {
                r._spread = false;
                r.PostEffects1 = Matrix4x4.Identity;
                r.Target.ToCenterOverride = null;
            }
        }
    }
}
