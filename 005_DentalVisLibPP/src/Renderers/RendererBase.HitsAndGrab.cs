/*
 * Partial part of RendererBase that covers vertex highlighting, merging other renderers' geometry,
 * selection flags, disposal, hit collection and the mouse grab cycle. Hits come in through AddHit
 * under a lock on _hits, are cleared by PrepareForHits and are sorted lazily when a Get*Hit method
 * reads them. MouseGrabStartAsync reads the sender's first, second and last hits to pick a
 * screen-space grab center, caches the grab matrices and pushes the world matrix.
 * MouseGrabReleasedAsync later compares WorldM with the pushed matrix to record an undo step and
 * clears _lastGrab, so a release only acts after a successful start. Reactions run at both ends of
 * a grab, and OnAfterMovingAsync is the shared follow-up after any move.
 */
using System.Numerics;
using static Dental.VisLibPP.Extensions2;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Vortice.DXGI;
using Dental.Utils.MVVM.ManagedProperties;
using Vortice.Mathematics;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Vortice.Direct3D11;
using Dental.VisLibPP.DirectX.Buffers;
using Point = System.Drawing.Point;
using COMException = SharpGen.Runtime.SharpGenException;
using Format = Vortice.DXGI.Format;
using Dental.Utils.Interaction;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dental.VisLibPP.Interaction;

namespace Dental.VisLibPP.Renderers;

public abstract partial class RendererBase : IRendererBase
{
    #region Functions

    public bool HasInteractiveEditing { get; set; }

    #region Colors & Vertices

    /// <summary>
    /// Highlights the given vertices by extending their Value property (can then be accessed from <see cref="Vertex.Value"/>)
    /// and giving it priority over the usually set value. If set to default, usual behavior is restored.
    /// </summary>
    /// <param name="indices">Which vertices to highlight. Each index must be smaller than the number of existing vertices</param>
    /// <param name="value">Value to set</param>
    /// <param name="defaultValue">Value to set by default</param>
    public void HighlightVertices(int[] indices, float value = 1f, float defaultValue = -1f)
    {
        // Every vertex is reset to defaultValue before new highlights are applied, so highlights
        // from an earlier call never remain.
        for (int i = 0; i < Vertices.Length; i++)
        {
            Vertex v = Vertices[i];
            v.Value = defaultValue;
            Vertices[i] = v;
        }
        // A null index array only clears the highlighting, but the buffers are still refilled so
        // the reset reaches the GPU.
        if (indices == null) { FillBuffers(); return; }
        // Duplicate indices just write the same value again. An index at or past Vertices.Length
        // throws before FillBuffers runs.
        foreach (int i in indices)
        {
            Vertex v = Vertices[i];
            v.Value = value;
            Vertices[i] = v;
        }
        FillBuffers();
    }

    protected virtual bool MaterialIsSet => false;
    protected virtual void SetCustomMaterials() { }
    /// <summary>
    /// Takes the arrays and GPU buffers straight from the block and marks the geometry as
    /// block-based. A null block leaves all four members null. FillBuffers is not called here.
    /// </summary>
    protected void SetFromBlock(GeometryBlock b)
    {
        _usesBlockGeometry = true;
        Vertices = b?.Vertices;
        Indices = b?.Indices;
        VertexBuffer = b?.VertexBuffer;
        IndexBuffer = b?.IndexBuffer;
    }


    /// <summary>
    /// This might be a temporary hack, to override per instance the colors defined by the material itself.
    /// Set to null to reset.
    /// </summary>
    public virtual Color3? ForcedDiffuseColor
    {
        get => _forcedDiffuseColor;
        set
        {
            // Comparing the nullable colors means that setting the same color, or null twice, does
            // not request a redraw.
            if (_forcedDiffuseColor == value)
            {
                return;
            }
            _forcedDiffuseColor = value;
            Target.RequestUpdate();
        }
    }

    #endregion

    /// <summary>
    /// Builds this renderer's mesh from the given renderers in world space. Vertices are
    /// transformed by each VisibleWorld matrix and its normal matrix, and indices are offset by the
    /// number of vertices gathered so far. For example, if the first renderer has 100 vertices,
    /// index 5 of the second renderer becomes 105.
    /// </summary>
    public void ComposeOf(IEnumerable<RendererBase> rs)
    {
        List<Vertex> vs = new();
        List<int> ts = new();
        foreach (RendererBase r in rs)
        {
            Matrix4x4 mV = r.VisibleWorld;
            Matrix4x4 mN = Vertex.GetNormalTransformation(mV);
            // The offset is read before this renderer's vertices are added, so its indices point
            // at its own block of vertices.
            int baseEs = vs.Count;
            // A negative result from the transformed Z axis dotted with the PatchedCross of the
            // transformed X and Y axes is treated as a mirroring transform. Mirroring reverses
            // triangle winding, so the second and third indices are swapped to keep faces pointing
            // the same way.
            if (Vector3.Dot(Vector3.TransformNormal(Vector3.UnitZ, mV), Vector3.TransformNormal(Vector3.UnitX, mV).PatchedCross(Vector3.TransformNormal(Vector3.UnitY, mV))) < 0) // mirrored?
            {
                // This steps through ExtIndices in threes, so it expects a triangle list whose
                // length is a multiple of 3.
                for (int i = 0; i < r.ExtIndices.Length; i += 3) // need to flip order of indices before exporting
                {
                    int i0 = r.ExtIndices[i + 0], i1 = r.ExtIndices[i + 1], i2 = r.ExtIndices[i + 2];
                    ts.Add(i0 + baseEs);
                    ts.Add(i2 + baseEs);
                    ts.Add(i1 + baseEs);
                }
            }
            else
            {
                ts.AddRange(r.ExtIndices.Select(e => e + baseEs));
            }

            vs.AddRange(r.ExtVertices.Select(v => v.Transform(ref mV, ref mN)));
        }
        // The previous geometry of this renderer is replaced, not appended to.
        Vertices = vs.ToArray();
        Indices = ts.ToArray();
        FillBuffers();
    }

    /// <summary>
    /// Makes the renderer highlight the given loops over its surface.
    /// Loops are indicated as a sequence of indices into the vertex buffer.
    /// The special value -1 is used to signal the end of a loop (so no more vertices for that loop).
    /// Set to null to remove any highlighting.
    /// </summary>
    public int[] HighlightLoops
    {
        get => _highlightLoops;
        set
        {
            // This is reference equality on arrays, so assigning the same array instance after
            // changing its contents does nothing. A new array is needed.
            if (_highlightLoops == value) { return; }

            // The old index buffer is disposed before a new one is built, so each loop set owns
            // exactly one buffer.
            LoopsIndexBuffer?.Dispose();
            // An empty array is treated like null, so no zero-length buffer is created and the
            // getter returns null.
            if (value?.Length == 0) { value = null; }
            LoopsIndexBuffer = value == null ? null : new DX_Buffer_Index(Target.ImmediateContext, value);
            _highlightLoops = value;
            RequestUpdate();
        }
    }
    #region Declarations

    public bool GlobalSelected
    {
        // Selection is bit value 2 of _flags, and hatching uses bit value 4. For example, _flags =
        // 6 means both are on, and clearing selection leaves 4.
        get => (_flags & 2) != 0;
        set
        {
            uint oldFlags = _flags;
            _flags = value ? _flags | 2u : _flags & ~2u;
            // A redraw is requested only when the bit actually changed.
            if (oldFlags == _flags)
            {
                return;
            }
            Target.RequestUpdate();
        }
    }

    public bool GlobalHatching
    {
        get => (_flags & 4) != 0;
        set
        {
            uint oldFlags = _flags;
            _flags = value ? _flags | 4u : _flags & ~4u;
            if (oldFlags == _flags) { return; }
            Target.RequestUpdate();
        }
    }
    public bool IsDisposed { get; private set; }
    public bool IsDisposing { get; private set; }

    /// <summary>
    /// Dispose has three parts:
    /// 1. Unlink all application specific pointers from me (application will not know me anymore - important!!!)
    /// 2. Delete all common resources 
    /// 3. Delete my unique resources
    /// </summary>
    public async Task DisposeAsync()
    {
        // The guard makes the internal disposal and undo cleanup run once, even if a second call
        // arrives while the first is still awaiting. Removal from the selection and the redraw
        // request below run on every call.
        if (!IsDisposed && !IsDisposing)
        {
            IsDisposing = true;
            await InternalDisposeAsync(true);
            IsDisposed = true;
            // remove instance stored undo code
            D3DAppUndoRedoProvider.Instance.DeleteInformationOf(this);
        }
        await Target.RemoveFromSelectionAsync(this);
        Target.RequestUpdate();
    }

    protected virtual async Task InternalDisposeAsync(bool disposeManagedResources)
    {
        if (!IsDisposed)
        {
            // Sub-parts are disposed concurrently. A null part yields a null task, which is passed
            // on to WhenAllNonNull. The order is parts first, then OnDeletedAsync, unlinking, and
            // GPU objects last.
            await _multiparts.Select(part => part?.DisposeAsync()).WhenAllNonNull();
            if (_multiparts.Count != 0) { _multiparts.Clear(); }
            await OnDeletedAsync();
            Unlink();
            DisposeGPUObjects();
        }
    }

    /// <summary>
    /// Detaches the resource-creation handler from Target.OnInitialize, so a later reinitialization
    /// of the target does not rebuild resources for this renderer.
    /// </summary>
    private void Unlink()
    {
        if (Target != null)
        {
            Target.OnInitialize -= CreateDeviceDependentResources;
        }
    }

    public AsyncEventHandler<object> OnDisposingAsync => _onDisposingAsync;

    #endregion

    #endregion

    #region some will have but not used here!

    // Create new instance and 
    // load renderer geometry stuff
    public static async Task<T> InitRendererAsync<T>(T newRender) where T : RendererBase
    {
        // create new renderer
        T renderer = newRender;
        // Initialize must run before loading. Any non-empty string returned by LoadObjectAsync
        // counts as failure: the renderer is disposed and null is returned instead.
        renderer.Initialize();
        if (!string.IsNullOrEmpty(await renderer.LoadObjectAsync()))
        {
            await renderer.DisposeAsync();
            return null;
        }
        return renderer;
    }

    #endregion

    public void FlipNormals()
    {
        // Swaps the second and third index of every triangle, so (0,1,2) becomes (0,2,1), which
        // reverses the winding. Indices.Length must be a multiple of 3.
        int[] flipped = new int[Indices.Length];
        for (int i = 0; i < Indices.Length; i += 3)
        {
            flipped[i] = Indices[i];
            flipped[i + 2] = Indices[i + 1];
            flipped[i + 1] = Indices[i + 2];
        }
        Indices = flipped;
        FillBuffers();
        Target.RequestUpdate();
    }

    public void AddReaction(Reaction r)
    {
        // Duplicates are ignored, so each reaction is awaited once per grab start and once per
        // release.
        if (_reactions.Contains(r)) { return; }
        _reactions.Add(r);
    }
    public void RemoveReaction(Reaction r)
    {
        _reactions.Remove(r);
    }

    public void AddValidator(Validator v)
    {
        if (_validators.Contains(v)) { return; }
        _validators.Add(v);
    }
    public void RemoveValidator(Validator v)
    {
        _validators.Remove(v);
    }


    /// <summary>
    /// This might be a temporary hack, to lock the item as a whole.
    /// </summary>
    public bool ObjectLocked { get; set; }
    public bool NeedsHitTests { get; protected set; }

    /// <summary>
    /// Add pick hits to this renderer
    /// </summary>
    public void AddHit(RayHit h)
    {
        // Adding a hit marks the collection unsorted, so the next Get*Hit call sorts again. The
        // lock is the same one every hit reader takes.
        lock (_hits) { _hitsSorted = false; _hits.Add(h); }
    }

    public List<RayHit> MassiveHits => _massiveHits;

    /// <summary>
    /// Means the solvers need to do new hit tests for area
    /// </summary>
    public virtual bool NeedsAreaTests => false;

    public virtual bool RequireHeavyGPUComputations => false;

    /// <summary>
    /// Gets/Sets whether the item should snap to some position on an object
    /// </summary>
    public bool SnapToObject { get; set; }

    /// <summary>
    /// Tells whether the renderer sets an alternative rotation center for transformations
    /// </summary>
    public Vector3? LocalPivotPoint { get; set; }
    /// <summary>
    /// Tells whether the renderer sets an alternative rotation axis for transformations
    /// </summary>
    public Vector3? LocalRotationAxis { get; set; }
    /// <summary>
    /// Tells whether the renderer sets an alternative rotation center for transformations in the global coordinate frame
    /// </summary>
    public Vector3? GlobalPivotPoint { get; set; }

    /// <summary>
    /// Sets a static radius for renderers that would otherwise adapt its size to context (ToolObject)
    /// </summary>
    public float? ForceRadius { get; set; }

    /// <summary>
    /// Must run before a new pick pass, otherwise hits from the previous pass mix with new ones.
    /// _massiveHits is cleared outside the lock.
    /// </summary>
    public void PrepareForHits()
    {
        lock (_hits)
        {
            _hitsSorted = false; _hits.Clear();
        }
        _massiveHits.Clear();
    }
    public HitTestResult[] GetHits()
    {
        lock (_hits)
        {
            // Returns an empty array rather than null when nothing was hit. Every result is tagged
            // with this renderer, in the order set by SortHits.
            if (_hits.Count == 0) { return Array.Empty<HitTestResult>(); }
            SortHits();
            return _hits.Select(h => new HitTestResult(h) { Renderer = this }).ToArray();
        }
    }
    public HitTestResult GetFirstHit()
    {
        lock (_hits)
        {
            if (_hits.Count == 0) { return null; }
            SortHits();
            return new HitTestResult(_hits[0]) { Renderer = this };
        }
    }
    public HitTestResult GetLastHit()
    {
        lock (_hits)
        {
            if (_hits.Count == 0) { return null; }
            SortHits();
            return new HitTestResult(_hits[_hits.Count - 1]) { Renderer = this };
        }
    }
    public HitTestResult GetSecondHit()
    {
        lock (_hits)
        {
            if (_hits.Count == 0) { return null; }
            SortHits();
            // With only one hit, the first hit is returned again, so this is non-null whenever any
            // hit exists.
            return new HitTestResult(_hits[_hits.Count == 1 ? 0 : 1]) { Renderer = this };
        }
    }

    /// <summary>
    /// Renderers provide different functionality on hit tests.
    /// By default the first hit is returned.
    /// </summary>
    public virtual HitTestResult HitTest()
    {
        return GetFirstHit();
    }

    public virtual void AdjustInScreenSpace(Ray r)
    {
    }

    public virtual HitTestResult ScreenSpaceHitTest(Ray r)
    {
        // Without an anchor point there is nothing to test in screen space.
        Vector3? anchorPoint = _anchorPoint;
        if (!anchorPoint.HasValue) { return null; }

        Matrix4x4 mWVP = Target.GetWorldViewProjection(Position);
        Vector3 diff = Vector3.Transform(anchorPoint.Value, mWVP) - r.Position;
        diff.Z = 0;
        // Maps pixel coordinates to the -1..1 range with Y flipped: x goes to 2x/Width - 1.
        // TransformNormal below drops the translation, so only the scale remains.
        Matrix4x4 fromNDCToScreen = Matrix4x4.CreateScale(1f / Target.Width, 1f / Target.Height, 0)
            * Matrix4x4.CreateTranslation(-.5f, -.5f, 0) * Matrix4x4.CreateScale(2, -2, 0);
        float eps = HitTestThickness * Target.DPIScale;
        // Turns the pixel tolerance into a per-axis size. For example, with Width 1000 and eps 5
        // the X size is 0.01, so an X offset of 0.008 scales to 0.8 and counts as inside.
        Vector3 scaleSize = Vector3.TransformNormal(new Vector3(eps, eps, 0), fromNDCToScreen);
        // Z is set to 1 because diff.Z is already 0; dividing by a zero Z would produce NaN and
        // spoil Length().
        scaleSize.Z = 1;
        diff /= scaleSize;

        // Dividing by the per-axis size makes this an elliptical test with a radius of eps pixels
        // around the anchor.
        bool inside = diff.Length() <= 1;
        return !inside ? null : new HitTestResult { Renderer = this, Distance = 0, HitMedium = EHitMedium.Point };
    }

    #region Interface

    public virtual async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
    {
        // Per-grab state is reset here so that _moved and _reacted reflect only this grab.
        _axisX = _axisY = _axisZ = GetAxesVisibility();
        _moved = false;
        _reacted = false;
        MutateButtons(source, Target.Constraints.Value);
        if (CanBeInteractedWith)
        {
            // Hit data is read from the renderer that was actually hit; it falls back to this
            // renderer when the hit names none.
            RendererBase sender = source.HitTestResult.Renderer ?? this;
            HitTestResult first = sender.GetFirstHit();
            HitTestResult second = sender.GetSecondHit();
            HitTestResult last = sender.GetLastHit();
            foreach (Reaction r in _reactions)
            {
                // Each reaction is awaited in turn, with the fourth argument true and the fifth
                // false, the reverse of the release call. _reacted becomes true if any reaction
                // returns true.
                bool ok = await r(this, source, source, true, false);
                _reacted |= ok;
            }
            // All three hits are null exactly when the sender has no hits, because second and last
            // fall back when any hit exists. So a grab needs at least one hit.
            if (first != null && second != null && last != null)
            {
                // For example, MiddleInside takes the midpoint between the entry and exit points
                // of the ray. Pivot values not listed keep the previous grab center.
                switch (Target.Pivot.Value)
                {
                    case D3DApp.EPivot.Origin:
                        _lastGrabCenterScreenSpace = Vector3.Transform(Vector3.Zero, sender.ExtFromObjectToScreen);
                        break;
                    case D3DApp.EPivot.Surface:
                        _lastGrabCenterScreenSpace = first.PointScreenSpace;
                        break;
                    case D3DApp.EPivot.MiddleInside:
                        _lastGrabCenterScreenSpace = (first.PointScreenSpace + last.PointScreenSpace) / 2f;
                        break;
                    case D3DApp.EPivot.FirstInside:
                        _lastGrabCenterScreenSpace = (first.PointScreenSpace + second.PointScreenSpace) / 2f;
                        break;
                    case D3DApp.EPivot.ToothRoot:
                        _lastGrabCenterScreenSpace = Vector3.Transform(LibraryPivotPoint, sender.ExtFromObjectToScreen);
                        break;
                    case D3DApp.EPivot.Centroid:
                        _lastGrabCenterScreenSpace = Vector3.Transform(Centroid, sender.ExtFromObjectToScreen);
                        break;
                }
                _lastGrab = source;
                // Screen-to-object composed with VisibleWorld gives screen-to-world. This and the
                // inverses below are cached so later drag steps reuse the matrices from the moment
                // of the grab.
                _lastScreenToWorld = sender.ExtFromScreenToObject * sender.VisibleWorld;
                _lastObjectToWorld = sender.VisibleWorld;
                _lastWorldToObject = Extensions2.InvertM(_lastObjectToWorld);
                _lastAllPostEffectsInv = Extensions2.InvertM(sender.AllPostEffects);
                // The pushed matrix is what PeekWorldM returns on release and in
                // InteractiveScaleTo.
                PushWorldM();
                return EHitMedium.Region;
            }
        }
        return EHitMedium.Nothing;
    }

    /// <summary>
    /// Interaction needs IsInteractive, and also either an editing mode other than Readonly or the
    /// TaperFrontScreenshot tool.
    /// </summary>
    protected bool CanBeInteractedWith => IsInteractive.Value && (Target.EditingModeKind.Value != OnToothObject.EKind.Readonly || CurrentToolObject == eToolObject.TaperFrontScreenshot);

    public virtual Task MouseGrabReleaseUndoChangesAsync(InteractionSource source)
    {
        return Task.CompletedTask;
    }


    /// <summary>
    /// Applies the given transformation on top of the current world matrix and records the previous one for undo.
    /// </summary>
    /// <param name="m">the transformation to apply</param>
    public async Task ApplyTransformationAsync(Matrix4x4 m)
    {
        // The previous matrix is captured before the change so the undo entry can restore it.
        Matrix4x4 oldWorldM = WorldM;

        // An identity transform records a null entry instead of a LocalTransformation.
        if (m.IsIdentity)
        {
            D3DAppUndoRedoProvider.Instance.AddLocalTransformation(this, null);
        }
        else
        {
            LocalTransformation lt = new LocalTransformation
            {
                RendererID = UniqueKey,
                World = oldWorldM
            };
            D3DAppUndoRedoProvider.Instance.AddLocalTransformation(this, lt);
        }
        // With System.Numerics row vectors, m is applied before the old world matrix, that is, in
        // the object's local frame.
        WorldM = m * oldWorldM;

        if (CanBeInteractedWith)
        {
            await OnAfterMovingAsync(false);
        }
    }

    public virtual async Task MouseGrabReleasedAsync(InteractionSource source)
    {
        _axisX = _axisY = _axisZ = GetAxesVisibility();
        D3DAppUndoRedoProvider.Instance.AddLocalTransformation(this, null);
        MutateButtons(source, Target.Constraints.Value);
        if (CanBeInteractedWith && _lastGrab != null)
        {
            HitTestResult lastGrabHit = _lastGrab.HitTestResult;
            // Click-align runs only for a plain click on this renderer, meaning no movement, under
            // the PrintItemClickAlign constraint. It turns the clicked face to point along -Z
            // about the world centroid, then restores the lowest height.
            if (lastGrabHit?.Renderer == this && !_moved && Target.Constraints.Value == D3DApp.EConstraints.PrintItemClickAlign)
            {
                Vector3 normalInWorldSpace = lastGrabHit.FaceNormalInWorldSpace;
                Vector3 lastNormal = -Vector3.UnitZ;
                Matrix4x4 vertWorld = WorldM;
                Vector3 c3 = Vector3.Transform(ComputeCentroidAndRadiusSphere(Vertices.Select(v => v.Position)).XYZ(), vertWorld);
                // The rotation is applied after the current world: the centroid moves to the
                // origin, the object rotates from the face normal to -Z, and the centroid moves
                // back.
                Matrix4x4 rot1 = vertWorld * (Matrix4x4.CreateTranslation(-c3) * RotateFromTo(normalInWorldSpace, lastNormal) * Matrix4x4.CreateTranslation(c3));
                float lowestPointOldZ = float.MaxValue, lowestPointNewZ = float.MaxValue;
                foreach (Vertex v in Vertices)
                {
                    float minzOld = Vector3.Transform(v.Position, vertWorld).Z;
                    float minzRotated = Vector3.Transform(v.Position, rot1).Z;
                    lowestPointOldZ = Math.Min(lowestPointOldZ, minzOld);
                    lowestPointNewZ = Math.Min(lowestPointNewZ, minzRotated);
                }

                // Shifting by the difference keeps the lowest point at its old height. For
                // example, an old lowest Z of -2 and a rotated lowest Z of -5 give a +3 shift.
                WorldM = rot1 * Matrix4x4.CreateTranslation(0, 0, lowestPointOldZ - lowestPointNewZ);
                // Marking the object as moved makes the undo block below record this alignment.
                _moved = true;

                await OnAfterMovingAsync(false);
            }
            foreach (Reaction r in _reactions)
            {
                bool ok = await r(this, _lastGrab, source, false, true);
                _reacted |= ok;
            }
            // The adjusted interactive scale from the drag is committed as the new scale.
            InteractiveScale.Set(InteractiveScaleAdjusted.Value, false, true, true);

            if (_moved)
            {
                Matrix4x4 oldWorldM = PeekWorldM();
                // An unchanged matrix yields a null entry. Otherwise the pushed matrix from grab
                // start is stored for undo.
                if (WorldM == oldWorldM)
                {
                    D3DAppUndoRedoProvider.Instance.AddLocalTransformation(this, null);
                }
                else
                {
                    LocalTransformation lt = new LocalTransformation
                    {
                        RendererID = UniqueKey,
                        World = oldWorldM
                    };
                    D3DAppUndoRedoProvider.Instance.AddLocalTransformation(this, lt);
                }

                if (CanBeInteractedWith)
                {
                    await OnAfterMovingAsync(false);
                }
            }
            // Clearing the grab makes a later release without a new start skip this whole block.
            _lastGrab = null;

            Target.RemoveConnectionLine();
        }
    }

    /// <summary>
    /// Returns false for all the listed print-item constraints and true for any other constraint.
    /// </summary>
    private bool GetAxesVisibility()
    {
        bool showAxesOnFinish = true;
        switch (Target.Constraints.Value)
        {
            case D3DApp.EConstraints.PrintItemArcRotation:
            case D3DApp.EConstraints.PrintItemHeightTranslation:
            case D3DApp.EConstraints.PrintItemRadiusTranslation:
            case D3DApp.EConstraints.PrintItemFreeRotation:
            case D3DApp.EConstraints.PrintItemRotationAroundX:
            case D3DApp.EConstraints.PrintItemRotationAroundY:
            case D3DApp.EConstraints.PrintItemRotationAroundZ:
            case D3DApp.EConstraints.PrintItemScaling:
            case D3DApp.EConstraints.PrintItemPlungerPoint:
            case D3DApp.EConstraints.PrintItemPanning:
            case D3DApp.EConstraints.PrintItemAxisRotation:
            case D3DApp.EConstraints.PrintItemClickAlign:
            case D3DApp.EConstraints.PrintItemConnectorPoint:
            case D3DApp.EConstraints.PrintItemAddRemoveConnector:
                showAxesOnFinish = false;
                break;
        }
        return showAxesOnFinish;
    }

    /// <summary>
    /// After you've modified an object call this.<br />
    /// Enforces symmetry if required, optionally shows the axes, updates the matrix conversion and raises AfterMovingAsync.
    /// </summary>
    public virtual async Task OnAfterMovingAsync(bool showAxes = true)
    {
        // Symmetry is enforced first, so the axes display, the matrix conversion and the
        // AfterMovingAsync handlers all see the corrected matrix.
        if (_forceSymmetry) { EnforceSymmetry(); }
        if (showAxes) { await Target.ShowAxesOfAsync(this); }
        SetMatrixConversion(0);
        await AfterMovingAsync.InvokeAsync(this);
    }

    public void EnforceSymmetry()
    {
        Matrix4x4 vertWorld = WorldM;
        // M41 is the X translation in System.Numerics, so zeroing it keeps the object on the x = 0
        // plane.
        vertWorld.M41 = 0; // force symmetry around 00
        Vector3 normal = Vector3.UnitX;
        Vector3 newNormal = Vector3.TransformNormal(normal, vertWorld);
        // The transformed X axis is negated unless UpsideDown is set, and that decides the target
        // of the appended rotation.
        if (!UpsideDown) { newNormal *= -1; }
        vertWorld *= RotateFromTo(normal, newNormal, true);
        // The appended matrix can change the translation row, so the X translation is zeroed
        // again.
        vertWorld.M41 = 0; // force symmetry around 00
        WorldM = vertWorld;
    }

    #region InteractiveScale

    public void InteractiveScaleTo(float newScale)
    {
        // Changes under 0.01 % are ignored. For example, going from 2.0 to 2.0001 gives a ratio of
        // 1.00005 and returns early.
        if (Math.Abs(newScale / InteractiveScale.Value - 1) <= 0.0001f) { return; }
        Matrix4x4 oldWorldM = PeekWorldM();
        // The pivot is LocalPivotPoint, or the local origin, placed in world space with the pushed
        // matrix.
        Vector3 pivot = Vector3.Transform(LocalPivotPoint ?? Vector3.Zero, oldWorldM);



        (Matrix4x4 ws, float s) = ComputeScaling(oldWorldM, pivot, newScale / InteractiveScaleAdjusted.Value);
        // ComputeScaling receives the ratio to InteractiveScaleAdjusted and returns the scaled
        // matrix together with the factor s that it applied.
        oldWorldM = ws;
        // The adjusted scale becomes InteractiveScale times s, and InteractiveScale is then set to
        // that same value, so both agree.
        InteractiveScaleAdjusted.Set(InteractiveScale.Value * s, false, true, true);
        InteractiveScale.Set(InteractiveScaleAdjusted.Value, false, true, true);

        // The result comes from the pushed matrix, not the current WorldM, so repeated calls
        // during a drag do not stack on one another.
        WorldM = oldWorldM;
    }

    #endregion

    #endregion
}
