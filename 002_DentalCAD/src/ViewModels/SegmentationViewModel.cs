/*
 * Runs an interactive tooth segmentation step on the upper and lower jaw meshes. For each tooth of
 * the active jaw the user places one seed point on the mesh, and each point immediately draws a
 * per-vertex color preview; the segment-all command then turns all seed points into final
 * per-tooth vertex colors and border polylines. A fixed 32-entry ToothList holds the per-tooth
 * state (point renderer, polyline handle, handled state, color), with indices 0–15 belonging to
 * the upper jaw and 16–31 to the lower. Three renderer-keyed dictionaries hold the vertex color
 * arrays, and the AlreadySegmented flags switch mesh clicks from placing points to highlighting an
 * existing tooth. Renderer event handlers are attached only while the view is visible, and tool
 * state is saved and restored through tagged parameters.
 */
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Tools;
using Dental.CAD.Views;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Xaml.Controls;
using System.Numerics;
using System.Text;
using Vortice.Mathematics;
using DentalMeshRenderer = Dental.VisLib.Renderer.DentalMeshRenderer;
using Dental.VisLib.Messages;
using Dental.VisLib.Application3D;
using Dental.VisLibPP;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels;

public class SegmentationViewModel : EditableToothToolViewModelBase
{
    /// <summary>
    /// Serves two roles: Jaw holds the active jaw, and AlreadySegmented ORs the values together to
    /// record which jaws have finished segmentation.
    /// </summary>
    [Flags]
    public enum EJaw
    {
        Undefined = 0,
        Upper = 1,
        Lower = 2
    }

    /// <summary>
    /// One serialized record per ToothList entry. pointCenter is Vector3.Zero when the tooth has no
    /// point, and new Vector3(float.MinValue) when the tooth was skipped.
    /// </summary>
    public class PointInfo
    {
        public Vector3 pointCenter { get; set; }

        public eDentalObject polylineHandle { get; set; }
    }

    /// <summary>
    /// Size of ToothList. Code throughout maps list index i to a jaw with i &lt; 16 and to a
    /// per-jaw index with i % 16, which indexes the 16-entry assigned color arrays.
    /// </summary>
    private const int maxTeeth = 32;

    /// <summary>
    /// Keys into the tool-state parameter dictionary. CollectOptionalParameters writes them and
    /// RestoreToolStateAsync reads them back, so both sides must keep the same strings.
    /// </summary>
    protected const string TagCurrentToothIndex = "currenttoothindex";
    protected const string TagToothColorsU = "json_toothcolorsuj";
    protected const string TagToothColorsL = "json_toothcolorslj";
    protected const string TagAssignedColorsU = "json_assignedcolorsuj";
    protected const string TagAssignedColorsL = "json_assignedcolorslj";
    protected const string TagPointInfos = "json_pointinfos";

    /// <summary>
    /// True while PreviewToothSegmentationAsync has written temporary preview colors into the
    /// vertex buffer. RemoveSegmentation uses it to decide whether the buffer needs restoring, and
    /// UpdateColors clears it once final colors are shown again.
    /// </summary>
    private bool _hasSegmentation;
    /// <summary>
    /// Per mesh, a blank buffer of the preview's length. RemoveSegmentation falls back to it when
    /// there are no tooth colors of matching length.
    /// </summary>
    private Dictionary<DentalMeshRenderer, uint[]> _noColors;
    /// <summary>
    /// Per mesh, 16 tooth colors indexed by per-jaw tooth index, taken from SegmentTeethline's
    /// Indices1. Entry 4 on the lower mesh belongs to list index 20.
    /// </summary>
    private Dictionary<DentalMeshRenderer, uint[]> _assignedColors;
    /// <summary>
    /// Per mesh, the final per-vertex segmentation colors, with uint.MaxValue marking vertices that
    /// belong to no tooth. RemoveSegmentation edits these arrays in place.
    /// </summary>
    private Dictionary<DentalMeshRenderer, uint[]> _toothColors;
    /// <summary>
    /// Current tooth index remembered when leaving each jaw, so SetAsync can return to it; -1 means
    /// nothing has been saved yet.
    /// </summary>
    private int _lastUpperJawToothIndex;
    private int _lastLowerJawToothIndex;
    private readonly Property<EJaw> AlreadySegmented;
    public readonly AsyncUIPropertyS<EJaw> Jaw;
    /// <summary>
    /// Recomputes condition1, condition2 and allDone whenever IsUpperJawTooth or Handled change on
    /// any ToothList entry.
    /// </summary>
    private readonly CollectionPropertyWatcher<ToothSchemaBase.ToothListElement> _cpw;

    public SegmentationViewModel() : this(CtorArgs.Default)
    {
    }

    public SegmentationViewModel(CtorArgs args) : base(args)
    {
        _noColors = new Dictionary<DentalMeshRenderer, uint[]>();
        _assignedColors = new Dictionary<DentalMeshRenderer, uint[]>();
        _toothColors = new Dictionary<DentalMeshRenderer, uint[]>();

        TeethExtensionsEnabled = false;
        // The watcher is triggered first because condition1 and condition2 read Jaw.Value inside
        // their predicates; without a forced update they would still reflect the previously active
        // jaw.
        Jaw = new AsyncUIPropertyS<EJaw>(UID(nameof(Jaw)), new(async (enforce, self) =>
        {
            _cpw?.TriggerUpdate();
            await SetAsync();
        }));

        // Creates the 32 fixed entries. uint.MaxValue as Color means no tooth color is assigned.
        // The first and last index of each jaw half start as Skipped, so they never count as
        // pending; in the upper jaw SelectNextToothAsync therefore starts at index 1.
        for (uint i = 0; i < maxTeeth; i++)
        {
            var toothElement = new ToothSchemaBase.ToothListElement() { Color = uint.MaxValue };
            toothElement.Index.Set(i);
            toothElement.Handled.Set(new[] { 0u, 15u, 16u, 31u }.Contains(i)
                ? ToothSchemaBase.EHandled.Skipped
                : ToothSchemaBase.EHandled.NotHandled);
            ToothList.Add(toothElement);
        }

        AlreadySegmented = new Property<EJaw>();
        // True while the active jaw is not yet in AlreadySegmented. Example: AlreadySegmented =
        // Upper and Jaw = Lower gives HasFlag(Lower) false, so the result is true. Any Jaw value
        // without the Upper flag, Undefined included, is tested as Lower.
        var isAbsolutePalate = new Property<bool>(AutoCompute.Get(AlreadySegmented, Jaw,
            (alreadySegmented, jaw) => !alreadySegmented.HasFlag(jaw.HasFlag(EJaw.Upper) ? EJaw.Upper : EJaw.Lower)));

        // condition1 is true when no tooth of the active jaw is NotHandled, and condition2 when at
        // least one of them is Handled. allDone, passed to AddCondition, is true when no tooth of
        // either jaw is NotHandled.
        var condition1 = new Property<bool>();
        var condition2 = new Property<bool>();
        var allDone = new Property<bool>();
        AddCondition(allDone);
        // Each Binder2 pairs IsUpperJawTooth with Handled; comparing IsUpperJawTooth to
        // Jaw.Value.HasFlag(Upper) restricts the check to the active jaw's teeth.
        _cpw = new CollectionPropertyWatcher<ToothSchemaBase.ToothListElement>(ToothList.UI, [
            new CollectionPropertyWatcher<ToothSchemaBase.ToothListElement>.Binder2<bool, ToothSchemaBase.EHandled>(
                t => t.IsUpperJawTooth, t => t.Handled,
                (states) => condition1.Set(!states.Any(o =>
                    (o.Item1 == Jaw.Value.HasFlag(EJaw.Upper)) && (o.Item2 == ToothSchemaBase.EHandled.NotHandled)))),
            new CollectionPropertyWatcher<ToothSchemaBase.ToothListElement>.Binder2<bool, ToothSchemaBase.EHandled>(
                t => t.IsUpperJawTooth, t => t.Handled,
                (states) => condition2.Set(states.Any(o =>
                    (o.Item1 == Jaw.Value.HasFlag(EJaw.Upper)) && (o.Item2 == ToothSchemaBase.EHandled.Handled)))),
            new CollectionPropertyWatcher<ToothSchemaBase.ToothListElement>.Binder<ToothSchemaBase.EHandled>(
                t => t.Handled,
                (states) => allDone.Set(states.All(state => state != ToothSchemaBase.EHandled.NotHandled)))
        ]);
        // Segment-all is allowed only for an unsegmented jaw with nothing pending and at least one
        // placed point. Example: an upper jaw with 13 Handled teeth and 1 extra Skipped tooth
        // gives a && b && c = true.
        var segmentationAllowed = new Property<bool>(AutoCompute.Get(isAbsolutePalate, condition1, condition2,
            (a, b, c) => (a && b && c)));

        // Skipping is gated on isAbsolutePalate, so teeth can no longer be skipped once their jaw
        // is segmented.
        SkipToothCmd = new AsyncRelayCommand(RCCA(nameof(SkipToothCmd)), new AsyncRelayCommand.CA(true, isAbsolutePalate),
            SkipToothAsync);
        SegmentAllCmd = new AsyncRelayCommand(RCCA(nameof(SegmentAllCmd)), new AsyncRelayCommand.CA(true, segmentationAllowed),
            SegmentAllImplAsync);
    }

    /// <summary>
    /// Clears the preview flag and all cached color arrays and selects the first pending tooth
    /// before AlreadySegmented is reset to Undefined.
    /// </summary>
    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        _hasSegmentation = false;
        _noColors.Clear();
        _assignedColors.Clear();
        _toothColors.Clear();

        await SelectNextToothAsync();
        AlreadySegmented.Set(EJaw.Undefined);
    }

    /// <summary>
    /// Returns every entry to its constructed state: the point renderer is disposed, the polyline
    /// destroyed, Handled reset with the same four-index rule as the constructor, and Color set to
    /// uint.MaxValue.
    /// </summary>
    public override async Task UninitializeAsync(bool cleanupVisualization)
    {
        await base.UninitializeAsync(cleanupVisualization);

        var list = await ToothList.ToListAsync();
        foreach (var tooth in list)
        {
            if (tooth.PointRenderer != null)
            {
                await RemovePointAsync(tooth.PointRenderer);
                tooth.PointRenderer = null;
            }

            if (!tooth.PolylineHandle.IsNull())
            {
                await RemovePolylineAsync(tooth.PolylineHandle);
                tooth.PolylineHandle = eDentalObject.Null;
            }

            var i = await ToothList.IndexOfAsync(tooth);
            tooth.Handled.Set(new[] { 0, 15, 16, 31 }.Contains(i)
                ? ToothSchemaBase.EHandled.Skipped
                : ToothSchemaBase.EHandled.NotHandled);
            tooth.Color = uint.MaxValue; //makes the toothlisttriggers for colors get updated
        }
    }

    /// <summary>
    /// Publishes the owned polyline handles as numbers joined by '|', e.g. handles 7 and 9 give
    /// "7|9". The trailing '|' is trimmed, and with no polylines the value is empty. Validation
    /// itself always succeeds.
    /// </summary>
    protected override async Task<bool> ValidateAsync()
    {
        var str = new StringBuilder();
        foreach (var o in await this.ToothList.ToListAsync())
        {
            if (o.PolylineHandle != eDentalObject.Null)
            {
                str.AppendFormat("{0}|", (uint)o.PolylineHandle);
            }
        }

        DataManager.Instance.AddData(EDataManagerDataType.ToothSegmentationPolylineHandles,
            str.ToString().TrimEnd('|'));
        return true;
    }

    /// <summary>
    /// The three event handlers are attached on show and detached on hide. On show the per-jaw
    /// memory is cleared and work starts at index 0 on the upper jaw.
    /// </summary>
    public override async Task OnVisibilityChanged(bool show)
    {
        await base.OnVisibilityChanged(show);

        var main = App.Current.D3DMain;
        if (show)
        {
            main.EventDispatcher.HitTestResultChangedAsync.Add(RendererOnGrabbedAsync);
            DentalLineRenderer.ContentChangedAsync.Add(ContentChangedAsync);
            RendererBase.VisibilityChangedAsync.Add(DXRenderer_VisibilityChangedAsync);

            _lastUpperJawToothIndex = _lastLowerJawToothIndex = -1;
            _currentToothIndex = 0;
            await Jaw.SetAsync(EJaw.Upper); //triggers also select current tooth and visibility changed
        }
        else
        {
            main.EventDispatcher.HitTestResultChangedAsync.Remove(RendererOnGrabbedAsync);
            DentalLineRenderer.ContentChangedAsync.Remove(ContentChangedAsync);
            RendererBase.VisibilityChangedAsync.Remove(DXRenderer_VisibilityChangedAsync);
        }
    }

    /// <summary>
    /// Applies a jaw switch in several steps: it saves the index being left, restores or picks the
    /// tooth for the new jaw, re-evaluates both commands, restyles both jaw meshes and sets the
    /// camera.
    /// </summary>
    private async Task SetAsync()
    {
        var upper = Jaw.Value.HasFlag(EJaw.Upper);
        var lower = Jaw.Value.HasFlag(EJaw.Lower);

        //first update the toothnumber, store the last index for upper or lower jaw
        if (((_currentToothIndex < 16) == lower)) //we switch from upper to lower. Save index for upper
        {
            if (lower) _lastUpperJawToothIndex = _currentToothIndex; //switch to lower now, save upper index to get back next time
            if (upper) _lastLowerJawToothIndex = _currentToothIndex; //switch back to upper now, save lower index
        }

        // Returns to the remembered index of the target jaw. On the first visit the saved index is
        // -1, so SelectNextToothAsync chooses the first pending tooth of that jaw instead.
        if ((!(_lastLowerJawToothIndex == -1)) & lower) //if we switch to the lower jaw
        {
            _currentToothIndex = _lastLowerJawToothIndex;
            await SelectCurrentToothAsync();
        }
        else if ((!(_lastUpperJawToothIndex == -1)) & upper) //if we switch to the upper jaw
        {
            _currentToothIndex = _lastUpperJawToothIndex;
            await SelectCurrentToothAsync();
        }
        else
        {
            await SelectNextToothAsync();
        }

        SkipToothCmd.RaiseCanExecuteChanged();
        SegmentAllCmd.RaiseCanExecuteChanged();

        // Restyles both jaw meshes so that GetStyle re-evaluates their visibility for the new jaw.
        // A missing renderer yields null through ?. and is filtered by WhenAllNonNull.
        await new[]
        {
            App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.Upper_Jaw_UMesh)?.RefreshToStyle(),
            App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.Lower_Jaw_UMesh)?.RefreshToStyle()
        }.WhenAllNonNull();

        // Lower gives a buccal view, Upper an incisal view, and a Jaw with neither flag an axial
        // view.
        App.Current.D3DMain.SetViewProjection(lower
            ? VisLibPP.Application3D.D3DApp.EViewProjection.Buccal
            : upper
                ? VisLibPP.Application3D.D3DApp.EViewProjection.Incisal
                : VisLibPP.Application3D.D3DApp.EViewProjection.Axial);
    }

    /// <summary>
    /// Resolves to the upper mesh when Jaw has the Upper flag and to the lower mesh otherwise.
    /// </summary>
    private DentalMeshRenderer CurrentMeshRenderer => App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(
        Jaw.Value.HasFlag(EJaw.Upper) ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh);

    public IRelayCommand SkipToothCmd { get; }

    public IRelayCommand SegmentAllCmd { get; }

    /// <summary>
    /// Selecting a tooth from the schema parses its index, and non-numeric text gives 0. If the
    /// tooth has a point, a segmented jaw highlights that tooth and an unsegmented jaw re-runs the
    /// preview from the point. Without a point, any preview is cleared, and a segmented jaw is
    /// redrawn with every tooth dimmed.
    /// </summary>
    protected override async Task PointerPressedImplAsync(string selectedTooth)
    {
        var isLowerJaw = Jaw.Value.HasFlag(EJaw.Lower);
        var isUpperJaw = Jaw.Value.HasFlag(EJaw.Upper);

        _currentToothIndex = selectedTooth.AsInt() ?? default;
        await SelectCurrentToothAsync();

        var tooth = ToothList.At(_currentToothIndex);
        if (tooth?.PointRenderer != null)
        {
            if (AlreadySegmented.Value.HasFlag(isUpperJaw ? EJaw.Upper : EJaw.Lower))
            {
                // % 16 turns the list index into the per-jaw index of _assignedColors, e.g. 20
                // becomes 4.
                UpdateColors(CurrentMeshRenderer, _currentToothIndex % 16);
            }
            else
            {
                await PreviewToothSegmentationAsync(CurrentMeshRenderer, tooth.PointRenderer.SpherePosition);
            }
        }
        else
        {
            RemoveSegmentation(CurrentMeshRenderer);
            if (AlreadySegmented.Value.HasFlag(isUpperJaw ? EJaw.Upper : EJaw.Lower))
            {
                UpdateColors(CurrentMeshRenderer);
            }
        }
    }

    /// <summary>
    /// Removes the tooth's point and polyline, marks it Skipped, erases its color from the mesh,
    /// then moves on to the next pending tooth and records a history entry.
    /// </summary>
    private async Task SkipToothAsync()
    {
        var tooth = ToothList.At(_currentToothIndex);
        if (tooth == null) return;

        if (tooth.PointRenderer != null)
        {
            await RemovePointAsync(tooth.PointRenderer);
            tooth.PointRenderer = null;
        }

        if (!tooth.PolylineHandle.IsNull())
        {
            await RemovePolylineAsync(tooth.PolylineHandle);
            tooth.PolylineHandle = eDentalObject.Null;
        }

        tooth.Handled.Set(ToothSchemaBase.EHandled.Skipped);
        // Passing an index erases that tooth's assigned color from the stored vertex colors,
        // setting those vertices to uint.MaxValue.
        RemoveSegmentation(CurrentMeshRenderer, _currentToothIndex % 16);
        var cind = _currentToothIndex;
        await SelectNextToothAsync();
        this.SegmentAllCmd.RaiseCanExecuteChanged();
        // SelectNextToothAsync keeps the index when the jaw has no pending tooth left, so the
        // index steps forward by one unless it already sits at the last index of a jaw. Example:
        // skipping 14 with nothing pending leaves 14, which then becomes 15.
        if (cind == _currentToothIndex && cind != 15 && cind != 31) //safty if nothing is changed above
        {
            this._currentToothIndex++;
            await SelectCurrentToothAsync();
        }

        var description = string.Format("HistoryItem_Skip_Segmentation:{0}", tooth.Number);
        await HistoryManager.AddHistoryItemAsync(this, description);
    }

    /// <summary>
    /// Seeds are taken from all 16 teeth of the active jaw in list order, with Vector3.Zero for
    /// teeth without a point, so seed i matches per-jaw index i. Borders are computed only if
    /// SegmentTeethlineAsync succeeds, and the jaw is flagged and its points locked only when both
    /// steps succeed.
    /// </summary>
    private async Task SegmentAllImplAsync()
    {
        var isLowerJaw = Jaw.Value.HasFlag(EJaw.Lower);
        var isUpperJaw = Jaw.Value.HasFlag(EJaw.Upper);

        var src = CurrentMeshRenderer;
        var toothList = await ToothList.ToListAsync();
        var pointCenters =
            toothList.Where(o => o.IsUpperJawTooth.Value == isUpperJaw) //only we need for the segmentation
                .Select(o => o.PointRenderer?.SpherePosition ?? Vector3.Zero)
                .ToList(); //teeth we want to segment with a point
        using (new RegionByResource("MessageSegementation_Segementation", false))
        {
            var result = await SegmentTeethlineAsync(src, pointCenters);
            if (result) result = await CalculateToothBorderAsync(src, toothList, _currentToothIndex);
            if (result)
            {
                AlreadySegmented.Set(
                    AlreadySegmented.Value | (isUpperJaw ? EJaw.Upper : EJaw.Lower)); //adds the upper or lower flag
                //TeethLines can not move anymore after ther segmentation, because this would cause to recalculation of the polyline boundary
                foreach (var tooth in toothList.Where(o => o.IsUpperJawTooth.Value == isUpperJaw && o.PointRenderer != null))
                {
                    tooth.PointRenderer.ObjectLocked = true;
                }

                var description = isUpperJaw ? "HistoryItem_SegmentAll_UJ" : "HistoryItem_SegmentAll_LJ";
                await HistoryManager.AddHistoryItemAsync(this, description);
            }
        }
    }

    /// <summary>
    /// Handles clicks on the active jaw mesh; hits on nothing, right-clicks and hits on other
    /// renderers are ignored. In a segmented jaw the click selects the tooth under the cursor;
    /// otherwise it places or moves the current tooth's seed and previews it.
    /// </summary>
    private async Task RendererOnGrabbedAsync(HitTestResult h)
    {
        var isUpperJaw = Jaw.Value.HasFlag(EJaw.Upper);

        if (h?.Renderer == null) return;
        if (h.Source.IsRightMouseButtonClicked) return;
        if (h.Renderer != CurrentMeshRenderer) return;
        var attachToRenderer = CurrentMeshRenderer;

        if (AlreadySegmented.Value.HasFlag(isUpperJaw ? EJaw.Upper : EJaw.Lower))
        {
            var vertex = attachToRenderer.ClosestHitVertex;
            uint color = (uint)vertex.Color.ToRgba();
            // A vertex may show the tooth's full color or its dimmed color, because UpdateColors
            // writes dimmed colors for every tooth except the selected one; both forms are
            // matched.
            var tooth = await ToothList.FirstOrDefaultAsync(o =>
                o.IsUpperJawTooth.Value == isUpperJaw && (o.Color == color || o.Color.DimColor() == color));
            if (tooth != null)
            {
                _currentToothIndex = await ToothList.IndexOfAsync(tooth);
                UpdateColors(CurrentMeshRenderer, _currentToothIndex % 16);
                await this.SelectCurrentToothAsync();
            }

            return;
        }

        var tooth1 = ToothList.At(_currentToothIndex);

        await AddPointAsync(h.PointObjectSpace, attachToRenderer);
        // The preview runs only when the tooth ends up with an undisposed point renderer. On a
        // successful preview the tooth counts as Handled and selection advances.
        if (tooth1.PointRenderer is { Disposed: false })
        {
            var result = await PreviewToothSegmentationAsync(attachToRenderer, h.PointObjectSpace);
            if (result)
            {
                tooth1.Handled.Set(ToothSchemaBase.EHandled.Handled);
                await SelectNextToothAsync();
                SegmentAllCmd.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Clicking an existing point selects its tooth and then either highlights it (segmented jaw)
    /// or re-runs its preview.
    /// </summary>
    private async Task PointHitAsync(PointRenderer point)
    {
        var isUpperJaw = Jaw.Value.HasFlag(EJaw.Upper);

        if (point == null) return;
        var tooth = await ToothFromPointAsync(point);
        _currentToothIndex = await ToothList.IndexOfAsync(tooth);
        await SelectCurrentToothAsync();

        var attachToRenderer = CurrentMeshRenderer;

        if (AlreadySegmented.Value.HasFlag(isUpperJaw ? EJaw.Upper : EJaw.Lower))
        {
            UpdateColors(attachToRenderer, _currentToothIndex % 16);
        }
        else
        {
            await PreviewToothSegmentationAsync(attachToRenderer, tooth.PointRenderer.SpherePosition);
        }
    }

    /// <summary>
    /// Called during a drag, this redraws the highlight or preview from the point's current
    /// position. Unlike PointHitAsync it changes the index without calling SelectCurrentToothAsync.
    /// </summary>
    private async Task PointMovingAsync(PointRenderer p)
    {
        var isUpperJaw = Jaw.Value.HasFlag(EJaw.Upper);

        if (p == null) return;
        var tooth = await ToothFromPointAsync(p);
        _currentToothIndex = await ToothList.IndexOfAsync(tooth);

        var attachToRenderer = CurrentMeshRenderer;

        if (AlreadySegmented.Value.HasFlag(isUpperJaw ? EJaw.Upper : EJaw.Lower))
        {
            UpdateColors(attachToRenderer, _currentToothIndex % 16);
        }
        else
        {
            await PreviewToothSegmentationAsync(attachToRenderer, tooth.PointRenderer.SpherePosition);
        }
    }

    /// <summary>
    /// When a drag ends, selection moves to the next pending tooth. The history text still names
    /// the dragged tooth, since it is looked up by point reference rather than by current index.
    /// </summary>
    private async Task PointMovedAsync(PointRenderer p)
    {
        if (p == null) return;
        await SelectNextToothAsync();

        var tooth = await ToothFromPointAsync(p);
        var description = string.Format("HistoryItem_Move_SegmentationPoint:{0}", tooth.Number);
        await HistoryManager.AddHistoryItemAsync(this, description);
    }

    /// <summary>
    /// Puts the tooth back to NotHandled with no point, polyline or mesh colors, then reselects it
    /// so the next mesh click places a new seed for the same tooth.
    /// </summary>
    private async Task PointRenderer_Deleted(RendererBase sender)
    {
        if (sender is not PointRenderer point) return;

        await RemovePointAsync(point);

        // The lookup still finds the tooth after disposal because tooth.PointRenderer keeps the
        // reference until it is cleared on the next line.
        var tooth = await ToothFromPointAsync(point);
        tooth.PointRenderer = null;
        tooth.Handled.Set(ToothSchemaBase.EHandled.NotHandled);

        if (!tooth.PolylineHandle.IsNull())
        {
            // ATTENTION - The polyline renderer follows after this renderer so is already deleted.
            await RemovePolylineAsync(tooth.PolylineHandle);
            tooth.PolylineHandle = eDentalObject.Null;
        }

        _currentToothIndex = await ToothList.IndexOfAsync(tooth);
        RemoveSegmentation(CurrentMeshRenderer, _currentToothIndex % 16);
        await SelectCurrentToothAsync();

        this.SegmentAllCmd.RaiseCanExecuteChanged();

        var description = string.Format("HistoryItem_Remove_Segmentation:{0}", tooth.Number);
        await HistoryManager.AddHistoryItemAsync(this, description);
    }

    /// <summary>
    /// Reacts to edits of a tooth-owned border polyline that come from a point renderer by
    /// re-coloring that tooth's region. A history entry is added only if the adjustment succeeds;
    /// an action outside the three cases gives text such as ":5".
    /// </summary>
    private async Task ContentChangedAsync(DentalLineRenderer.ContentChangedArgs args)
    {
        var description = string.Empty;
        var poly = args.Polyline;
        var tooth = await ToothList.FirstOrDefaultAsync(o => o.PolylineHandle == poly);
        if (tooth == null)
        {
            return;
        }

        var point = args.Source;
        if (!point.HasFlag(eDentalObject.DentalPointRenderer)) return;

        // The adjustment uses the index of the tooth that owns the polyline.
        if (await AdjustSegmentationAsync(CurrentMeshRenderer, poly, (await ToothList.IndexOfAsync(tooth)) % 16))
        {
            switch (args.Action)
            {
                case EActionTaken.Changed:
                    description = "HistoryItem_Move_Point_Nr";
                    break;
                case EActionTaken.Added:
                    description = "HistoryItem_Add_Point_Nr";
                    break;
                case EActionTaken.Deleted:
                    description = "HistoryItem_Delete_Point_Nr";
                    break;
            }

            var m = string.Format("{0}:{1}", description, tooth.Number);
            await HistoryManager.AddHistoryItemAsync(this, m);
        }
    }

    /// <summary>
    /// Restyles only when the renderer whose visibility changed is a dental mesh.
    /// </summary>
    private async Task DXRenderer_VisibilityChangedAsync(RendererBase.VisibilityChangedEventArgs e)
    {
        if (e.R is not DentalMeshRenderer jawRenderer || !e.Src.HasFlag(eDentalObject.DentalMeshRenderer)) return;
        await RefreshStyleAsync();
    }

    /// <summary>
    /// Restyles every seed point and polyline so that GetStyle re-applies the active-jaw visibility
    /// and grab rules.
    /// </summary>
    private async Task RefreshStyleAsync()
    {
        var list = await ToothList.ToListAsync();
        foreach (var tooth in list)
        {
            if (tooth.PointRenderer != null) await tooth.PointRenderer.RefreshToStyle();
            if (!tooth.PolylineHandle.IsNull()) await App.Current.D3DMain.RefreshStyleOfAsync(tooth.PolylineHandle);
        }
    }

    /// <summary>
    /// Searches indices 0–15 for the upper jaw, or 16–31 otherwise, for the first NotHandled tooth.
    /// If there is none, an index outside that range jumps to the range start and an index inside
    /// it is kept. Example: lower jaw, all handled, current 5 gives 16.
    /// </summary>
    private async Task SelectNextToothAsync()
    {
        var isLowerJaw = Jaw.Value.HasFlag(EJaw.Lower);
        var isUpperJaw = Jaw.Value.HasFlag(EJaw.Upper);

        var firstToothIndex = isUpperJaw ? 0 : 16;
        var lastToothIndex = isUpperJaw ? 15 : 31;

        var nextTooth = await ToothList.FirstOrDefaultAsync((o, i) => (i >= firstToothIndex) && (i <= lastToothIndex) &&
                                                                      (o.Handled.Value ==
                                                                       ToothSchemaBase.EHandled.NotHandled));
        if (nextTooth != null)
        {
            _currentToothIndex = await ToothList.IndexOfAsync(nextTooth);
        }
        else if ((_currentToothIndex < firstToothIndex) || (_currentToothIndex > lastToothIndex))
        {
            _currentToothIndex = firstToothIndex;
        }

        await SelectCurrentToothAsync();
    }

    /// <summary>
    /// Always works on the tooth at _currentToothIndex. A null mesh returns the tooth untouched; a
    /// tooth without a point gets a new one, and a tooth with a point has it moved. addHistory =
    /// false lets the restore path rebuild points without recording history.
    /// </summary>
    private async Task<ToothSchemaBase.ToothListElement> AddPointAsync(Vector3 projectedPoint,
        RendererBase attachedTo, bool addHistory = true)
    {
        var tooth = ToothList.At(_currentToothIndex);
        if (attachedTo == null)
        {
            return tooth;
        }

        if (tooth.PointRenderer == null)
        {
            var renderer = new PointRenderer(attachedTo, projectedPoint, App.Current.D3DMain)
                { CurrentToolObject = eToolObject.ToolObjectPointSegmentation };
            // The tooth holds the renderer before styling because GetStyle(RendererBase) finds a
            // point's style by comparing it against each tooth's PointRenderer.
            tooth.PointRenderer = renderer;

            await RendererBase.InitRendererAsync(renderer);
            renderer.TooltipVisible = false; // disable tooltip

            RendererBase.Link(attachedTo, renderer);
            App.Current.D3DMain.Register(renderer);

            await renderer.RefreshToStyle();

            //events
            renderer.PointHitAsync.Add(PointHitAsync);
            renderer.DeletedAsync.Add(PointRenderer_Deleted);
            renderer.PointMovingAsync.Add(PointMovingAsync);
            renderer.PointMovedAsync.Add(PointMovedAsync);

            if (addHistory)
            {
                var description = string.Format("HistoryItem_Add_SegmentationPoint:{0}", tooth.Number);
                await HistoryManager.AddHistoryItemAsync(this, description);
            }
        }
        else
        {
            await tooth.PointRenderer.SetSpherePositionAsync(projectedPoint);
            if (addHistory)
            {
                var description = string.Format("HistoryItem_Move_SegmentationPoint:{0}", tooth.Number);
                await HistoryManager.AddHistoryItemAsync(this, description);
            }
        }

        return tooth;
    }

    /// <summary>
    /// Detaches all four handlers before disposing the renderer. Callers clear tooth.PointRenderer
    /// themselves.
    /// </summary>
    private async Task RemovePointAsync(PointRenderer p)
    {
        p.PointHitAsync.Remove(PointHitAsync);
        p.DeletedAsync.Remove(PointRenderer_Deleted);
        p.PointMovingAsync.Remove(PointMovingAsync);
        p.PointMovedAsync.Remove(PointMovedAsync);

        await p.DisposeAsync();
    }

    private async Task RemovePolylineAsync(eDentalObject polylineHandle)
    {
        await App.Current.D3DMain.SafeDestroyObjectAsync(polylineHandle);
    }

    /// <summary>
    /// Matches by reference; the result is null when no tooth owns the point.
    /// </summary>
    private Task<ToothSchemaBase.ToothListElement> ToothFromPointAsync(PointRenderer point)
    {
        return ToothList.FirstOrDefaultAsync(o => o.PointRenderer == point);
    }

    /// <summary>
    /// Saves the current index, both jaws' color arrays (null for a jaw with no tooth colors) and
    /// one PointInfo for each of the 32 entries in list order. RestoreToolStateAsync reads the
    /// PointInfos back by that same position.
    /// </summary>
    protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
    {
        base.CollectOptionalParameters(parameters);
        var toothcolorsu = GetToothColors(eDentalObject.Upper_Jaw_UMesh, out var assignedcolorsu);
        var toothcolorsl = GetToothColors(eDentalObject.Lower_Jaw_UMesh, out var assignedcolorsl);
        var pointInfos = ToothList
            .Select(o => new PointInfo()
                {
                    pointCenter = o.PointRenderer?.SpherePosition ??
                                  (o.Handled.Value == ToothSchemaBase.EHandled.Skipped
                                      ? new Vector3(float.MinValue)
                                      : Vector3.Zero),
                    polylineHandle = o.PolylineHandle
                }) //store also for not existing points with absolute value min value
            .ToArray();
        parameters.Add(TagCurrentToothIndex, _currentToothIndex);
        parameters.Add(TagToothColorsU, toothcolorsu);
        parameters.Add(TagToothColorsL, toothcolorsl);
        parameters.Add(TagAssignedColorsU, assignedcolorsu);
        parameters.Add(TagAssignedColorsL, assignedcolorsl);
        parameters.Add(TagPointInfos, pointInfos);
    }

    /// <summary>
    /// Rebuilds state in order. Each jaw with stored tooth colors gets its 16 tooth Colors, its
    /// arrays and its flag. Each saved point is then recreated without history, a skip is
    /// reapplied, or a polyline is relinked, and finally the saved index and its jaw become
    /// current.
    /// </summary>
    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
    {
        e.ParseSafely(TagCurrentToothIndex, out int currentToothIndex, 0, Conversions.AsInt);
        e.ParseSafely(TagToothColorsU, out uint[] toothColorsU);
        e.ParseSafely(TagToothColorsL, out uint[] toothColorsL);
        e.ParseSafely(TagAssignedColorsU, out uint[] assignedColorsU);
        e.ParseSafely(TagAssignedColorsL, out uint[] assignedColorsL);
        e.ParseSafely(TagPointInfos, out PointInfo[] pointInfos);

        var r = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(eDentalObject.Upper_Jaw_UMesh);
        if (r != null)
        {
            if (toothColorsU != null && toothColorsU.Any())
            {
                for (var i = 0; i < 16; i++)
                {
                    ToothList.At(i).Color = assignedColorsU[i]; //updates the teeth colors
                }

                SetToothColors(r, toothColorsU, assignedColorsU);
                // The current tooth is highlighted only in its own jaw. Saved index 20 draws the
                // upper mesh with -1 (all teeth dimmed) and the lower mesh with 20 % 16 = 4.
                UpdateColors(r, currentToothIndex < 16 ? currentToothIndex : -1);
                AlreadySegmented.Set(AlreadySegmented.Value | EJaw.Upper);
            }
        }

        r = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(eDentalObject.Lower_Jaw_UMesh);
        if (r != null)
        {
            if (toothColorsL != null && toothColorsL.Any())
            {
                for (var i = 0; i < 16; i++)
                {
                    ToothList.At(i + 16).Color = assignedColorsL[i]; //updates the teeth colors
                }

                SetToothColors(r, toothColorsL, assignedColorsL);
                UpdateColors(r, currentToothIndex >= 16 ? currentToothIndex % 16 : -1);
                AlreadySegmented.Set(AlreadySegmented.Value | EJaw.Lower);
            }
        }

        for (var i = 0; i < maxTeeth; i++)
        {
            var attachToRenderer =
                App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(
                    i < 16 ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh);

            if (pointInfos == null)
            {
                continue;
            }

            var pointInfo = pointInfos[i];
            // Testing X is enough because the skip sentinel sets every component to
            // float.MinValue.
            if (pointInfo.pointCenter.X == float.MinValue)
            {
                ToothList.At(i).Handled.Set(ToothSchemaBase.EHandled.Skipped);
            }
            else if (pointInfo.pointCenter != Vector3.Zero)
            {
                // AddPointAsync targets _currentToothIndex, so the index is pointed at i for each
                // restored point and replaced by the saved index afterwards.
                _currentToothIndex = i;
                var tooth1 = await AddPointAsync(pointInfo.pointCenter, attachToRenderer, false);
                tooth1.Handled.Set(ToothSchemaBase.EHandled.Handled);
                if (tooth1.PointRenderer != null)
                {
                    await tooth1.PointRenderer.RefreshToStyle();
                    // Points of a restored segmented jaw are locked again, as SegmentAllImplAsync
                    // does after segmenting.
                    if (AlreadySegmented.Value.HasFlag(i < 16 ? EJaw.Upper : EJaw.Lower))
                    {
                        tooth1.PointRenderer.ObjectLocked = true;
                    }
                }
            }

            if (!pointInfo.polylineHandle.IsNull())
            {
                var polylineRenderer =
                    await App.Current.D3DMain.FetchObjectAsync(pointInfo.polylineHandle);
                RendererBase.Link(attachToRenderer, polylineRenderer);
                await polylineRenderer.RefreshToStyle();
                ToothList.At(i).PolylineHandle = pointInfo.polylineHandle;
            }
        }

        var isLowerJaw = Jaw.Value.HasFlag(EJaw.Lower);
        var isUpperJaw = Jaw.Value.HasFlag(EJaw.Upper);

        _currentToothIndex = currentToothIndex;
        // If the saved tooth's jaw is already active, a restyle suffices; otherwise Jaw.SetAsync
        // runs SetAsync, which also restyles and selects.
        if (_currentToothIndex < 16)
        {
            if (isUpperJaw) await RefreshStyleAsync();
            else await Jaw.SetAsync(EJaw.Upper);
        }
        else
        {
            if (isLowerJaw) await RefreshStyleAsync();
            else await Jaw.SetAsync(EJaw.Lower);
        }

        await SelectCurrentToothAsync();

        SkipToothCmd.RaiseCanExecuteChanged();
        SegmentAllCmd.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Stores the given arrays themselves, not copies, so later in-place edits by
    /// RemoveSegmentation change the caller's arrays too.
    /// </summary>
    public void SetToothColors(DentalMeshRenderer jawRenderer, uint[] toothColors, uint[] assignedColors)
    {
        _toothColors[jawRenderer] = toothColors;
        _assignedColors[jawRenderer] = assignedColors;
    }

    /// <summary>
    /// The dictionaries are keyed by renderer, so the jaw is found by a linear scan on
    /// CurrentDentalObject. Both outputs are null when that jaw has no colors.
    /// </summary>
    public uint[] GetToothColors(eDentalObject dentalObject, out uint[] assignedColors)
    {
        foreach (var pair in _toothColors)
        {
            if (pair.Key.CurrentDentalObject == dentalObject)
            {
                assignedColors = _assignedColors[pair.Key];
                return pair.Value;
            }
        }

        assignedColors = null;
        return null;
    }

    /// <summary>
    /// Builds a display buffer from the stored vertex colors: uncolored vertices and the selected
    /// tooth's color stay as they are, and every other color is dimmed. With -1, colorToKeep is 0,
    /// so all colored vertices dim. Example: assigned[4] = C leaves C vertices bright and turns D
    /// into D.DimColor(). The stored array itself stays undimmed.
    /// </summary>
    public void UpdateColors(DentalMeshRenderer src, int toothIdx = -1)
    {
        if (!_toothColors.TryGetValue(src, out var toothColors)) return;
        //update the colors
        var colorToKeep = (uint)(toothIdx != -1 ? _assignedColors[src][toothIdx] : 0);

        var tmpColors = new List<uint>(toothColors.Length);
        foreach (var c in toothColors)
        {
            if (c != uint.MaxValue && c != colorToKeep)
            {
                tmpColors.Add(c.DimColor());
            }
            else
            {
                tmpColors.Add(c);
            }
        }

        src.UpdateVertexBuffer(tmpColors.ToArray());
        _hasSegmentation = false;
    }

    /// <summary>
    /// When an index is given, that tooth's color is erased in place and pushed to the mesh unless
    /// a preview is showing. If a preview is showing, the buffer is replaced by the stored tooth
    /// colors, or by the blank preview buffer, whichever has one entry per vertex.
    /// </summary>
    public void RemoveSegmentation(DentalMeshRenderer src, int toothIdx = -1)
    {
        if (toothIdx >= 0 && _toothColors.TryGetValue(src, out var pixelColors))
        {
            var colorToRemove = _assignedColors[src][toothIdx];
            for (var i = 0; i < pixelColors.Length; i++)
                if (pixelColors[i] == colorToRemove)
                    pixelColors[i] = uint.MaxValue;
            if (!_hasSegmentation)
                src.UpdateVertexBuffer(pixelColors);
        }

        if (_hasSegmentation)
        {
            if ((_toothColors.TryGetValue(src, out pixelColors) &&
                 src.ExtVertices.Length == pixelColors.Length) ||
                (_noColors.TryGetValue(src, out pixelColors) &&
                 src.ExtVertices.Length == pixelColors.Length))
            {
                src.UpdateVertexBuffer(pixelColors);
                _hasSegmentation = false;
            }
        }
    }

    /// <summary>
    /// A seed point is visible and grabbable only while its own jaw is active, and it references
    /// that jaw's mesh; other renderers use the base style.
    /// </summary>
    public override Style GetStyle(RendererBase r)
    {
        var isLowerJaw = Jaw.Value.HasFlag(EJaw.Lower);
        var isUpperJaw = Jaw.Value.HasFlag(EJaw.Upper);

        if (this.ToothList != null)
        {
            for (var i = 0; i < maxTeeth; i++)
            {
                var t = this.ToothList.At(i);
                if (t == null) continue;
                if (t.PointRenderer == r)
                {
                    var b = i < 16 ? isUpperJaw : isLowerJaw;
                    return new Style(b)
                    {
                        Reference = i < 16 ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh,
                        CanGrab = b,
                    };
                }
            }
        }

        return base.GetStyle(r);
    }

    /// <summary>
    /// Border polylines follow the same active-jaw rule as points. Jaw meshes combine active-jaw
    /// visibility with the base style and noGrab, other line renderers cannot be grabbed, and any
    /// remaining object gets null.
    /// </summary>
    public override Style GetStyle(eDentalObject o)
    {
        var isLowerJaw = Jaw.Value.HasFlag(EJaw.Lower);
        var isUpperJaw = Jaw.Value.HasFlag(EJaw.Upper);

        if (this.ToothList != null)
        {
            for (var i = 0; i < maxTeeth; i++)
            {
                var t = this.ToothList.At(i);
                if (t == null) continue;
                if (t.PolylineHandle == o)
                {
                    var b = i < 16 ? isUpperJaw : isLowerJaw;
                    return new Style(b)
                    {
                        Reference = i < 16 ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh,
                        CanGrab = b,
                    };
                }
            }
        }

        var noGrab = new Style()
        {
            CanGrab = true,
            NoGrabUndo = true,
            AlwaysRotateCamera = true
        };

        var r = base.GetStyle(o);
        switch (o)
        {
            case eDentalObject.Upper_Jaw_UMesh:
                return Style.Combine(new Style(isUpperJaw), Style.Combine(r, noGrab));
            case eDentalObject.Lower_Jaw_UMesh:
                return Style.Combine(new Style(isLowerJaw), Style.Combine(r, noGrab));
        }

        if (o.HasFlag(eDentalObject.DentalLineRenderer))
        {
            return new Style()
            {
                CanGrab = false,
                NoGrabUndo = true,
                AlwaysRotateCamera = true
            };
        }

        return null;
    }

    /// <summary>
    /// The tool returns one color per vertex, with uint.MaxValue meaning outside the preview.
    /// Previewed vertices are drawn opaque, and where tooth colors of matching length exist the
    /// remaining vertices show them dimmed.
    /// </summary>
    private async Task<bool> PreviewToothSegmentationAsync(DentalMeshRenderer src, Vector3 pt)
    {
        //triangle based
        var task = Tools.Tools.PreviewToothSegmentation(src.CurrentDentalObject, pt);
        var falseColors = await task.WaitUntilFinishedAndGetResult();
        if (!task.Succeeded) return false;


        // Every non-uint.MaxValue entry of this clone is reset in the loop below, so the stored
        // array ends up uint.MaxValue throughout: a blank buffer of the right length for
        // RemoveSegmentation.
        _noColors.AddOrReplace(src, (uint[])falseColors.Clone());
        if (_toothColors.TryGetValue(src, out var toothColors) && !(toothColors.Length == falseColors.Length))
        {
            toothColors = null; //Something wrong!
        }

        //=== Whole Tooth based==
        for (int i = 0; i < falseColors.Length; i++)
        {
            if (falseColors[i] != uint.MaxValue)
            {
                _noColors[src][i] = uint.MaxValue;
                Color c = new Color(falseColors[i]);
                // Keeps R, G and B but forces alpha to 255, so every previewed vertex is drawn
                // fully opaque.
                Color pc = new Color(c.R, c.G, c.B, (byte)255);
                falseColors[i] = (uint)pc.ToRgba();
            }
            else
            {
                if (toothColors != null && toothColors[i] != uint.MaxValue)
                {
                    falseColors[i] = toothColors[i].DimColor();
                }
            }
        }

        src.UpdateVertexBuffer(falseColors);
        _hasSegmentation = true;
        return true;
    }

    /// <summary>
    /// Indices1 becomes the 16 per-tooth colors and Indices2 the per-vertex colors of the mesh.
    /// </summary>
    private async Task<bool> SegmentTeethlineAsync(DentalMeshRenderer src, IList<Vector3> pts)
    {
        var task = Tools.Tools.SegmentTeethline(src.CurrentDentalObject, pts);
        var result = await task.WaitUntilFinishedAndGetResult();
        if (!task.Succeeded) return false;
        uint[] final_Colors = result.Indices1, pixelColors = result.Indices2;
        src.UpdateVertexBufferMaskWhite(pixelColors);

        _toothColors[src] = pixelColors;
        _assignedColors[src] = final_Colors;
        return true;
    }

    /// <summary>
    /// Groups vertex indices by color, skipping uint.MaxValue, and maps each color to its tooth by
    /// its position in the assigned colors, adding 16 for the lower mesh. Example: assigned[3] on
    /// the lower mesh gives list index 19. Each tooth's Color and existing polyline handle are set
    /// before the border tool runs.
    /// </summary>
    public async Task<bool> CalculateToothBorderAsync(DentalMeshRenderer src,
        IList<ToothSchemaBase.ToothListElement> toothList, int currentToothIdx)
    {
        var segments = new Dictionary<uint, List<int>>();
        for (var i = 0; i < _toothColors[src].Length; i++)
        {
            var color = _toothColors[src][i];
            if (color == uint.MaxValue)
            {
                continue;
            }

            if (!segments.TryGetValue(color, out var indices))
            {
                indices = new List<int>();
                segments[color] = indices;
            }

            indices.Add(i);
        }

        var polys = new List<eDentalObject>();
        foreach (var segment in segments)
        {
            var toothIdx = _assignedColors[src].IndexOf(segment.Key);
            if (src.CurrentDentalObject.IsLower()) toothIdx += 16;
            toothList[toothIdx].Color = segment.Key;
            polys.Add(toothList[toothIdx].PolylineHandle);
        }

        var task = Tools.Tools.CalculateTeethBorders(src.CurrentDentalObject, polys, segments);
        var result = await task.WaitUntilFinishedAndGetResult();
        if (!task.Succeeded) return false;

        // The unchanged dictionary is walked again in the same order as the first loop, so
        // result[i1] pairs with the segment that produced it.
        var i1 = 0;
        foreach (var segment in segments)
        {
            var toothIdx = _assignedColors[src].IndexOf(segment.Key);
            if (src.CurrentDentalObject.IsLower()) toothIdx += 16;
            var tooth = toothList[toothIdx];
            tooth.PolylineHandle = result[i1++];
            var render = App.Current.D3DMain.GetRenderer<RendererBase>(tooth.PolylineHandle);
            if (render == null) continue;
            //link the renderer to the src so they get changed together
            RendererBase.Link(src, render);
            await render.RefreshToStyle();
        }

        return true;
    }

    /// <summary>
    /// Sends the edited polyline, this tooth's color and the current vertex colors to the tool,
    /// forces the returned colors opaque, replaces the stored array with them and redraws with this
    /// tooth highlighted.
    /// </summary>
    public async Task<bool> AdjustSegmentationAsync(DentalMeshRenderer src, eDentalObject polyline, int toothIdx)
    {
        //===Triangle based==
        var color = _assignedColors[src][toothIdx];
        var oldMask = _toothColors[src];

        var task = Tools.Tools.AdjustSegmentation(polyline, src.CurrentDentalObject, color, oldMask);
        var newColors = await task.WaitUntilFinishedAndGetResult();
        if (!task.Succeeded) return false;

        for (int i = 0; i < newColors.Length; i++)
        {
            if (newColors[i] != uint.MaxValue)
            {
                Color c = new Color(newColors[i]);
                Color pc = new Color(c.R, c.G, c.B, (byte)255);
                newColors[i] = (uint)pc.ToRgba();
            }
        }


        _toothColors[src] = newColors;
        this.UpdateColors(src, toothIdx);
        return true;
    }
}
