/*
 * Declares the state of a 3D dental view and implements three mouse-driven selection modes on top
 * of it. That state covers renderer collections, GPU buffers, hit-test arrays, interaction and
 * legend settings, and static hook delegates. Boundary selection uses left clicks to pick, and
 * right clicks to drop, loops of the curve under the cursor, keyed by their index; once
 * RequestedNumberOfPoints loops are held, they go to BoundarySelectionCompletedAsync and the set
 * is emptied. Brush selection collects stroke points over successive InteractionSource calls and
 * snapshots the prior selection when called with start set. On the last call it renders the target
 * mesh into a per-vertex counter buffer under RenderLock, reads it back and merges it with that
 * snapshot. Connected-component selection forwards left clicks to CCSelectionAsync, and each
 * process method returns whether it consumed the interaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Widget;
using Nito.AsyncEx;
using Vortice.Direct3D11;
using Vortice.Mathematics;
using Point = Windows.Foundation.Point;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// Application for 3D rendering of different objects (tooth, surrounding tissue, drill...) in an extra window.
    /// </summary>
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        #region Properties

        #region Boundary Selection
        /// <summary>
        /// Number of loops the boundary selection waits for; once the selection holds at least this
        /// many entries, the completion handler runs. A value of zero or less completes on the
        /// first interaction that hits a loop, even with an empty selection.
        /// </summary>
        public readonly Property<int> RequestedNumberOfPoints;

        /// <summary>
        /// _localBoundary is reassigned from _globalBoundary on each boundary interaction and reset
        /// to null whenever the selection is empty.
        /// </summary>
        private CorelessCurveRenderer _localBoundary, _bridgeRenderer;

        /// <summary>
        /// Starts at -1 before any popup has been added; RemovePopup takes it by reference.
        /// </summary>
        private int _messagePopupID = -1;
        /// <summary>
        /// Copy of BrushSize taken when a stroke starts, so changing BrushSize mid-stroke does not
        /// alter the brush radius or scissor margin of that stroke.
        /// </summary>
        private int _brushSize;
        public readonly Property<int> BrushSize;
        #endregion


        private const int ClippingPlaneMultiplier = 2;

        public const float LegendFontSize = 14f;

        private uint _colorLegendTextureID;

        private double _legendBias;
        private double? _legendFocus;
        private double? _legendLog;
        private bool _legendReverse;

        /// <summary>
        /// Both default legend rectangles lie within a unit range; the horizontal one spans 0.075
        /// to 0.925 in x, leaving equal 0.075 margins on both sides.
        /// </summary>
        public static readonly RectangleF DefaultLegendBoundsH = new(0.075f, 0.87f, 0.85f, 0.03f);
        public static readonly RectangleF DefaultLegendBoundsV = new(0.03f, 0.20f, 0.15f, 0.6f);

        private string _legendTitle;
        private string _legendUnit;
        private bool _legendCategorical;
        private string _legendFormatter;

        private Vector2? _legendHoverPoint;

        #region Properties
        /// <summary>
        /// Static, so it is one reference shared across all instances.
        /// </summary>
        public static D3DApp MainInstance = null;

        public const float DefaultFarZ = 50.0f;
        public const float ModelScalingFactor = 0.015f;
        private const float GlyphScaling = 0.1f;

        public readonly GeometryManager GeometryManager = new GeometryManager();
        public readonly MaterialManager MaterialManager;
        public readonly TextureManager TextureManager;

        public readonly ViewSettings GlobalView;
        public readonly ViewSettings LowerHalfView;
        public readonly ViewSettings UpperHalfView;

        /// <summary>
        /// Volatile so a write on one thread is seen by reads on another without a lock.
        /// </summary>
        private volatile bool _suspendRenderingUser;
        private volatile bool _suspendRenderingCode;

        private Vector3? _toCenterOverride;

        private int _slimUpdate;
        private int _updateRequired;
        private RadiusWidget _radiusWidget;
        #endregion

        #region Dual Jaw Properties
        /// <summary>
        /// Set this if upper and lower jaw should be visualized separately.
        /// </summary>
        public readonly Property<bool> SplitUpperAndLower;

        /// <summary>
        /// Is true if upper and lower jaw should be split and visualization options exist.
        /// </summary>
        public readonly Property<bool> ActualSplitUpperAndLower;
        #endregion

        #region Caching Properties
        private readonly float[] _sinSeq0, _sinSeq1;
        private readonly float[] _cosSeq0, _cosSeq1;
        #endregion

        #region Input Properties
        public readonly EventDispatcher EventDispatcher;

        /// <summary>
        /// Set this if some super heavy data is pulled over DS... Overlay-renderers should make sure they don't draw while true...
        /// </summary>
        private bool _lastRequireHeavyGPUComputations = false;
        #endregion

        #region Internals
        private EVisualizationMethod _visualizationMethod = EVisualizationMethod.Meshes;

        private bool _isDisposed;

        public static bool StopScreenActivated = false;
        #endregion
        #endregion

        #region Constants
        private const int BufferScalingOIT = 8;
        private const int HitTestBufferScaling = 4;

        public const int MaxNumberOfMaterials = 256;

        private const int MinFPS = 24;
        #endregion

        #region Internal Properties
        private bool _useAOIT;
        private bool _skipFrames;
        private bool _SSAO;

        #region Buffers
        private DX_Texture2D_DS<float> _hitTestDS;
        private DX_Texture2D_RT<uint> _hitTestRT;
        private DX_Texture2D<uint> _oitHeads, _oitHeadsHitTest, _oitHeadsHitTestMassive;
        private DX_Buffer_Structured<uint> _idxQuadRendererTest;
        private DX_Buffer_Structured_GPU<OITListNode> _oitLists;
        private DX_Buffer_Structured<HitTestListNode> _oitListsHitTest, _oitListsHitTestMassive;

        private DX_Buffer_Constant<PerFrame> _perFrameBuffer;
        private DX_Buffer_Constant<PerMaterial> _perMaterialBuffer;
        private DX_Buffer_Constant<PerObject> _perObjectBuffer;
        private DX_Buffer_Constant<PerRun> _perRun;
        private DX_Buffer_Constant<Vector4> _shaderCall;
        private DX_Buffer_Constant<PerVolumeRendering> _volumeRenderingCall;
        #endregion

        #region Renderers
        private ID3D11DepthStencilState OIT_DSS;
        private ID3D11RasterizerState OIT_RS;
        #endregion
        #endregion

        #region Render-Properties
        private bool _wireframeMode;
        private bool _depthTestMode;
        private ID3D11DepthStencilState _originalDSS;
        #endregion

        #region Hit-Testing
        public const int MaxRegionSize = 5;
        private const float ScaleDown = 2; // has to be power of 2 so that *2 is possible rendering to a rim instead of margin
        private uint[] _hitTestHeads, _hitTestHeadsMassive, _quadRendererTest;
        private HitTestResult _lastHit;
        private HitTestListNode[] _hitTestLists, _hitTestListsMassive;
        private HitTestResult _lastActualHit;
        private HitTestResult _lastMeshHit;
        private float? _savedScale;
        #endregion

        #region Interaction
        private const ERendererPosition RPos = ERendererPosition.Global; 

        /// <summary>
        /// Ultra small interaction minima given as relative to the model (to avoid drift for tiny tiny interactions believed to be wanted)!
        /// </summary>
        public const decimal MinimalScaling = 0.01M;

        private Vector3 _interactionPivotSS, _interactionPivotR, _interactionStartSS;
        private Point? _interactionStart, _interactionEnd;

        public readonly Property<bool> HideObjectsOnOrientation;

        public readonly AsyncProperty<OnToothObject> EditingMode;
        public readonly AsyncProperty<OnToothObject.EKind> EditingModeKind;

        public readonly AsyncProperty<OnToothObject.EVerticesSelection> VerticesSelection;
        public readonly AsyncProperty<OnToothObject.EVerticesSelection> RegionVerticesSelection;

        /// <summary>
        /// Setting this to true, ignored and all manipulation run synchronous (within same frame).
        /// </summary>
        public bool SynchronousRotation;
        #endregion
        
        #region Pivot
        private bool _assignPivotPoint = false;
        private int _pivotPopupID = -1;
        #endregion

        #region Simple Interaction Mode
        private static bool _simpleInteractionOnly = false;
        #endregion

        private bool _cleanupVertexSelection;

        public readonly Property<EConstraints> Constraints; 

        #region Constraint Simple Interaction Objects
        public static OnToothObject TranslationRotation, ReadOnly;
        #endregion

        #region Popups
        private static int _popupID = 0;
        private static readonly List<PopupInfo> Popups = new List<PopupInfo>();
        private static string _setPopupText = null;

        private static int _meshWarningPopupID = -1;
        #endregion

        #region Mouse Input
        private ERendererPosition _lastClickedRendererPosition;
        public ERendererPosition LastHoveredRendererPosition;

        private RendererBase _lastRenderer;

        private bool _wasLeftButtonPressed, _wasRightButtonPressed;

        private Point _lastClickedPoint;
        private InteractionSource _lastPressedInteractionSource;

        private static readonly AsyncManualResetEvent SimpleInteractionWait = new AsyncManualResetEvent(true);
        #endregion

        #region Slicing Plane Rendering Setup

        #region Manipulation
        private bool _bothJaws, _moved;
        
        private Vector3? _pivotPointW, _pivotPointR, _pivotPointSS, _pivotPointO;
        private DX_Buffer_Structured<Vector2> _scrObjsBuffer;
        #endregion

        private float _sliceDistance;

        private static int _debugId = 0;

        private Vector2 _slicingOffset, _slicingOffsetBackup;
        #endregion

        #region Interaction Properties
        public readonly Property<decimal> TranslationX;
        public readonly Property<decimal> TranslationY;
        public readonly Property<decimal> TranslationZ;
        public readonly Property<decimal> RotationX;
        public readonly Property<decimal> RotationY;
        public readonly Property<decimal> RotationZ;
        public readonly Property<decimal> ScalingX;
        public readonly Property<decimal> ScalingY;
        public readonly Property<decimal> ScalingZ;
        public readonly Property<Vector4> InteractionPosition;

        public readonly Property<bool> CanTranslateX;
        public readonly Property<bool> CanTranslateY;
        public readonly Property<bool> CanTranslateZ;
        public readonly Property<bool> CanRotateX;
        public readonly Property<bool> CanRotateY;
        public readonly Property<bool> CanRotateZ;
        public readonly Property<bool> CanScaleX;
        public readonly Property<bool> CanScaleY;
        public readonly Property<bool> CanScaleZ;
        public readonly Property<decimal?> ScalingMin;
        public readonly Property<decimal?> ScalingMax;

        public readonly Property<bool> IsIdentity;

        private int? _directInteractionCase = 0;
        private Vector3? _directInteractionBase;
        private decimal? _directInteractionParameter;
        private Matrix4x4? _directionInteractionModel;
        private Decimal3? _directInteractionScale;
        private Matrix4x4? _directInteractionRotation;

        private bool _ssRendering;
        private PointRenderer _pivotPointRenderer;

        #region Renderer Dictionaries
        /// <summary>
        /// This stores all different Dental Object-Meshes (teeth or drill...)...
        /// </summary>
        public readonly RenderDictionary<eDentalObject> DList;

        /// <summary>
        /// This stores all different Tool-Objects (such as arrows or simpler objects, that are not part of the DEDataFormat.*)
        /// </summary>
        public readonly RenderDictionary<eToolObject> TList;

        /// <summary>
        /// This, in contrast, is a simple pool, for visualization and not e.g. selection...
        /// </summary>
        public readonly RenderSet<RendererBase> VList;

        /// <summary>
        /// And this stores all widgets...
        /// </summary>
        public readonly RenderSet<WidgetBase> WList;

        private RendererBase _grabbedRenderer;
        private RendererBase _lastClickedRenderer;
        private RendererBase _lastHoveredRenderer;
        #endregion

        #region Slicing
        public const int SliceMargin = 2;
        #endregion

        #region Render Volume Data
        private SlicingRequest _slicedVolume;
        #endregion
        #endregion

        #region Constants
        public const int DivS = 32;
        #endregion
        #region Static Setup Functions

        #region Popups
        /// <summary>
        /// Four index triples over four points, each triple leaving out a different point (3, 2, 1,
        /// then 0), which gives the four faces of a tetrahedron.
        /// </summary>
        private static readonly int[][] Triangles = new[] {new[] {0, 1, 2}, new[] {0, 3, 1}, new[] {2, 3, 0}, new[] {1, 3, 2}};
        #endregion

        #endregion

        #region Displaying Sequences
        private IDispatchedParallelTask _queuedBoundaryTask;
        private CorelessCurveRenderer _globalBoundary, _rotationFromTo;
        private RotationArrowRenderer _axisX, _axisY, _axisZ;
        #endregion

        #region Display Rotation Arrow
        private Point _beginning;
        private bool _drawArrow;
        private Point _end;
        private bool _globalCS, _forceHiddenArrows, _pinnedArrows, _isRotationArrow, _isTranslationArrow;

        public readonly Property<bool> HideArrows;
        public readonly Property<bool> HideArrows2;
        #endregion

        #region Volume Rendering
        private DX_Buffer_Structured<uint> _slicesVolume;
        private DX_Buffer_Vertex<SliceVertex> _sliceSSQuad;
        private DX_Buffer_Vertex<ScreenVertex> _blitSSQuad;
        private uint _volumeTFID;
        #endregion

        #region Tooltips
        private string _tooltipText;
        private Point _tooltipPosition;
        #endregion

        #region Stubs
        public static DeleteMeshSegmentStub DeleteMeshSegmentAsync;
        public static SplitMeshStub SplitMeshAsync;
        public static FlipMeshComponentStub FlipMeshComponentAsync;
        public static SegmentMeshComponentStub SegmentMeshComponentAsync;
        public static FlipMeshComponentEpilogueStub FlipMeshComponentEpilogueAsync;
        public static GetPointLocationsStub GetPointLocationsAsync;
        public static ExportMeshStub ExportMesh;
        public static ExportMeshStub ExportMeshEncrypted;
        public static GetMeshBoundariesStub GetMeshBoundariesAsync;
        public static BuildMeshBridgePathStub BuildMeshBridgePathAsync;
        public static EnumObjectsStub EnumObjects;
        public static HasFlagOfStub HasFlagOf;
        public static DoNotSaveStub DoNotSave;
        public static FixedStub Fixed;
        public static Func<Task> DebugProvider;
        public static GetAttachedRenderersStub DefaultGetAttachedRenderers;
        public static GetAttachedRenderersStub GetAttachedRenderersAsync;
        public static FunctionalKeyStub F1StubAsync;
        public static FunctionalKeyStub F2StubAsync;
        public static FunctionalKeyStub F3StubAsync;
        public static FunctionalKeyStub F4StubAsync;
        public static FunctionalKeyStub F5StubAsync;
        public static FunctionalKeyStub F6StubAsync;
        public static FunctionalKeyStub F7StubAsync;
        public static FunctionalKeyStub F8StubAsync;
        public static FunctionalKeyStub F9StubAsync;
        public static FunctionalKeyStub F10StubAsync;
        public static FunctionalKeyStub F11StubAsync;
        public static FunctionalKeyStub F12StubAsync;
        public static EncodeAsPNGStub EncodeAsPNG;
        public static EncodeAsGrayScalePNGStub EncodeAsGrayScalePNG;
        public static UpdateOcclusionCollisionInfoStub UpdateOcclusionCollisionInfo;
        public static SetOcclusionCollisionStub SetOcclusionCollisionTeethmaster;
        public static GetRangeBySideStub GetMoveableRangeBySide;
        public static GetRangeBySideStub GetIndividualPocketsRangeBySide;
        public static GetMoveableTeethStub GetLowerRetainedTeeth;
        public static GetMoveableTeethStub GetUpperRetainedTeeth;
        public static IsAntagonistSideStub IsAntagonistSide;
        #endregion

        #region Vertex Selection
        public readonly AsyncProperty<EVertexSelectionMethod> VertexSelectionMethod;
        private EVertexSelectionMethod _oldMethod;

        public readonly Property<eDentalObject> VertexSelectionDO;
        public readonly Property<RendererBase> VertexSelectionRenderer;
        public readonly Property<bool> StickySelection;
        public readonly Property<bool> InvertedSelectionMode;

        public readonly Property<int> SelectionColor;
        public const int DefaultSelectionColor = -16776961;
        public readonly Property<bool> SelectionColorOverride;

        public readonly Property<int> HatchingColor;
        public const int DefaultHatchingColor = 2130706559;
        #endregion

        /// <summary>
        /// The entries are copied to an array before the dictionary is cleared, so the event still
        /// receives them. Each pair becomes a BoundarySelection of loop index and loop, in
        /// dictionary enumeration order.
        /// </summary>
        protected async Task OnBoundarySelectionCompletedAsync()
        {
            var sels = _boundarySelection.ToArray();
            _boundarySelection.Clear();
            RemovePopup(ref _messagePopupID);
            
            await BoundarySelectionCompletedAsync.InvokeAsync(sels.Select(s => new BoundarySelection(s.Key, s.Value)).ToArray());

            RequestUpdate();
        }

        #region Vertex Brush Selection
        /// <summary>
        /// Collects the brush nodes while the left mouse button is held and runs the brush selection on the last one.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="start"></param>
        /// <returns>True if the interaction was consumed by the brush selection.</returns>
        protected bool ProcessBrushInteraction(InteractionSource s, bool start = false)
        {
            // A stroke only counts while the left button is held without the right one; any other
            // combination in brush mode drops the collected nodes further down.
            if (BrushSelectionEnabled && s.IsLeftMouseButtonClicked && !s.IsRightMouseButtonClicked)
            {
                if (start)
                {
                    // On the first event of a stroke, the radius is fixed, old nodes are dropped
                    // and the current selection is saved, so the final merge is relative to the
                    // state before the stroke.
                    _brushSize = BrushSize.Value;
                    _brushNodes.Clear();
                    _previousState = _selectedVertices.ToArray();
                }
                
                // Points are stored in rendering coordinates, the same space used for the scissor
                // rectangle in BrushSelection.
                _brushNodes.Add(new Vector2((float)s.ClickPointRendering.X, (float)s.ClickPointRendering.Y));

                // The GPU test runs once per stroke, on its last event, over all points gathered
                // so far.
                if (s.LastOne)
                {
                    BrushSelection(s);
                }
                
                return true;
            }

            if (BrushSelectionEnabled)
                _brushNodes.Clear();

            return false;
        }

        #region Selection Colors
        /// <summary>
        /// Static, so this lock and the saved selections below are shared by every D3DApp instance
        /// rather than held per view.
        /// </summary>
        private static readonly System.Threading.ReaderWriterLockSlim SelectionLock = new();

        private static readonly Dictionary<eDentalObject, HashSet<int>> SavedVertexSelections = new ();
        
        /// <summary>
        /// One uint counter per vertex of the selection source, written by the brush test pass;
        /// BrushSelection resizes it to the vertex count before each use.
        /// </summary>
        private DX_Buffer_Structured<uint> _vertexTestBuffer;
        #endregion
        #endregion

        #region Boundary Selection
        /// <summary>
        /// Shortcut for the VertexSelectionMethod-Check...
        /// </summary>
        public bool BoundarySelectionEnabled => VertexSelectionMethod.Value == EVertexSelectionMethod.Boundary;

        /// <summary>
        /// The popup and partial selection are dropped first, then the vertex selection method is
        /// set back to _oldMethod (marked as coming from code) before the cancellation event is
        /// raised.
        /// </summary>
        protected async Task OnBoundarySelectionCancelledAsync()
        {
            RemovePopup(ref _messagePopupID);
            _boundarySelection.Clear();
            await VertexSelectionMethod.SetAsync(_oldMethod, fromCode: true);

            await BoundarySelectionCancelledAsync.InvokeAsync();

            RequestUpdate();
        }

        public void StartBoundarySelection()
        {
            // Clears any existing vertex selection, then shows the popup with the count still
            // missing given the entries currently held.
            ResetVertexSelection(null);

            UpdateSelectionPopup();
        }

        public async Task CancelBoundarySelectionAsync()
        {
            await OnBoundarySelectionCancelledAsync();
        }

        private void UpdateSelectionPopup()
        {
            RemovePopup(ref _messagePopupID);
            // For example, with 3 requested points and 1 selected loop, rem is 2 and the popup
            // shows 2 remaining; at rem 0 or below no popup is shown.
            var rem = RequestedNumberOfPoints.Value - _boundarySelection.Count;
            if(rem>0)
                _messagePopupID = AddPopup(Dental.Utils.Resources.GetString("BoundarySelection_Remaining", rem));

            RequestUpdate();
        }

        protected async Task<bool> ProcessBoundaryInteractionAsync(InteractionSource s)
        {
            // With nothing selected yet, the cached boundary is forgotten before the checks below
            // reassign it.
            if (_boundarySelection.Count == 0)
                _localBoundary = null;

            if (!BoundarySelectionEnabled)
                return false;
            
            if ((_localBoundary = _globalBoundary) == null)
                return false;
            
            var selectedIndex = _localBoundary.SelectedIndex;

            // An index of -1 means no loop of the curve is selected, so the interaction is not
            // consumed.
            if (-1 == selectedIndex)
                return false;

            var loop = _localBoundary.GetSelectedLoop();
            if (loop == null)
                return false;

            bool wasChanged = false;
            if (s.IsLeftMouseButtonClicked)
            {
                // A left click on an index already held replaces its loop only when a different
                // loop instance is now selected; clicking the same loop again changes nothing.
                if (_boundarySelection.ContainsKey(selectedIndex))
                {
                    if (!ReferenceEquals(_boundarySelection[selectedIndex], loop))
                    {
                        _boundarySelection[selectedIndex] = loop;
                        wasChanged = true;
                    }
                }
                else
                {
                    _boundarySelection.Add(selectedIndex, loop);
                    wasChanged = true;
                }
            }

            // A right click removes the index. If both buttons are down, this result overwrites
            // the left-click flag. Removing an index that is not held gives false.
            if (s.IsRightMouseButtonClicked)
            {
                wasChanged = _boundarySelection.Remove(selectedIndex);
            }

            if (wasChanged)
            {
                UpdateSelectionPopup();
            }

            // Checked on every consumed interaction, not only after a change. For example, with 2
            // requested, a click on loop 3 leaves 1 remaining, and a click on loop 5 completes and
            // clears the selection.
            if (RequestedNumberOfPoints.Value <= _boundarySelection.Count)
            {
                await OnBoundarySelectionCompletedAsync();
            }

            return true;
        }
        #endregion
        #region Vertex Brush Selection
        /// <summary>
        /// True for either brush variant; BrushSelection tells them apart later through
        /// StraightThroughMode.
        /// </summary>
        public bool BrushSelectionEnabled =>
            VertexSelectionMethod.Value == EVertexSelectionMethod.BrushVisible ||
            VertexSelectionMethod.Value == EVertexSelectionMethod.BrushStraightThrough;

        /// <summary>
        /// True if only vertex visibility test is running...
        /// </summary>
        public bool ExtVertexBrushTest => VertexBrushTest;

        private void BrushSelection(InteractionSource s)
        {
            var ren = GetVertexSelectionSource();
            if (ren == null || _brushNodes.Count == 0)
                return;

            if (UseAOIT)
                MakeSlimUpdate();

            uint[] res;
            var extVertices = ren.ExtVertices;
            var vertexCount = extVertices.Length ;
            // True when the Ctrl state equals InvertedSelectionMode. With inversion off and Ctrl
            // up this is true, which later makes the stroke add vertices; pressing Ctrl, or
            // turning inversion on, makes it remove them instead.
            var ctrlSubstract = s.IsCtrlPressed == InvertedSelectionMode.Value;
            
            // The whole GPU pass and the readback of results run while holding RenderLock, since
            // they change states and bindings on the shared immediate context.
            lock (RenderLock)
            {
                var sst = StraightThroughMode;

                var size = _brushSize;

                var thresVec = new Vector2(size, size);
               
                // Element 0 carries the brush size in both components and the stroke points follow
                // from index 1; this array is what gets uploaded as scrObjs.
                var vertexTests = new Vector2[_brushNodes.Count + 1];
                vertexTests[0] = thresVec;
                _brushNodes.CopyTo(vertexTests, 1);

                ren.PriorToVisibility();
                ren.PriorToRendering();

                // Depth is reset to 1.0 and the colour target and counter buffer to zero, so after
                // the pass any nonzero counter marks a vertex hit by this stroke only.
                DepthBufferOIT.Value?.Clear(1.0f);
                
                BackBufferPrecise.Value?.ClearUAV_RTV(new Vector4(0, 0, 0, 0));

                DX_Resource.Resize(ref _vertexTestBuffer, ImmediateContext, vertexCount);
                _vertexTestBuffer.ClearUAV(new Int4(0,0,0,0));

                // Passes the current view width and height to the shader through the ShaderCall
                // constant buffer.
                _shaderCall.Item = new Vector4(Width, Height, 0, 0);

                var shader = BasicRenderingShader;
                {
                    // Each binding is disposed when the enclosing block ends, which happens before
                    // the results are downloaded.
                    using var cb = CBVBinding.Generate(_shaderCall, shader, "ShaderCall");
                    using var rt = RTVBinding.Generate<Vector4>(BackBufferPrecise, shader, "0");
                    using var ds = DSVBinding.Generate<uint>(DepthBufferOIT, shader, "0");
                    using var cbPerObject = CBVBinding.Generate(_perObjectBuffer, shader, "PerObject");
                    using var cbPerFrame = CBVBinding.Generate(_perFrameBuffer, shader, "PerFrame");
                    using var cbPerMaterial = CBVBinding.Generate(_perMaterialBuffer, shader, "PerMaterial");
                    using var cbPerRun = CBVBinding.Generate(_perRun, shader, "PerRun");
                    
                    using var uav = UAVBinding.Generate(_vertexTestBuffer, shader, "vertexTestBuffer");
                    using var clip = SRVBinding.Generate(ClippingPlanesBuffer, shader, "ClippingPlanes");
                    // Computes the bounding box of the stroke points, with max as exclusive (+1),
                    // and grows it by the brush size on every side. For example, points (10,20)
                    // and (30,25) with size 5 give x 10..31 and y 20..26, so the rectangle is at
                    // (5,15) with size 31 x 16.
                    int minX = int.MaxValue, maxX = int.MinValue;
                    int minY = int.MaxValue, maxY = int.MinValue;
                    for (int i = 1; i < vertexTests.Length; i++)
                    {
                        var v = vertexTests[i];

                        var vx = (int)v.X; var vy = (int)v.Y;
                        minX = Math.Min(minX, vx); minY = Math.Min(minY, vy); 
                        maxX = Math.Max(maxX, vx + 1); maxY = Math.Max(maxY, vy + 1);
                    }
                    Device.IC.SetScissorsRegion(new Rectangle(minX-size, minY-size, maxX-minX+size+size, maxY-minY+size+size));
                    
                    // Additive blending lets overlapping draws accumulate instead of overwriting
                    // each other.
                    ImmediateContext.SetBlendState(Device.AdditiveOneTarget);
                    // Only in the visible-brush mode is the mesh first drawn with VertexSkip set,
                    // filling the depth buffer so the LessEqual test pass below is compared
                    // against it; straight-through mode skips this depth pre-pass.
                    if (!sst)
                    {
                        ImmediateContext.SetStates(Device.RS_Fill, Device.DSS4Opaque);
                        
                        VertexSkip = true;
                        ren.RenderComplete();
                        VertexSkip = false;
                    }
                    ImmediateContext.SetStates(Device.RS_Fill, sst ? Device.DSS4Transparent : Device.DSS4LessEqual);
                    
                    // The small negative bias and the test flag are set only for the test draw;
                    // both, and the full-view scissor, are restored right after, so later
                    // rendering is unaffected.
                    GlobalZBias = -0.0001f;
                    VertexBrushTest = true;
                    
                    DX_Resource.Resize(ref _scrObjsBuffer, ImmediateContext, vertexTests.Length);
                    _scrObjsBuffer.Upload(vertexTests);

                    using (var scrObjs = SRVBinding.Generate(_scrObjsBuffer, shader, "scrObjs"))
                        ren.RenderComplete();

                    VertexBrushTest = false;
                    Device.IC.SetScissorsRegion(new Rectangle(0, 0, Width, Height));
                    GlobalZBias = 0f;
                }
                
                // One result per vertex, read from the counter buffer before the lock is released.
                res = new uint[vertexCount];
                _vertexTestBuffer.Download(res);
            }
            
            var substract = !ctrlSubstract;

            // Every currently selected vertex is first cleared, then the selection is rebuilt from
            // the saved snapshot plus the brush result. Each vertex is read, changed and written
            // back, as needed when the elements are value types.
            foreach (var ri in _selectedVertices)
            {
                var v = extVertices[ri];
                v.Selected = false;
                extVertices[ri] = v;
            }
            _selectedVertices.Clear();

            unsafe
            {
                fixed (uint* pr = res)
                {
                    // The snapshot is null if no stroke start saved one; then only the brush hits
                    // count.
                    if (_previousState != null)
                    {
                        int prl = _previousState.Length;
                        fixed (int* p = _previousState)
                        {
                            for (int i = 0; i < prl; i++)
                            {
                                var idx = p[i];
                                // In add mode every snapshot vertex is kept. In remove mode only
                                // snapshot vertices the brush did not hit survive. Zeroing the
                                // counter stops the add loop below from adding the same index a
                                // second time.
                                if (pr[idx] == 0 || !substract)
                                {
                                    pr[idx] = 0;
                                    _selectedVertices.Add(idx);
                                    var vert = extVertices[idx];
                                    vert.Selected = true;
                                    extVertices[idx] = vert;
                                }
                            }
                        }
                    }
                    // Only in add mode are brush hits added; in remove mode the brush can only
                    // shrink the snapshot.
                    if (!substract)
                    {
                        for (int i = 0; i < vertexCount; i++)
                        {
                            if (pr[i] != 0)
                            {
                                _selectedVertices.Add(i);
                                var vert = extVertices[i];
                                vert.Selected = true;
                                extVertices[i] = vert;
                            }
                        }
                    }
                }
            }
            
            // Pushes the changed Selected flags to the renderer's vertex buffer, then raises the
            // selection-changed notification.
            ren.UpdateVertexBuffer();
            OnVertexSelectionChanged();
        }
        #endregion
        #region Boundary Selection
        protected async Task<bool> ProcessCCInteractionAsync(InteractionSource s)
        {
            // Only a left click while connected-component selection is enabled is consumed;
            // anything else returns false and is left to other handlers.
            if (CCSelectionEnabled)
            {
                if (s.IsLeftMouseButtonClicked)
                {
                    await CCSelectionAsync(s);

                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
