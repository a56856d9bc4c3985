/*
 * A view model for a side panel that shows the denture border of a jaw mesh as a highlighted set
 * of mesh vertices and lets the user change that set. When focus arrives, it resolves the jaw mesh
 * from the root tool's first input slot and picks the upper or lower border polyline. It then
 * fetches both renderers and derives a vertex segmentation from the line. The delete, resuggest,
 * erode and dilate commands, and brush editing, each produce a new vertex set.
 * ContinueWithSegmentationAsync turns that set back into a border line, stores it in _segment0 and
 * paints it. History items carry _segment0 under TagSegment0, and RestoreStateAsync reapplies it.
 */
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.Tools;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Core;
using Dental.VisLib.Messages;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Vortice.DXGI;

namespace Dental.CAD.ViewModels.Expands
{
    public class DentureBorderEditingExpand : SizeableVMBase, IExpandVM
    {
        /// <summary>
        /// Renderer of the jaw mesh. While it is null, all four commands do nothing.
        /// </summary>
        private RendererBase            _jawMeshRenderer;
        private DentalLineRenderer      _dbLineRenderer;
        public Property < bool      >   LineIsEmpty { get; set; }

        /// <summary>
        /// Current vertex indices of the segmented region on the jaw mesh. It is the input for
        /// erode and dilate and is what history saves. It is null until a segmentation has been
        /// applied.
        /// </summary>
        private int[]                   _segment0;
        /// <summary>
        /// Lookup texture used for the highlight. It is registered in OnShowingAsync and released
        /// in OnHidingAsync.
        /// </summary>
        private uint                    _textureID;

        private eDentalObject           _dentureBorder;
        private eDentalObject           _jawMesh;
        private ToolViewModelBase      _rootVM;

        /// <summary>
        /// Distance passed to the erode and dilate tools on each click.
        /// </summary>
        public const float              MorphologyStep = 1.5f;
        public const string             TagSegment0 = "Json_Segment0";

        public readonly AsyncUIPropertyS < bool > EditDirectly;
        public readonly UIPropertyS < UniCutVM.EMode > SelectionMode;

        public DentureBorderEditingExpand(ToolViewModelBase root)
        {
            _rootVM = root;
            EditDirectly = new(UID(nameof(EditDirectly)), new(OnEditDirectlyChangedAsync));
            // True only while EditDirectly is false, so delete, resuggest, less and more are
            // disabled during brush editing. Leaving brush mode replaces the segmentation with the
            // brushed selection anyway.
            var deleteOrResuggestCanExecute = new Property<bool>(AutoCompute.Get(EditDirectly, a => !a));
            BackCmd = new AsyncRelayCommand(RCCA(nameof(BackCmd)), default, () => App.Current.MainViewModel.FocusToTabAsync(0));
            ResuggestCmd = new AsyncRelayCommand(RCCA(nameof(ResuggestCmd)), new(true, deleteOrResuggestCanExecute), RessuggestImplAsync);
            DeleteCmd = new AsyncRelayCommand(RCCA(nameof(DeleteCmd)), new(true, deleteOrResuggestCanExecute), DeleteImplAsync);
            SegmentLessCmd = new AsyncRelayCommand(RCCA(nameof(SegmentLessCmd), false, true), new(true, deleteOrResuggestCanExecute), SegmentLessImplAsync);
            SegmentMoreCmd = new AsyncRelayCommand(RCCA(nameof(SegmentMoreCmd), false, true), new(true, deleteOrResuggestCanExecute), SegmentMoreImplAsync);
            // Mirrors the mode onto the 3D view: Inverted sets InvertedSelectionMode to true, and
            // any other mode sets it to false.
            SelectionMode = new(UID(nameof(SelectionMode)), new((enforce, code, self) => App.Current.D3DMain.InvertedSelectionMode.Set(self.ReadonlyValue == UniCutVM.EMode.Inverted, default, true, true)));
            Focused = new(UID(nameof(Focused)), new(OnFocusedChangedAsync));
            LineIsEmpty = new();
            LineIsEmpty.Set(false, default, true, true);
        }

        public IRelayCommand BackCmd { get; }

        public IRelayCommand DeleteCmd { get; }

        private async Task DeleteImplAsync()
        {
            if (_jawMeshRenderer is not null)
            {
                // An empty vertex set with updateDB true rebuilds the border from no vertices.
                // Unless the functional-link branch re-segments, LineIsEmpty ends up true and the
                // line is hidden.
                int[] newSegment = [];
                await ContinueWithSegmentationAsync(newSegment, true);
                await SaveHistoryAsync("HistoryItem_DeletedLine", true);
            }
        }

        public IRelayCommand ResuggestCmd { get; }

        private async Task RessuggestImplAsync()
        {
            if (_jawMeshRenderer is not null)
            {
                // The border polyline itself is regenerated first. The segmentation is then
                // derived from the new line, so updateDB is false: the line is already current.
                await Tools.Tools.ReSuggest([_dentureBorder], 0.5f, false).WaitUntilFinished();
                var segmentation = await SegmentNewDB();
                await ContinueWithSegmentationAsync(segmentation, false);
                await SaveHistoryAsync("DentureBorder_ReSuggest", true);
            }
        }

        public IRelayCommand SegmentLessCmd { get; }

        private async Task SegmentLessImplAsync()
        {
            if (_jawMeshRenderer is not null)
            {
                var newSegment = _segment0;
                // Shrinks the region by MorphologyStep. If the tool returns null, the previous set
                // is kept.
                newSegment = await Tools.Tools.ErodeMeshRegionAsync(_jawMesh, newSegment, MorphologyStep) ?? newSegment;
                await ContinueWithSegmentationAsync(newSegment, true);
                // History is saved on the thread pool without awaiting, so the command finishes
                // before the history item is written.
                _ = Task.Run(() => SaveHistoryAsync("DentureBorder_HistoryItem_SegmentMorphology", true, "_segment0##wait##NO_ONE_WILL_MATCH_THIS STRING"));
            }
        }

        public IRelayCommand SegmentMoreCmd { get; }

        private async Task SegmentMoreImplAsync()
        {
            if (_jawMeshRenderer is not null)
            {
                var newSegment = _segment0;
                // Grows the region by MorphologyStep. If the tool returns null, the previous set
                // is kept.
                newSegment = await Tools.Tools.DilateMeshRegionAsync(_jawMesh, newSegment, MorphologyStep) ?? newSegment;
                await ContinueWithSegmentationAsync(newSegment, true);
                _ = Task.Run(() => SaveHistoryAsync("DentureBorder_HistoryItem_SegmentMorphology", true, "_segment0##wait##NO_ONE_WILL_MATCH_THIS STRING"));
            }
        }

        /// <summary>
        /// Returns default, so no activity property is exposed.
        /// </summary>
        public ISyncPropertyByType < bool              > Active { get => default; }
        public AsyncUIPropertyS  < bool              >   Focused { get; }
        public string                                     ExpandType { get => "Expand_DentureBorderEditingExpand"; }
        public EAppMode?                                  License { get => default; }
        public string                                     ExpandIcon { get => "Expand_DentureBorderEditingExpand"; }
        public void                                       CollectOptionalParameters(Dictionary < string, object > parameters) { }
        public Task <bool>                                ExecuteAsync() => Task.FromResult(true);
        public Task                                       InitializeAsync() => Task.CompletedTask;

        public Task OnHidingAsync()
        {
            D3DApp target = App.Current.D3DMain;
            target.ToCenterOverride = null;
            // Takes the field by reference so the texture manager can delete the texture under
            // that id.
            target.TextureManager.DeleteAndDispose(ref _textureID);
            SelectionMode.Set(UniCutVM.EMode.Normal, default, true, true);
            return Task.CompletedTask;
        }

        public Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;

        public Task OnShowingAsync()
        {
            D3DApp? target = App.Current.D3DMain;
            Vortice.Mathematics.Color color1 = StyleManager.Instance.GetColor("UniCut:Color1", new(78, 112, 60));
            Vortice.Mathematics.Color color2 = StyleManager.Instance.GetColor("UniCut:Color2", new(60, 75, 112));
            // Builds a 100×1 RGBA lookup strip: 2*i > 100 means entries 0–50 get color1 and
            // entries 51–99 get color2. For example, i=50 gives 100, which is not greater than
            // 100, so color1; i=51 gives color2.
            _textureID = target.TextureManager.Register(new RegisterItem < DX_Texture2D < int > >.GeneratorFunc(() =>
            {
                int[] colors = new int[100];
                for (int i = 0; i < 100; ++i)
                {
                    colors[i] = (2 * i) > 100 ? color2.ToRgba() : color1.ToRgba();
                }
                DX_Texture2D<int> retVal = new(target.ImmediateContext, Format.R8G8B8A8_UNorm, 100, 1);
                retVal.Upload(colors);
                return retVal;
            }));
            SelectionMode.Set(UniCutVM.EMode.Normal, default, true, true);
            return Task.CompletedTask;
        }

        public Task RestoreStateAsync(RestoreToolStateMessage e)
        {
            // Resolves the same mesh, border and renderers as OnFocusedChangedAsync, so a restore
            // works even if focus has not changed.
            _jawMesh = _rootVM.GetInputSlotItem(0);
            _dentureBorder = _jawMesh.IsUpper() ? eDentalObject.Upper_DentureBorders_UPolyline : eDentalObject.Lower_DentureBorders_UPolyline;
            D3DApp app = App.Current.D3DMain;
            _jawMeshRenderer = app.GetRenderer<RendererBase>(_jawMesh);
            _dbLineRenderer = app.GetRenderer<DentalLineRenderer>(_dentureBorder);
            // If the tag is missing, s stays null and the current _segment0 is kept.
            e.ParseSafely(TagSegment0, out int[]? s);
            if (s is not null)
            {
                _segment0 = s;
                // Applies the saved set only while focused, blocking on Wait(). With updateDB
                // false, only the mask and LineIsEmpty are refreshed; the border line is not
                // regenerated.
                if (Focused.Value) ContinueWithSegmentationAsync(s, false).Wait();
            }
            return Task.CompletedTask;
        }

        public void SaveSettings() { }
        public Task UndoExecuteAsync() => Task.CompletedTask;

        /// <summary>
        /// Segments the jaw mesh by the border line, then picks the side by counting the mesh's
        /// open-boundary vertices that fall inside or outside the region.
        /// </summary>
        private async Task<int[]?> SegmentNewDB()
        {
            int[] segmentation = await Tools.Tools.SegmentMeshRegionAsync(_jawMesh, _dentureBorder, 0);
            int nBdrVsOutside = 0;
            int nBdrVsInside = 0;
            var lookUp = segmentation.ToHashSet();
            foreach (int[] bdr in await VisLib.Core.Tools.GetMeshBoundaries(1000f, _jawMesh).WaitUntilFinishedAndGetResultEx())
            {
                foreach (var v in bdr)
                {
                    if (lookUp.Contains(v)) ++nBdrVsInside;
                    else ++nBdrVsOutside;
                }
            }
            // Example: with 300 boundary vertices, 200 inside and 100 outside, 100 < 200, so the
            // region is inverted. The result is the side holding fewer boundary vertices; a tie
            // keeps the region as segmented.
            if (nBdrVsOutside < nBdrVsInside)
            {
                segmentation = await Tools.Tools.InvertMeshRegionAsync(_jawMesh, segmentation);
            }
            return segmentation;
        }

        private async Task ContinueWithSegmentationAsync(int[]? segmentation, bool updateDB)
        {
            if (updateDB)
            {
                // When the set covers every vertex, the border is taken from the mesh boundary
                // instead of the outline of the region.
                bool isFullMesh = segmentation.Length == _jawMeshRenderer!.NumVertices;
                eDentalObject? temp =
                    isFullMesh
                        ? await Tools.Tools.ComputeBoundary(_jawMesh, true).WaitUntilFinishedAndGetResultEx()
                        : await Tools.Tools.ComputeOutline(_jawMesh, segmentation!, true).WaitUntilFinishedAndGetResultEx();
                // A null result leaves the border object untouched, but the given segmentation is
                // still stored and shown.
                if (temp!=null)
                {
                    // The computed line is copied into the border object and the temporary object
                    // destroyed; links are then updated against the new border.
                    await Tools.Tools.Copy(new[] { temp.Value }, new[] { _dentureBorder }).WaitUntilFinishedAndReportStatusEx();
                    await VisLib.Core.Tools.Destroy(new[] { temp.Value }).WaitUntilFinishedAndReportStatusEx();
                    await VisLib.Core.Tools.UpdateFunctionalLinks().WaitUntilFinishedAndReportStatusEx();
                    // For a border flagged FunctionalLinkGroupA, the stored segmentation is
                    // re-derived from the border line after the link update instead of using the
                    // input set.
                    if (_dentureBorder.HasFlag(eDentalObject.FunctionalLinkGroupA)) segmentation = await SegmentNewDB();
                }
            }
            // The line renderer is shown only when the segmentation has at least one vertex.
            LineIsEmpty.Set(segmentation is null || !segmentation.Any(), default, true, true);
            await _dbLineRenderer!.RefreshToStyle(new(!LineIsEmpty.ReadonlyValue));
            _segment0 = segmentation;
            UpdateSegmentationMask(segmentation);
        }

        private void UpdateSegmentationMask(int[]? segmentation)
        {
            if (_jawMeshRenderer is not null)
            {
                // The texture is reassigned on every call. A null segmentation, as passed on
                // losing focus, goes straight to HighlightVertices.
                _jawMeshRenderer.LookupTextureID = _textureID;
                _jawMeshRenderer.GrayscaleOnTexture = false;
                _jawMeshRenderer.HighlightVertices(segmentation, 1f, 0f);
            }
        }

        // To contribute to saving the history:
        private Dictionary<string, object> CollectParameters()
        {
            // ToArray stores a copy, so later reassignments of _segment0 do not affect the saved
            // item. A null segment is saved as an empty array.
            return new()
            {
                { TagSegment0, _segment0?.ToArray() ?? [] }
            };
        }

        private async Task SaveHistoryAsync(string id, bool saveCoreState = false, string? name = null)
        {
            // Skips recording while history is being restored, so a restore does not add new
            // items.
            if (HistoryManager.Instance.IsRestoring) return;
            await HistoryManager.AddHistoryItemAsync(_rootVM, id, CollectParameters(), saveCoreState, name);
        }

        protected async Task ContentChangedAsync(DentalLineRenderer.ContentChangedArgs args)
        {
            string message = string.Empty;
            // Point edits map Changed, Added and Deleted to their own messages, and a translated
            // outside line maps to a region move. Any other case leaves the message empty.
            if (args.Source.HasFlag(eDentalObject.DentureBorderLineOutside))
                switch (args.Action)
                {
                    case EActionTaken.Changed: message = "HistoryItem_Move_Point"; break;
                    case EActionTaken.Added: message = "HistoryItem_Add_Point"; break;
                    case EActionTaken.Deleted: message = "HistoryItem_Delete_Point"; break;
                }
            else if (args.Source.HasFlag(eDentalObject.DentureBorderLineTranslatedOutside))
            {
                message = "HistoryItem_Move_Region";
            }
            // The fields are read once into locals, so the awaited call works on one consistent
            // set.
            int[]? segmentation = _segment0;
            RendererBase? r0 = _jawMeshRenderer;
            DentalLineRenderer? r1 = _dbLineRenderer;
            if (_segment0 is not null && r0 is not null && r1 is not null)
            {
                // Re-segments inside the edited polyline, starting from the previous region. A
                // null result keeps the old segmentation and mask.
                int[]? newSegmentation = await Tools.Tools.SegmentInsidePolylineWithErosion(r0.CurrentDentalObject, r1.CurrentDentalObject, segmentation!).WaitUntilFinishedAndGetResultEx();
                if (newSegmentation is not null)
                {
                    _segment0 = newSegmentation;
                    UpdateSegmentationMask(newSegmentation);
                }
            }
            // A history item is added even when the segmentation did not change, without saving
            // core state.
            await HistoryManager.AddHistoryItemAsync(_rootVM, message, CollectParameters(), default, default);
        }

        private async Task OnEditDirectlyChangedAsync(bool enforce, bool code, AsyncUIPropertyBase<bool> self)
        {
            D3DApp? target = App.Current.D3DMain;
            // Entering brush mode clears the mesh highlight, switches to sticky brush selection on
            // the jaw mesh, and preselects the current region.
            if (self.ReadonlyValue)
            {
                Vortice.Mathematics.Color color2 = StyleManager.Instance.GetColor("UniCut:Color2", new(60, 75, 112));
                target.SelectionColor.Set(color2.ToRgba(), default, true, true);
                _jawMeshRenderer!.HighlightVertices([], 1f, -1f);
                await target.VertexSelectionMethod.SetAsync(D3DApp.EVertexSelectionMethod.BrushVisible, default, true, true);
                target.StickySelection.Set(true, default, true, true);
                target.VertexSelectionRenderer.Set(_jawMeshRenderer, default, true, true);
                target.SetSelectedVertices(_segment0);
            }
            else
            {
                // The brushed selection is read before the selection is cleared below; it then
                // becomes the new segmentation and border.
                int[]? result = target.GetSelectedVertices().ToArray();
                await target.VertexSelectionMethod.SetAsync(D3DApp.EVertexSelectionMethod.NoSelection, default, true, true);
                target.StickySelection.Set(false, default, true, true);
                target.VertexSelectionRenderer.Set(default, default, true, true);
                target.SetSelectedVertices(default);
                await ContinueWithSegmentationAsync(result, true);
                target.SelectionColor.Set(-16776961, default, true, true);
            }
            if (_dbLineRenderer is not null)
            {
                // The line is hidden while editing directly or when the segmentation is empty.
                await _dbLineRenderer.RefreshToStyle(new(!self.ReadonlyValue && !LineIsEmpty.ReadonlyValue));
            }
        }

        private async Task OnFocusedChangedAsync(bool enforce, AsyncUIPropertyBase<bool> self)
        {
            if (self.Value)
            {
                // The handler list is static, so each Add here must be matched by the Remove on
                // losing focus, or edits would keep reaching this instance.
                DentalLineRenderer.ContentChangedAsync.Add(ContentChangedAsync);
                _jawMesh = _rootVM.GetInputSlotItem(0);
                _dentureBorder = _jawMesh.IsUpper() ? eDentalObject.Upper_DentureBorders_UPolyline : eDentalObject.Lower_DentureBorders_UPolyline;
                D3DApp? target = App.Current.D3DMain;
                _jawMeshRenderer = target.GetRenderer<RendererBase>(_jawMesh);
                _dbLineRenderer = target.GetRenderer<DentalLineRenderer>(_dentureBorder);
                var s = await SegmentNewDB();
                await ContinueWithSegmentationAsync(s, false);
                // Recomputes LineIsEmpty from the stored segment after the segmentation has been
                // applied.
                LineIsEmpty.Set(!_segment0.Any(), default, true, true);
            }
            else
            {
                DentalLineRenderer.ContentChangedAsync.Remove(ContentChangedAsync);
                UpdateSegmentationMask(null);
            }
        }
    }
}
