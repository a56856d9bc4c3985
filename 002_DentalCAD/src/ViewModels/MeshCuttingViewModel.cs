/*
 * Lets the user cut a selected mesh along a closed polyline that follows a segmented vertex
 * region. When a mesh is picked or the tool opens, SuggestSegmentationAsync runs
 * SegmentMeshBottom, highlights the resulting vertices through a small lookup texture and traces
 * their outline into a polyline. Edits to that polyline re-segment the region inside it, Invert
 * swaps the region for its complement, and Cut splits the mesh with the region and line. _cutLine,
 * _cutRegion and _state are shared by all of these steps and are saved to or restored from
 * history.
 */
using Dental.CAD.History;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static Dental.VisLibPP.Application3D.D3DApp;

namespace Dental.CAD.ViewModels;

/// <summary>
/// View model for cutting a mesh.
/// </summary>
public class MeshCuttingViewModel : SelectMeshViewModelBase
{
    /// <summary>
    /// Key under which _state is written by CollectOptionalParameters and read back by
    /// RestoreToolStateAsync.
    /// </summary>
    public const string TagState = "state";

    private eDentalObject _cutLine;
    private int[] _cutRegion;
    private uint _textureID;

    /// <summary>
    /// Only Suggested changes how state is restored; any other value makes the tool compute a new
    /// suggestion.
    /// </summary>
    private enum EState
    {
        Default = -1,
        Suggested,
        Segmented,
    }

    private EState _state;

    public MeshCuttingViewModel()
        : this(CtorArgs.Default)
    {
    }

    public MeshCuttingViewModel(CtorArgs args)
        : base(args)
    {
        SuggestSegmentationCommand = new AsyncRelayCommand(RCCA(nameof(SuggestSegmentationCommand)), null, () => SuggestSegmentationAsync());
        InvertSegmentationCommand = new AsyncRelayCommand(RCCA(nameof(InvertSegmentationCommand)), null, () => InvertSegmentationImplAsync());
        CutMeshCommand = new AsyncRelayCommand(RCCA(nameof(CutMeshCommand)), null, () => CutMeshImplAsync());
    }

    /// <summary>
    /// Returns a null object when no mesh is being edited, so every command checks IsNull before
    /// doing any work.
    /// </summary>
    private eDentalObject ReferenceO => EditingMesh?.CurrentDentalObject ?? 0; // Reference mesh to find cut line

    /// <summary>
    /// Links the polyline's renderer to the mesh it lies on. It does nothing if either object is
    /// null or no renderer is found.
    /// </summary>
    private async Task ShowPolylineAsync(eDentalObject src, eDentalObject poly)
    {
        if (src.IsNull() || poly.IsNull()) return;
        var renderer = await App.Current.D3DMain.FetchObjectAsync(poly);
        if (renderer is not null) renderer.ReferenceDentalObject = src;
    }

    /// <summary>
    /// Runs whenever a point on a polyline is moved, added or deleted. Any other action leaves the
    /// history tag empty.
    /// </summary>
    private async Task ContentChangedAsync(DentalLineRenderer.ContentChangedArgs e)
    {
        var tagHistory = string.Empty;
        switch (e.Action)
        {
            case VisLib.Messages.EActionTaken.Changed:
                tagHistory = "HistoryItem_Move_Point";
                break;
            case VisLib.Messages.EActionTaken.Added:
                tagHistory = "HistoryItem_Add_Point";
                break;
            case VisLib.Messages.EActionTaken.Deleted:
                tagHistory = "HistoryItem_Delete_Point";
                break;
        }

        // The region is recomputed before the history item is written, so the item stores the
        // region that matches the edited line.
        await RefreshSegmentationMaskAsync();
        await HistoryManager.AddHistoryItemAsync(this, tagHistory, _cutRegion);
    }

    /// <summary>
    /// Segments the reference mesh inside _cutLine using the current _cutRegion, then highlights
    /// the result.
    /// </summary>
    private async Task RefreshSegmentationMaskAsync()
    {
        ShowArea(await Tools.Tools.SegmentInsidePolylineWithErosion(ReferenceO, _cutLine, _cutRegion).WaitUntilFinishedAndGetResult());
    }

    /// <summary>
    /// Each call replaces _cutLine with a new polyline object. Callers clear the previous line
    /// first.
    /// </summary>
    private async Task<eDentalObject> GetPolylineAsync()
    {
        _cutLine = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.Polyline);
        return _cutLine;
    }

    /// <summary>
    /// Tells the mesh to look up highlighted vertices in the lookup texture, shown over grayscale.
    /// _cutRegion is updated even when no mesh is being edited.
    /// </summary>
    private void ShowArea(int[] areaVertices)
    {
        if (EditingMesh is var mesh and not null)
        {
            mesh.LookupTextureID = _textureID;
            mesh.GrayscaleOnTexture = true;
            mesh.HighlightVertices(areaVertices);
        }

        _cutRegion = areaVertices;
    }

    /// <summary>
    /// Resets every piece of cut state so that the next step starts with no line and no region.
    /// </summary>
    private async Task DestroyCutLineAsync()
    {
        _cutRegion = null;
        await App.Current.D3DMain.SafeDestroyObjectAsync(_cutLine, true);
        _cutLine = 0;
        _state = EState.Default;
    }

    protected override async Task RestoreToolStateAsync(Messages.RestoreToolStateMessage e)
    {
        await base.RestoreToolStateAsync(e);

        var refO = ReferenceO;
        e.ParseSafely(TagState, out EState s, EState.Default, Conversions.AsEnum<EState>);
        _state = s;

        var selection = e.GetBinaryData<int>().ToArray();
        // A saved Suggested state brings back the stored vertex indices and rebuilds the outline
        // from them. Any other state discards the saved selection and segments again.
        _cutRegion = s == EState.Suggested ? selection ?? [] : null;
        if (s == EState.Suggested)
        {
            await App.Current.D3DMain.SafeDestroyObjectAsync(_cutLine, true);
            _cutLine = 0;
            await GetSegmentationFromIndicesAsync(_cutRegion, refO);
        }
        else
        {
            await SuggestSegmentationAsync();
        }
    }

    protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
    {
        base.CollectOptionalParameters(parameters);
        parameters.AddOrReplaceNoCase(TagState, _state);
    }

    public override void AfterInitialization()
    {
        base.AfterInitialization();
        GetNameAndIcon("SymbolImage_MeshCut");
    }

    public override void ResetToStandardView()
    {
        base.ResetToStandardView();
        PreferredView = null;
    }

    protected override async Task OnEditingIndexChangedAsync()
    {
        await base.OnEditingIndexChangedAsync();

        // While history is being replayed, RestoreToolStateAsync rebuilds the segmentation, so no
        // new suggestion is made here.
        if (!HistoryManager.Instance.IsRestoring)
        {
            await SuggestSegmentationAsync();
        }
    }

    public override async Task OnVisibilityChanged(bool show)
    {
        {
            // Create texture for mesh splitting
            _state = EState.Default;
            var target = App.Current.D3DMain;
            if (show)
            {
                _textureID = await target.TextureManager.RegisterAsync(
                    () =>
                    {
                        var textureBlueArea = new DX_Texture2D<int>(target.ImmediateContext, Vortice.DXGI.Format.R8G8B8A8_UNorm, 2, 1);
                        var pixels = new int[] { unchecked((int)0xFFFFFFFF), unchecked((int)0xFF0000FF) };
                        textureBlueArea.Upload(pixels);
                        return textureBlueArea;
                    });
            }
            else
            {
                target.TextureManager.DeleteAndDispose(ref _textureID);
            }
        }
        await base.OnVisibilityChanged(show);

        if (show)
        {
            // Polyline edits are only handled while the tool is visible, and hiding the tool also
            // removes the cut line.
            DentalLineRenderer.ContentChangedAsync.Add(ContentChangedAsync);
        }
        else
        {
            DentalLineRenderer.ContentChangedAsync.Remove(ContentChangedAsync);
        }

        if (!show)
        {
            await DestroyCutLineAsync();
        }
    }

    public override VisLibPP.XMLUtils.Style GetStyle(eDentalObject o)
    {
        var refO = ReferenceO;

        // Renderers get a style built from whether they are the reference mesh. Splines can be
        // grabbed and are tied to that mesh.
        if (o.HasFlag(eDentalObject.Renderer))
        {
            return new(refO == o);
        }
        else if (o.HasFlag(eDentalObject.Spline))
        {
            return new(true) { CanGrab = true, Reference = refO };
        }
        else
        {
            return base.GetStyle(o);
        }
    }

    public override string HelpID => "VM_MeshCut";

    public IRelayCommand SuggestSegmentationCommand { get; }

    private async Task SuggestSegmentationAsync()
    {
        // Any earlier line and region are cleared before a new suggestion is made, so a failure
        // leaves no line or region behind.
        await DestroyCutLineAsync();
        var refO = ReferenceO;
        if (refO.IsNull()) return;

        using var busy = new BusyMessage.RegionByResource("MessageCutMesh_Segmentation");
        var task1 = Tools.Tools.SegmentMeshBottom(App.Current.D3DMain.GetRenderer<RendererBase>(refO));
        var r1 = await task1.WaitUntilFinishedAndGetResult();

        if (!task1.Succeeded)
        {
            MainViewModel.InformationDialogByResourcesNoWait("Step_CutMesh_Title", "Step_CutMesh_Message");
            return;
        }

        var indices = r1;
        // A true result means outline computation failed and the user was already told, so no
        // history item is added.
        if (await GetSegmentationFromIndicesAsync(indices, refO))
        {
            return;
        }

        if (!HistoryManager.Instance.IsRestoring)
        {
            await HistoryManager.AddHistoryItemAsync(this, "CutMesh_SuggestCutMeshHistory", _cutRegion);
        }
    }

    // Helper method to process the segmentation logic after obtaining segmentation indices
    private async Task<bool> GetSegmentationFromIndicesAsync(int[] indices, eDentalObject refO)
    {
        ShowArea(indices);

        var p = await GetPolylineAsync();

        if (!await Tools.Tools.ComputeOutline(refO, p, indices).WaitUntilFinishedAndReportStatus())
        {
            MainViewModel.InformationDialogByResourcesNoWait("Step_CutMesh_Title", "Step_CutMesh_Message");
            return true;
        }

        await ShowPolylineAsync(refO, p);

        _state = EState.Suggested;

        return false;
    }

    public IRelayCommand InvertSegmentationCommand { get; }

    private async Task InvertSegmentationImplAsync()
    {
        var refO = ReferenceO;
        if (refO.IsNull()) return;

        var src = EditingMesh;
        // Inverting needs an existing region to take the complement of.
        if (_cutRegion is null) return;
        using var busy = new BusyMessage.RegionByResource("MessageCutMesh_Segmentation");
        await Task.Run(async () =>
        {
            // Builds the complement of the region. For example, with 5 vertices and region {1,2},
            // the result is {0,3,4}. If the region covers every vertex, vertex 0 is kept so that
            // the highlight is never empty.
            var vs = src.NumVertices;
            var remains = new HashSet<int>();
            for (var i = 0; i < vs; ++i)
            {
                remains.Add(i);
            }
            remains.ExceptWith(_cutRegion);
            if (remains.Count == 0) remains.Add(0);
            ShowArea(remains.ToArray());
            // ShowArea has already replaced _cutRegion, so the history item stores the inverted
            // region.
            await HistoryManager.AddHistoryItemAsync(this, "CutMesh_InvertSegmentationHistory", _cutRegion);
        });
    }

    public IRelayCommand CutMeshCommand { get; }

    private async Task CutMeshImplAsync()
    {
        var refO = ReferenceO;
        if (refO.IsNull()) return;

        using (new BusyMessage.RegionByResource("MessageCutMesh_Cutting"))
        {
            // Cuts the reference mesh with the current region and line. A null result means the
            // cut failed, and it leaves the line and region in place.
            var result = await Tools.Tools.CutAsync(refO, _cutRegion, _cutLine, refO, eDentalObject.Null);

            if (result is null)
            {
                MainViewModel.InformationDialogByResourcesNoWait("Step_CutMesh_Title", "Step_CutMesh_Message");
                return;
            }

            await DestroyCutLineAsync();
            _state = EState.Segmented;


            await HistoryManager.AddHistoryItemAsync(this, "CutMesh_CutMeshHistory");
        }

        // Segments the mesh left after the cut, so the user can go on cutting. This resets _state
        // again through DestroyCutLineAsync.
        await SuggestSegmentationAsync(); // Magic trick to continue surface segmentation
    }
}
