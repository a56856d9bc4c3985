/*
 * Builds the 3D application's state inside the constructor. It creates the managed properties for
 * transforms, permissions, brushing, vertex selection, editing mode, constraints and undo/redo.
 * Their change callbacks mostly request a redraw, and a few drive the vertex-selection and
 * direct-interaction workflows through the fields declared here. It then creates the render
 * collections, one ViewSettings object per renderer position, the event dispatcher and the
 * texture, material and geometry managers, in dependency order. It also subscribes to busy-message
 * and theme changes and fills sine and cosine lookup tables for circles of 50 and 16 steps.
 */
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.Application3D;

/// <inheritdoc cref="Dental.Utils.Graphics.ID3DApp" />
/// <inheritdoc cref="DirectX.Controls.D3DAppSwapChainPanelTarget" />
/// <inheritdoc cref="Utils.Core.IUndoRedoProvider" />
public partial class D3DApp : Dental.VisLibPP.DirectX.Controls.D3DAppSwapChainPanelTarget, Utils.Graphics.ID3DApp, Dental.Utils.Core.IUndoRedoProvider
{
    /// <summary>
    /// Called when user cancelled the boundary selection.
    /// </summary>
    public readonly Utils.Core.Async.AsyncEventHandler BoundarySelectionCancelledAsync = new();

    /// <summary>
    /// Called when user completed the boundary selection.
    /// </summary>
    public readonly Utils.Core.Async.AsyncEventHandler<BoundarySelection[]> BoundarySelectionCompletedAsync = new();

    /// <summary>
    /// Keyed map of integer sets for boundary selection; the RequestedNumberOfPoints callback in
    /// the constructor empties it whenever the requested point count changes.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>> _boundarySelection = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>>();
    /// <summary>
    /// Screen-space points collected while brushing.
    /// </summary>
    private readonly System.Collections.Generic.List<System.Numerics.Vector2> _brushNodes = new System.Collections.Generic.List<System.Numerics.Vector2>();

    /// <summary>
    /// Called when user completed brushing.
    /// </summary>
    public readonly Utils.Core.Async.AsyncEventHandler<System.Tuple<Dental.VisLibPP.Renderers.RendererBase, System.Numerics.Matrix4x4, System.Numerics.Vector2[], System.Numerics.Vector2>> BrushDrawnAsync = new();

    /// <summary>
    /// Notifies when the Clipping planes changes.
    /// </summary>
    public Utils.Core.Async.AsyncEventHandler<System.Collections.Generic.IReadOnlyCollection<ClippingPlane>> ClippingPlanesChanged = new();

    /// <summary>
    /// Clipping planes held by this instance, with a reader/writer lock declared next to them.
    /// </summary>
    private readonly System.Collections.Generic.List<ClippingPlane> _clippingPlanes = new System.Collections.Generic.List<ClippingPlane>();

    private readonly System.Threading.ReaderWriterLockSlim _clippingPlanesLock = new System.Threading.ReaderWriterLockSlim();

    /// <summary>
    /// Legend value range defaults to -1 through 1, with a scale of 1.
    /// </summary>
    private double _legendMax = 1.0;

    private double _legendMin = -1.0;

    private double _legendScale = 1.0;

    /// <summary>
    /// Legend bounds start from DefaultLegendBoundsH, next to a horizontal default orientation.
    /// </summary>
    private System.Drawing.RectangleF _colorLegendBounds = DefaultLegendBoundsH;

    private ELegendOrientation _legendOrientation = ELegendOrientation.Horizontal;

    private int _legendFillingMode = 1;

    private bool _legendShowLabels = true;

    /// <summary>
    /// Holds titles and descriptions of renderers in each of available positions (views).
    /// </summary>
    protected readonly System.Collections.Generic.Dictionary<Utils.Interaction.ERendererPosition, ViewSettings> ViewMapping = new System.Collections.Generic.Dictionary<Utils.Interaction.ERendererPosition, ViewSettings>();

    /// <summary>
    /// Holds a value a value determining if the 3d renderings should be displayed in this instance of the 3D application.
    /// </summary>
    private volatile bool _displayRenderings = true;

    /// <summary>
    /// Starts at the zero vector.
    /// </summary>
    private System.Numerics.Vector3 _toCenter = System.Numerics.Vector3.Zero;

    /// <summary>
    /// Value by which each mouse integration step would be scaled (multiplied).
    /// </summary>
    public float GlobalScalingFactor = 0.015f;

    private readonly System.Collections.Generic.HashSet<Dental.VisLibPP.Renderers.RendererBase> _captureRs = new System.Collections.Generic.HashSet<Dental.VisLibPP.Renderers.RendererBase>();

    /// <summary>
    /// Config item which defines if the picture generated for renderings should contain a note that it's a preview, and about the build version.
    /// </summary>
    protected bool CfgVersionNote { get; } = Utils.BrandManagement.BrandConfig.GetBrandConfigBooleanValue("ShowVersionNote");

    /// <summary>
    /// Readonly float set to 0.02.
    /// </summary>
    private readonly float DefaultZSize = 0.02f;

    private readonly object _hitTestLock = new object();

    /// <summary>
    /// Maps unsigned integer keys to renderers, with _hitTestLock declared next to it.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<uint, Dental.VisLibPP.Renderers.RendererBase> _hitLookup = new System.Collections.Generic.Dictionary<uint, Dental.VisLibPP.Renderers.RendererBase>();

    private readonly System.Collections.Generic.List<Dental.VisLibPP.Renderers.RendererBase> _interactionState = new System.Collections.Generic.List<Dental.VisLibPP.Renderers.RendererBase>();

    /// <summary>
    /// Called after the Direct manipulation is process.
    /// </summary>
    public readonly Dental.Utils.Core.Async.AsyncEventHandler AfterManipulatedAsync = new();
    /// <summary>
    /// Invoked after a manipulation has been performed on one or more renderers.
    /// </summary>
    public readonly Dental.Utils.Core.Async.AsyncEventHandler<System.Tuple<Dental.VisLibPP.Renderers.RendererBase[], bool>> AfterManipulationMadeAsync = new();

    /// <summary>
    /// Called after a direct manipulation of renderers has stopped.
    /// </summary>
    public readonly Dental.Utils.Core.Async.AsyncEventHandler<Dental.VisLibPP.Renderers.RendererBase[]> AfterManipulationStoppedAsync = new();

    /// <summary>
    /// Invoked every time any interaction is made to the 3D.
    /// </summary>
    public readonly Dental.Utils.Core.Async.AsyncEventHandler<Dental.VisLibPP.Renderers.RendererBase[]> AfterInteractionMadeAsync = new();

    /// <summary>
    /// Called after a Undo or Redo was done.
    /// </summary>
    public readonly Dental.Utils.Core.Async.AsyncEventHandler<Dental.VisLibPP.Renderers.RendererBase[]> AfterUndoRedoAsync = new();

    /// <summary>
    /// Point of reference for direct manipulation Translation, Rotation, Scaling.
    /// </summary>
    public readonly Dental.Utils.MVVM.ManagedProperties.Property<EPivot> Pivot = new(new Dental.Utils.MVVM.ManagedProperties.PropertyCA<EPivot>(null, EPivot.ToothRoot));

    /// <summary>
    /// Holds the status of visibility of upper jaw.
    /// </summary>
    public readonly Dental.Utils.MVVM.ManagedProperties.Property<bool> HasUpperJawVisible = new();

    /// <summary>
    /// Holds the status of visibility of lower jaw.
    /// </summary>
    public readonly Dental.Utils.MVVM.ManagedProperties.Property<bool> HasLowerJawVisible = new();

    /// <summary>
    /// Per-renderer matrices for direct interaction; no constructor callback touches this map.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<Dental.VisLibPP.Renderers.RendererBase, System.Numerics.Matrix4x4> _directInteractionToPivot = new System.Collections.Generic.Dictionary<Dental.VisLibPP.Renderers.RendererBase, System.Numerics.Matrix4x4>();

    /// <summary>
    /// Per-renderer matrices; the Constraints callback clears this map whenever direct interaction
    /// is entered or left.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<Dental.VisLibPP.Renderers.RendererBase, System.Numerics.Matrix4x4> _directInteractionUndo = new System.Collections.Generic.Dictionary<Dental.VisLibPP.Renderers.RendererBase, System.Numerics.Matrix4x4>();

    /// <summary>
    /// Pending per-renderer matrices; when direct interaction ends, the Constraints callback copies
    /// these entries and passes them to CommitCoreAsync before clearing the map.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<Dental.VisLibPP.Renderers.RendererBase, System.Numerics.Matrix4x4> _directInteractionUndoDelayed = new System.Collections.Generic.Dictionary<Dental.VisLibPP.Renderers.RendererBase, System.Numerics.Matrix4x4>();

    /// <summary>
    /// Screen-space points collected while lassoing.
    /// </summary>
    private readonly System.Collections.Generic.List<System.Numerics.Vector2> _lassoNodes = new System.Collections.Generic.List<System.Numerics.Vector2>();

    /// <summary>
    /// Called when user completed lassoing.
    /// </summary>
    public readonly Dental.Utils.Core.Async.AsyncEventHandler<System.Tuple<Dental.VisLibPP.Renderers.RendererBase, System.Numerics.Matrix4x4, System.Numerics.Vector2[]>> LassoDrawnAsync = new();

    private readonly System.Collections.Generic.HashSet<Dental.VisLibPP.Renderers.RendererBase> _selectedObjects = new System.Collections.Generic.HashSet<Dental.VisLibPP.Renderers.RendererBase>();

    /// <summary>
    /// Holds the renderers currently selected in Selection mode.
    /// </summary>
    public readonly Dental.Utils.MVVM.ManagedProperties.PropertyA<Dental.VisLibPP.Renderers.RendererBase> SelectedRenderers = new();

    /// <summary>
    /// Invoked when the selection changes.
    /// </summary>
    public readonly Dental.Utils.Core.Async.AsyncEventHandler<Dental.VisLibPP.Renderers.RendererBase[]> SelectionChangedAsync = new();

    private readonly object _ssLock = new object();

    /// <summary>
    /// Vertex indices held as a set, so adding the same index twice keeps one entry.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<int> _selectedVertices = new System.Collections.Generic.HashSet<int>();

    /// <summary>
    /// Called when user interacted with the the Vertex selection.
    /// </summary>
    public readonly Dental.Utils.Core.Async.AsyncEventHandler<System.Tuple<Dental.VisLibPP.Renderers.RendererBase, System.Collections.Generic.IEnumerable<int>, Dental.VisLibPP.Interaction.InteractionSource>> VertexSelectionDoneAsync = new();

    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    private int[] _previousState = global::System.Array.Empty<int>();

    /// <summary>
    /// Creates the 3D application rendering into the given swap chain panel.
    /// </summary>
    /// <param name="panel">Panel that hosts the swap chain.</param>
    public D3DApp(Microsoft.UI.Xaml.Controls.SwapChainPanel panel) : base(panel)
    {
        // Starts at BrushVisible, and any change runs UpdateVertexSelectionMethodAsync, the same
        // callback that VerticesSelection uses below.
        RegionVerticesSelection = new AsyncProperty<OnToothObject.EVerticesSelection>(new AsyncPropertyCA<OnToothObject.EVerticesSelection>(UpdateVertexSelectionMethodAsync, null, OnToothObject.EVerticesSelection.BrushVisible, false));
        ActualSplitUpperAndLower = new Property<bool>();
        InteractionPosition = new Property<System.Numerics.Vector4>(new PropertyCA<System.Numerics.Vector4>(RequestUpdate, null, default));
        ScalingMin = new Property<decimal?>();
        ScalingMax = new Property<decimal?>();

        // All nine transform properties send changes to Respond2DirectInteraction; translation and
        // rotation default to zero and scaling to one, which is the identity state that IsIdentity
        // tests for.
        TranslationX = new Property<decimal>(new PropertyCA<decimal>(Respond2DirectInteraction, null, decimal.Zero));
        TranslationY = new Property<decimal>(new PropertyCA<decimal>(Respond2DirectInteraction, null, decimal.Zero));
        TranslationZ = new Property<decimal>(new PropertyCA<decimal>(Respond2DirectInteraction, null, decimal.Zero));
        RotationX = new Property<decimal>(new PropertyCA<decimal>(Respond2DirectInteraction, null, decimal.Zero));
        RotationY = new Property<decimal>(new PropertyCA<decimal>(Respond2DirectInteraction, null, decimal.Zero));
        RotationZ = new Property<decimal>(new PropertyCA<decimal>(Respond2DirectInteraction, null, decimal.Zero));
        // The second constructor argument coerces incoming values; ClampScaling keeps each scale
        // factor inside the ScalingMin/ScalingMax range, which these properties read when a value
        // is set.
        ScalingX = new Property<decimal>(new PropertyCA<decimal>(Respond2DirectInteraction, ClampScaling, decimal.One));
        ScalingY = new Property<decimal>(new PropertyCA<decimal>(Respond2DirectInteraction, ClampScaling, decimal.One));
        ScalingZ = new Property<decimal>(new PropertyCA<decimal>(Respond2DirectInteraction, ClampScaling, decimal.One));

        // Each permission and arrow flag defaults to false, and a change only requests a redraw.
        CanTranslateX = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        CanTranslateY = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        CanTranslateZ = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        CanRotateX = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        CanRotateY = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        CanRotateZ = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        CanScaleX = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        CanScaleY = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        CanScaleZ = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        HideArrows = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        HideArrows2 = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));

        // Brush size is coerced into the range 1 to 200 (0 becomes 1, 500 becomes 200) and
        // defaults to 10; changes call RequestSlimUpdate instead of RequestUpdate.
        BrushSize = new Property<int>(new PropertyCA<int>(RequestSlimUpdate, (int value, PropertyBase<int> self) => System.Math.Min(200, System.Math.Max(1, value)), 10));
        SplitUpperAndLower = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        RequestedNumberOfPoints = new Property<int>(new PropertyCA<int>(() =>
        {
            // Any stored boundary selection is dropped once the point count changes, so old
            // selections do not mix with the new count.
            _boundarySelection.Clear();
            RequestUpdate();
            // The selection popup is refreshed only when boundary selection is on and a popup ID
            // has been set (nonzero).
            if (BoundarySelectionEnabled && _messagePopupID != 0)
            {
                UpdateSelectionPopup();
            }
        }, null, 0));

        // On change, vertex selection is reset on the previous renderer, so switching renderers
        // drops the old renderer's selection.
        VertexSelectionRenderer = new Property<RendererBase>(new PropertyCA<RendererBase>((bool enforce, bool fromCode, RendererBase previous, RendererBase current) => ResetVertexSelection(previous), null, null));
        StickySelection = new Property<bool>();
        InvertedSelectionMode = new Property<bool>();
        SelectionColor = new Property<int>(new PropertyCA<int>(RequestUpdate, null, DefaultSelectionColor));
        SelectionColorOverride = new Property<bool>(new PropertyCA<bool>(RequestUpdate, null, false));
        HatchingColor = new Property<int>(new PropertyCA<int>(RequestUpdate, null, DefaultHatchingColor));
        // Setting a dental object resolves its renderer with GetRenderer and pushes it into
        // VertexSelectionRenderer, and the next line links the two properties.
        VertexSelectionDO = new Property<Dental.VisLibPP.Core.eDentalObject>(new PropertyCA<Dental.VisLibPP.Core.eDentalObject>((bool enforce, bool fromCode, Property<Dental.VisLibPP.Core.eDentalObject> self) =>
            VertexSelectionRenderer.Set(this.GetRenderer<RendererBase>(self.Value), false, true, true), null, Dental.VisLibPP.Core.eDentalObject.Null));
        Dental.Utils.Extensions.AddLinkedProperty<Dental.VisLibPP.Core.eDentalObject>(VertexSelectionDO, VertexSelectionRenderer);

        // Switching the selection method runs in a fixed order: an active boundary selection is
        // cancelled and awaited first, then the selection objects are released, and only then can
        // a new boundary selection start.
        VertexSelectionMethod = new AsyncProperty<EVertexSelectionMethod>(new AsyncPropertyCA<EVertexSelectionMethod>(async (EVertexSelectionMethod previous, EVertexSelectionMethod current) =>
        {
            if (previous == EVertexSelectionMethod.Boundary)
            {
                // On leaving Boundary, _oldMethod records the method being switched to.
                _oldMethod = VertexSelectionMethod.Value;
                await CancelBoundarySelectionAsync();
            }
            ReleaseSelectionObjects(true);
            if (VertexSelectionMethod.Value == EVertexSelectionMethod.Boundary)
            {
                // On entering Boundary, _oldMethod records the method that was active before it.
                _oldMethod = previous;
                StartBoundarySelection();
            }
        }, null, EVertexSelectionMethod.NoSelection, false));

        HideObjectsOnOrientation = new Property<bool>(new PropertyCA<bool>((bool enforce, bool code, Property<bool> self) => RequestUpdate(), null, false));

        // Defaults to TranslationRotation, and ValidateEditingMode turns null into that same
        // default; a change only requests a redraw.
        EditingMode = new AsyncProperty<OnToothObject>(new AsyncPropertyCA<OnToothObject>(() =>
        {
            RequestUpdate();
            return Task.CompletedTask;
        }, ValidateEditingMode, TranslationRotation, false));
        // Derived from EditingMode, so it cannot be set independently; a null mode reads as
        // NoContact.
        EditingModeKind = new AsyncProperty<OnToothObject.EKind>(AsyncAutoCompute.Get<OnToothObject.EKind, OnToothObject>(EditingMode, a => a?.Kind ?? OnToothObject.EKind.NoContact, () => Task.CompletedTask));
        // Derived from EditingMode, with null read as Nothing; each recomputed value runs
        // UpdateVertexSelectionMethodAsync.
        VerticesSelection = new AsyncProperty<OnToothObject.EVerticesSelection>(AsyncAutoCompute.Get<OnToothObject.EVerticesSelection, OnToothObject>(EditingMode, a => a?.VerticesSelection ?? OnToothObject.EVerticesSelection.Nothing, UpdateVertexSelectionMethodAsync));

        // The four undo/redo properties mirror the shared provider's values but are gated by its
        // Track flag: while Track is false, CanUndo and CanRedo read false and the captions read
        // empty.
        D3DAppUndoRedoProvider undoRedoProvider = D3DAppUndoRedoProvider.Instance;
        CanUndo = new Property<bool>(AutoCompute.Get<bool, bool, bool>(undoRedoProvider.Track, undoRedoProvider.CanUndo, (trackLocalTransformations, canUndo) => trackLocalTransformations && canUndo));
        UndoCaption = new Property<string>(AutoCompute.Get<string, bool, string>(undoRedoProvider.Track, undoRedoProvider.UndoCaption, (trackLocalTransformations, undoCaption) => trackLocalTransformations ? undoCaption : string.Empty));
        CanRedo = new Property<bool>(AutoCompute.Get<bool, bool, bool>(undoRedoProvider.Track, undoRedoProvider.CanRedo, (trackLocalTransformations, canRedo) => trackLocalTransformations && canRedo));
        RedoCaption = new Property<string>(AutoCompute.Get<string, bool, string>(undoRedoProvider.Track, undoRedoProvider.RedoCaption, (trackLocalTransformations, redoCaption) => trackLocalTransformations ? redoCaption : string.Empty));

        Constraints = new Property<EConstraints>(new PropertyCA<EConstraints>((bool _, bool __, EConstraints previous, EConstraints current) =>
        {
            // The three DirectInteraction constraint values count as direct interaction; all other
            // values do not.
            bool wasDirectInteraction = previous == EConstraints.DirectInteractionRotation || previous == EConstraints.DirectInteractionScaling || previous == EConstraints.DirectInteractionTranslation;
            bool isDirectInteraction = current == EConstraints.DirectInteractionRotation || current == EConstraints.DirectInteractionScaling || current == EConstraints.DirectInteractionTranslation;
            // Entering direct interaction starts from empty undo maps before
            // StartDirectInteraction runs.
            if (!wasDirectInteraction && isDirectInteraction)
            {
                _directInteractionUndo.Clear();
                _directInteractionUndoDelayed.Clear();
                StartDirectInteraction();
            }
            if (wasDirectInteraction && !isDirectInteraction)
            {
                // The pending entries are copied to an array before the map is cleared on the next
                // lines; the background commit runs later and would otherwise find the map empty.
                System.Collections.Generic.KeyValuePair<RendererBase, System.Numerics.Matrix4x4>[] pairs = System.Linq.Enumerable.ToArray(_directInteractionUndoDelayed);
                _directInteractionUndo.Clear();
                _directInteractionUndoDelayed.Clear();
                ResetDirectInteraction();
                if (pairs.Length > 0)
                {
                    // The commit runs on the thread pool and is not awaited, so this callback
                    // returns before the commit finishes; nothing is committed when there were no
                    // pending entries.
                    Task.Run(() => CommitCoreAsync(pairs));
                }
            }
            // Switching from one direct mode to another commits only if the previous mode left
            // non-identity values; for example, leaving translation with TranslationX = 2 for
            // rotation sets translated to true and starts a commit.
            if (wasDirectInteraction && isDirectInteraction)
            {
                bool translated = previous == EConstraints.DirectInteractionTranslation && (TranslationX.Value != 0.0m || TranslationY.Value != 0.0m || TranslationZ.Value != 0.0m);
                bool rotated = previous == EConstraints.DirectInteractionRotation && (RotationX.Value != 0.0m || RotationY.Value != 0.0m || RotationZ.Value != 0.0m);
                bool scaled = previous == EConstraints.DirectInteractionScaling && (ScalingX.Value != 1.0m || ScalingY.Value != 1.0m || ScalingZ.Value != 1.0m);
                if (translated || rotated || scaled)
                {
                    Task.Run(() => CommitDirectInteractionAsync());
                }
            }
            // A redraw is requested on every constraint change, whichever branch ran.
            RequestUpdate();
        }, ValidateConstraints, EConstraints.Default));

        // True for every constraint outside direct interaction; inside one, only the active mode's
        // three axes are checked, so scaling with ScalingY = 1.5 gives false even if translations
        // are nonzero.
        IsIdentity = new Property<bool>(AutoCompute.Get<bool, EConstraints, decimal, decimal, decimal, decimal, decimal, decimal, decimal, decimal, decimal>(
            Constraints, TranslationX, TranslationY, TranslationZ, RotationX, RotationY, RotationZ, ScalingX, ScalingY, ScalingZ,
            (c, tx, ty, tz, rx, ry, rz, sx, sy, sz) => c switch
            {
                EConstraints.DirectInteractionTranslation => tx == decimal.Zero && ty == decimal.Zero && tz == decimal.Zero,
                EConstraints.DirectInteractionRotation => rx == decimal.Zero && ry == decimal.Zero && rz == decimal.Zero,
                EConstraints.DirectInteractionScaling => sx == decimal.One && sy == decimal.One && sz == decimal.One,
                _ => true,
            }));

        // The render collections and the three named views are created before ViewMapping is
        // filled, because the mapping stores those same view instances.
        DList = new RenderDictionary<Dental.VisLibPP.Core.eDentalObject>(this);
        WList = new RenderSet<Dental.VisLibPP.Widget.WidgetBase>(this);
        VList = new RenderSet<RendererBase>(this);
        TList = new RenderDictionary<Dental.Utils.eToolObject>(this);
        GlobalView = new ViewSettings(this);
        LowerHalfView = new ViewSettings(this);
        UpperHalfView = new ViewSettings(this);
        // ViewMapping gets eleven positions; Global, LowerHalf and UpperHalf share the objects
        // held in the named view properties, and the others get fresh ViewSettings. Dictionary.Add
        // throws if a position is added twice.
        ViewMapping.Add(Utils.Interaction.ERendererPosition.Global, GlobalView);
        ViewMapping.Add(Utils.Interaction.ERendererPosition.LowerHalf, LowerHalfView);
        ViewMapping.Add(Utils.Interaction.ERendererPosition.UpperHalf, UpperHalfView);
        ViewMapping.Add(Utils.Interaction.ERendererPosition.LeftHalf, new ViewSettings(this));
        ViewMapping.Add(Utils.Interaction.ERendererPosition.RightHalf, new ViewSettings(this));
        ViewMapping.Add(Utils.Interaction.ERendererPosition.LeftLowerQuadrant, new ViewSettings(this));
        ViewMapping.Add(Utils.Interaction.ERendererPosition.LeftUpperQuadrant, new ViewSettings(this));
        ViewMapping.Add(Utils.Interaction.ERendererPosition.ScannerSnapshot, new ViewSettings(this));
        ViewMapping.Add(Utils.Interaction.ERendererPosition.RightLowerQuadrant, new ViewSettings(this));
        ViewMapping.Add(Utils.Interaction.ERendererPosition.RightUpperQuadrant, new ViewSettings(this));
        ViewMapping.Add(Utils.Interaction.ERendererPosition.RightLowerSedecimant, new ViewSettings(this));

        ForbidLeftMouseRotation = true;
        // The event dispatcher is created before MessengerRegistration is called.
        EventDispatcher = new Dental.VisLibPP.Interaction.EventDispatcher(this);
        MessengerRegistration();
        // The managers are built in dependency order: textures first, materials with the texture
        // manager, then geometry with both and a default device value.
        TextureManager = new Dental.VisLibPP.FileFormats.TextureManager(this, null);
        MaterialManager = new Dental.VisLibPP.FileFormats.MaterialManager(this, null, TextureManager);
        GeometryManager = new Dental.VisLibPP.FileFormats.GeometryManager(this, default(Dental.VisLibPP.DirectX.DX_Device), MaterialManager, TextureManager);
        // Busy-message visibility changes and soft-lock changes go to the same handler.
        Dental.Utils.BusyMessage.IsShownChanged += BusyMessage_IsShownChanged;
        Dental.Utils.BusyMessage.SoftLockScreenChanged += BusyMessage_IsShownChanged;
        // Theme changes request a redraw.
        Dental.Utils.MVVM.Themer.Instance.Add(new System.Action(RequestUpdate));

        // Unit-circle lookup table with 50 samples spaced Tau/50 (7.2 degrees) apart; the last
        // sample sits at 352.8 degrees, so the starting point is not repeated.
        int circleSteps = 50;
        _sinSeq0 = new float[circleSteps];
        _cosSeq0 = new float[circleSteps];
        for (int i = 0; i < circleSteps; i++)
        {
            _sinSeq0[i] = System.MathF.Sin(System.MathF.Tau * i / circleSteps);
            _cosSeq0[i] = System.MathF.Cos(System.MathF.Tau * i / circleSteps);
        }

        // Smaller table with 16 samples spaced 22.5 degrees apart, again without repeating the
        // starting point.
        int smallCircleSteps = 16;
        _sinSeq1 = new float[smallCircleSteps];
        _cosSeq1 = new float[smallCircleSteps];
        for (int i = 0; i < smallCircleSteps; i++)
        {
            _sinSeq1[i] = System.MathF.Sin(System.MathF.Tau * i / smallCircleSteps);
            _cosSeq1[i] = System.MathF.Cos(System.MathF.Tau * i / smallCircleSteps);
        }

        decimal ClampScaling(decimal value, PropertyBase<decimal> self)
        {
            // The lower bound is ScalingMin or 0.01 when it is null, and the upper bound is
            // ScalingMax or decimal.MaxValue. With no limits set, 0 becomes 0.01. If ScalingMin is
            // 2 and ScalingMax is 1, then 0.5 becomes 1, because the upper bound is applied last.
            return System.Math.Min(System.Math.Max(value, ScalingMin.Value ?? 0.01m), ScalingMax.Value ?? decimal.MaxValue);
        }

        EConstraints ValidateConstraints(EConstraints value, PropertyBase<EConstraints> self)
        {
            // Undefined is rejected by keeping the current value; every other constraint value
            // passes through unchanged.
            if (value != EConstraints.Undefined)
            {
                return value;
            }
            return self.ReadonlyValue;
        }

        // Null falls back to TranslationRotation, which may itself be null; EditingModeKind and
        // VerticesSelection read a null mode as NoContact with no vertex selection.
        OnToothObject ValidateEditingMode(OnToothObject value, PropertyBase<OnToothObject> self)
        {
            return value ?? TranslationRotation;
        }
    }
}
