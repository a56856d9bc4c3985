/*
 * Handles the 3D-view side of the print studio. It picks renderer styles through the platforms and
 * deletes or duplicates print items. Both of those confirm with the user, show a busy region, run
 * the before-hooks, process each item, then refresh collisions and data paths and run the
 * after-hooks. It also maps undo/redo renderers back to a platform/plunger selection and forwards
 * preview settings to the `_preview` renderer. It folds per-platform flag lists into overall
 * detection properties and holds the static interaction definitions used by the editing tools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.XMLUtils;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.CAD.ViewModels;
using Dental.Utils.History;
using SkiaSharp;
using Windows.UI.Notifications;
using Vortice.Mathematics;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioCore
    {
        #region Methods

        /// <inheritdoc />
        public Style GetStyle(RendererBase r)
        {
            // Intrinsic attributes depend on the selected platform (for debugging purposes).
            bool foo = DisplayPlatformComponents.Value;
            int selectedPlatformIndex = PlatformIdx.Value;
            // ElementAtOrDefault gives null for -1 or any index past the end, so no exception is
            // thrown; with -1 the null is never compared, because the index test short-circuits
            // first.
            PrintStudioPlatform selectedPlatform = Platforms.ElementAtOrDefault(selectedPlatformIndex);
            foreach (PrintStudioPlatform pla in Platforms) {
                // The flag is true only when platform components are displayed and either all
                // platforms are shown (-1) or this platform is the selected one; the first
                // platform that recognises the renderer decides the style.
                Style result = pla.GetStyle(foo && (selectedPlatformIndex == -1 || pla == selectedPlatform), r);
                if (result != null)
                    return result;
            }
            // Reached when no platform returns a style for the renderer, including when Platforms
            // is empty.
            return null;
        }
        /// <summary>
        /// Returns false when the list is empty or the user declines, and true once the batch has
        /// run. It still returns true if the last remaining item was kept back by
        /// DeleteItemFromInteractionAsync.
        /// </summary>
        public async Task<bool> DeletePrintItemsFromRendererAsync(List<PrintStudioItem> items)
        {
            // Do nothing wehn this list is empty.
            if (!items.Any())
                return false;
            // User confirmation:
            if (items.Count > 1)
            {
                string title = Resources.GetString("PrintStudio_Dialog_Delete_Multiple_Title");
                string content = Resources.GetString("PrintStudio_Dialog_Delete_Multiple", items.Count);
                // A batch of two or more gets a dialog showing the count; a single item gets the
                // dialog below, naming its SourceID.
                if (!await MainViewModel.ConfirmationDialog(title, content, new(1)))
                    return false;
            } else
            {
                string title = Resources.GetString("PrintStudio_Dialog_Delete_Title");
                string content = Resources.GetString("PrintStudio_Dialog_Delete", items[0].SourceID);
                if (!await MainViewModel.ConfirmationDialog(title, content, new(2)))
                    return false;
            }
            // Show busy region for the duration of the method:
            string msg = items.Count > 1 ? Resources.GetString("PrintStudio_Region_Delete_Multiple") : Resources.GetString("PrintStudio_Region_Delete");
            // The busy region is disposed when the block is left, whether by return or by
            // exception.
            using (new BusyMessage.Region(msg, false))
            {
                // Crucial task before the actual deletion.
                await BeforeItemDeletingAsync.InvokeAsync();
                // We do it item by item, because we may need to query user individually
                // for each item when the item is the only one left.
                foreach (var item in items)
                    await DeleteItemFromInteractionAsync(item, false);
                // Crucial task after deleting any item.
                await UpdateCollisionStateAsync();
                // Items were deleted with collide set to false, so the collision state is computed
                // once here for the whole batch instead of once per item.
                await RemoveEmptyEntitiesAsync();
                // If the print item was part of a 'step-body' serial, we need to update the data paths after deleting it.
                foreach (PrintStudioItem pi in EnumItems(false))
                    pi.UpdateDataPaths();
                // Data paths of every remaining item are refreshed before the after-hook runs, so
                // listeners see consistent paths.
                await AfterItemDeletedAsync.InvokeAsync();
                return true;
            }
        }

        /// <summary>
        /// Delete a print item from the renderer.
        /// Also remove the item from its owner platform and plunger.
        /// </summary>
        private async Task DeleteItemFromInteractionAsync(PrintStudioItem src, bool collide = true)
        {
            // Outside the rectangular mode, we cannot delete the last print item.
            if (!Rectangular.Value)
            {
                // The count is taken fresh for each call, so during a batch it shrinks as items
                // are removed. For example, deleting all 3 of 3 items removes two and then shows
                // the dialog for the third.
                var allItems = EnumItems(false);
                // With no items left there is nothing to delete; the method returns without
                // touching src.
                if (allItems.Count == 0)
                    return;
                else if (allItems.Count == 1)
                {
                    string title = Resources.GetString("PrintStudio_Dialog_Delete_LastOne_Title");
                    string content = Resources.GetString("PrintStudio_Dialog_Delete_LastOne");
                    // The user is only informed, and src is kept. Rectangular mode skips this
                    // guard entirely and may remove the last item.
                    await MainViewModel.InformationDialog(title, content, new(0));
                    return;
                }
            }
            // Delete collision info of source item.
            await RemoveColliderAsync(src.MeshHandle.Value);
            // Delete source item (from owner platform AND plunger).
            {
                // The item is removed from both lists because it may be owned by a platform, by a
                // plunger, or by both.
                var o = src;
                _platformItems.RemoveAll(dst => dst == o);
                _plungerItems.RemoveAll(dst => dst == o);
            }
            // Only items without a BalancingMass value record their SourcePath in _deletedFiles.
            if (!src.BalancingMass.Value.HasValue)
            {
                _deletedFiles.Add(src.SourcePath.Value);
            }
            // Unassigning happens after the list removal and before Dispose, so src is still
            // usable while it is being detached.
            await UnassignItemAsync(src, false);
            // Dispose print item:
            src.Dispose();
            // Single deletions update collisions at once; batch callers pass false and update once
            // afterwards.
            if (collide)
                await UpdateCollisionStateAsync();
        }

        /// <summary>
        /// Duplicate item, but dont asssign it to platform.
        /// </summary>
        public async Task DuplicateItemsForInteractionAsync(List<PrintStudioItem> pis)
        {
            // An empty list returns before any dialog is shown.
            if (pis.Count == 0)
                return;
            if (pis.Count > 1)
            {
                // Confimation for multiple duplication:
                string title = Resources.GetString("PrintStudio_Dialog_Duplicate_Multiple_Title");
                string content = Resources.GetString("PrintStudio_Dialog_Duplicate_Multiple", pis.Count);
                if (!await MainViewModel.ConfirmationDialog(title, content, new(1)))
                    return;
            }
            else
            {
                // Confimation for mono-implant duplication.
                string title = Resources.GetString("PrintStudio_Dialog_Duplicate_Title");
                string content = Resources.GetString("PrintStudio_Dialog_Duplicate", pis[0].SourceID);
                if (!await MainViewModel.ConfirmationDialog(title, content, new(2)))
                    return;
            }
            // Suspend rendering:
            using (new D3DApp.SuspendRenderingRegion(_target, false))
            // Show busy message depending on number of items to duplicate:
            using (new BusyMessage.RegionByResource(pis.Count > 1 ? "PrintStudio_Region_DuplicatingItems" : "PrintStudio_Region_DuplicatingItem", false))
            {
                // Crucial task before the actual duplication.
                await BeforeItemDuplicatingAsync.InvokeAsync();
                // Only the final item gets last set to true, so automatic layout and
                // platform/plunger interaction run once per batch. For 3 items, only i = 2
                // triggers them. Rendering stays suspended for the whole loop.
                for (int i = 0; i < pis.Count; i++)
                    await DuplicateItemForInteractionAsync(pis[i], i == pis.Count - 1);
                // If the duplicted item has 'step-body' serial, we need to update the data paths.
                foreach (PrintStudioItem pi in EnumItems(false))
                    pi.UpdateDataPaths();
                // Crucial task after duplicating any item.
                await AfterItemDuplicatedAsync.InvokeAsync();
            }
        }

        /// <summary>
        /// Duplicate a print item and renderer to the renderer.
        /// The renderer is assigned to the same platform origin and plunger as the source print item. 
        /// </summary>
        private async Task DuplicateItemForInteractionAsync(PrintStudioItem src, bool last = true)
        {
            // Deep clone source print item
            PrintStudioItem dst = src.DeepCopy();
            // Stays false when the copy has neither an owner platform nor an owner plunger, which
            // leads to disposal below.
            bool haveAssigned = false;
            // Add new print item (to the same details as source)
            PrintStudioPlatform dstPla = dst.OwnerPla.Value;
            if (dstPla != null)
            {
                // On success, LaidOit on the platform is reset so the platform is no longer
                // treated as laid out.
                haveAssigned = await AssignItemAsync(dstPla, dst, true);
                if (haveAssigned)
                    dstPla.LaidOit.Set(false, false);
            }
            PrintStudioPlunger dstPlu = dst.OwnerPlu.Value;
            if (dstPlu != null)
            {
                // This overwrites haveAssigned. When both owners exist, the plunger assignment
                // alone decides whether the collider is computed or the copy is disposed.
                haveAssigned = await AssignItemAsync(dstPlu, dst, true); // Required to maintain appropriate position and orientation of the copied item
                // For a plunger, LaidOit is reset on its Parent.
                if (haveAssigned)
                    dstPlu.Parent.LaidOit.Set(false, false);
            }
            // If assigned successfully, compute new collider for it.
            if (haveAssigned)
            {
                // The collider is computed before the layout, so the layout can take the new item
                // into account.
                await ComputeColliderAsync(dst);
                if (last)
                {
                    // Perform automatic layout.
                    await AutomaticLayoutAsync();
                    // Reapplies the current platform and plunger selection after the layout has
                    // moved the items.
                    await InteractWithPlatformPlungerAsync(PlatformIdx.Value, PlungerIdx.Value);
                }
                // copy render data
                await dst.GetOrCreateRendererAsync();
                // FlatOnly is copied only when both source and copy have a RendererBase mesh
                // renderer; the copy then refreshes its style and shows its preparation areas.
                if (src.MeshRenderer is RendererBase srcR && dst.MeshRenderer is RendererBase dstR)
                {
                    dstR.FlatOnly = srcR.FlatOnly;
                    await dstR.RefreshToStyle(null, false);
                    dst.HighlightPreparationAreas();
                }
            }
            else
            {
                // A copy that could not be assigned anywhere is disposed and never added to the
                // view.
                dst.Dispose();
            }
        }

        /// <summary>
        /// Tells whether a platform is visible
        /// </summary>
        /// <param name="pla"></param>
        /// <returns></returns>
        public bool PlatformVisible(PrintStudioPlatform pla)
        {
            int idx = PlatformIdx.Value;
            var sel = _selectedPlatform;
            // -1 means all platforms are shown. Otherwise visibility compares against the
            // `_selectedPlatform` field, not against a lookup by index.
            return idx == -1 || pla == sel;
        }
        private Task FocusOnItemsAsync(RendererBase[] args)
        {
            // Used as the AfterUndoRedoAsync handler while interaction analysis is on. It keeps
            // only items whose mesh renderer is among the renderers passed in.
            PrintStudioItem[] items = EnumItems(false).Where(item => args.Any(arg => arg == item.MeshRenderer)).ToArray();
            PrintStudioPlatform[] platforms = items.Select(item => item.PlatformOrigin).Distinct().ToArray();
            // Zero matched items or items spread over several platforms both lead to no platform
            // selection (-1, -1).
            if (platforms.Length != 1)
                // multiple platforms. Do not interact with plungers.
                return InteractWithPlatformPlungerAsync(-1, -1);
            PrintStudioPlatform platform = platforms[0];
            int platformIdx = Platforms.IndexOf(platform);
            // up to this point, we can lookup platform index.
            PrintStudioPlunger[] plungers = items.Select(item => item.OwnerPlu.Value).Distinct().ToArray();
            // When the items sit under different plungers, the common platform is selected but no
            // plunger (-1).
            if (plungers.Length != 1)
                // no common ancestor plunger. Do not select any plunger.
                return InteractWithPlatformPlungerAsync(platformIdx, -1);
            PrintStudioPlunger plunger = plungers[0];
            int plungerIdx = platform.Plungers.IndexOf(plunger);
            return InteractWithPlatformPlungerAsync(platformIdx, plungerIdx);
        }

        private void OnPointPresetToSetChanged()
        {
            // Ignored while no preview exists.
            _preview?.PointInfoToSet.Set(PointPresetToSet.Value);
        }
        private async Task OnPreviewIsEditableChangedAsync()
        {
            var p = _preview;
            if (p is null)
                return;
            await p.IsEditable.SetAsync(PreviewIsEditable.Value);
            // An editable preview draws curves at ConnectorR thickness; otherwise they use 0.5.
            p.CurveThickness.Set(PreviewIsEditable.Value ? ConnectorR : 0.5f);
        }
        /// <summary>
        /// With no preview, the null-coalescing operator returns a completed task, so callers can
        /// always await the result.
        /// </summary>
        private Task OnPreviewCurveTickDistanceChangedAsync() => _preview?.CurveTickDistance.SetAsync(PreviewCurveTickDistance.Value) ?? Task.CompletedTask;
        /// <summary>
        /// The preview cannot be grabbed, either in part or as a whole; only its opacity follows
        /// the transparency setting.
        /// </summary>
        private Task OnPreviewIsTransparentChangedAsync() => _preview?.RefreshToStyle(new Style { CanGrab = false, CanGrabAsWhole = false, Opacity = TransparencyForPreview(PreviewIsTransparent.Value) }) ?? Task.CompletedTask;
        public Style GetItemStyle(bool visibility)
        {
            Style s;
            // Outside rectangular mode, the base style decides how visible and hidden items look.
            if (!Rectangular.Value)
                s = GetBaseStyle(visibility);
            else // Rectangular mode:
            {
                // In this case hidden print items are made
                // fully invisible in order to present the flat rectangle renderer.  
                s = new Style();
                // Hidden items get opacity 0 so that only the flat rectangle renderer remains
                // visible.
                s.Opacity = visibility ? PrintItemOpacity.Value : 0f;
            }
            return s;
        }
        private async Task OnSupportStructuresModeChangedAsync(AsyncProperty<bool> self)
        {
            // Platforms are updated one after another, each awaited before the next.
            bool value = self.Value;
            foreach (PrintStudioPlatform pla in Platforms)
            {
                await pla.SupportStructuresMode.SetAsync(value);
            }
        }
        public const decimal FastLayerStartZ = 1.7m;
        public const decimal FastLayerEndZ = 28.1m;
        /// <summary>
        /// Accepts a hit only when a closest vertex exists (-1 means none) and that vertex has a
        /// Value above 0.
        /// </summary>
        public static readonly PointRenderer.Restriction ConnectorPointRestriction = hit =>
        {
            RendererBase r = hit.Renderer;
            int vertexIdx = hit.GetVertexClosestToHit();
            if (vertexIdx == -1)
                return false;
            Vertex[] vertices = r.ExtVertices;
            Vertex v = vertices[vertexIdx];
            return v.Value > 0f;
        };
        /// <summary>
        /// The single connector point is restricted by ConnectorPointRestriction; the
        /// multiple-points variant has no restriction and uses its own style suffix.
        /// </summary>
        public static readonly OnToothObject ConnectorPointInteraction = new OnToothObject("connectorpointrequirement") { Kind = OnToothObject.EKind.Point, PointRestrictions = { ConnectorPointRestriction } };
        public static readonly OnToothObject ConnectorPointsInteraction = new OnToothObject("MultipleConnectorPoints") { Kind = OnToothObject.EKind.MultiplePoints, StyleOverrideSuffix = "MultipleConnectorPoints" };
        public static readonly OnToothObject AxisPointInteraction = new OnToothObject("axispointrequirement") { Kind = OnToothObject.EKind.Point };
        public static readonly OnToothObject PreparationLineInteraction = new OnToothObject("preparationlinerequirement") { Kind = OnToothObject.EKind.Line };
        public static readonly OnToothObject SupportsPointInteraction = new OnToothObject("MultiplePoints") { Kind = OnToothObject.EKind.MultiplePoints, StyleOverrideSuffix = "MultiplePoints" };
        public static readonly OnToothObject SupportsEditInteraction = new OnToothObject("supportseditrequirement") { Kind = OnToothObject.EKind.Composite, PointObject = SupportsPointInteraction };
        /// <summary>
        /// Each Visible/All pair shares a requirement name and differs only in vertex selection:
        /// Visible variants take the visible selection modes, All variants take the
        /// straight-through modes.
        /// </summary>
        public static readonly OnToothObject SupportsRemoveLassoVisibleInteraction = new OnToothObject("supportsremovelassorequirement") { VerticesSelection = OnToothObject.EVerticesSelection.LassoVisibleEvenOdd };
        public static readonly OnToothObject SupportsAddLassoVisibleInteraction = new OnToothObject("supportsaddlassorequirement") { VerticesSelection = OnToothObject.EVerticesSelection.LassoVisibleEvenOdd };
        public static readonly OnToothObject SupportsRemoveLassoAllInteraction = new OnToothObject("supportsremovelassorequirement") { VerticesSelection = OnToothObject.EVerticesSelection.LassoStraightThroughEvenOdd };
        public static readonly OnToothObject SupportsAddLassoAllInteraction = new OnToothObject("supportsaddlassorequirement") { VerticesSelection = OnToothObject.EVerticesSelection.LassoStraightThroughEvenOdd };
        public static readonly OnToothObject SupportsRemovePlaneInteraction = new OnToothObject("supportsremoveplanerequirement") { Kind = OnToothObject.EKind.Plane };
        public static readonly OnToothObject SupportsAddPlaneInteraction = new OnToothObject("supportsaddplanerequirement") { Kind = OnToothObject.EKind.Plane };
        public static readonly OnToothObject SupportsDrawPolyInteraction = new OnToothObject("supportsdrawpolyrequirement") { VerticesSelection = OnToothObject.EVerticesSelection.LassoVisibleEvenOdd, PolylineClosureProperty = Instance.PolylineClosure };
        public static readonly OnToothObject SupportsRemovePolyInteraction = new OnToothObject("supportsremovepolyrequirement") { Kind = OnToothObject.EKind.RemovePolyline };
        public static readonly OnToothObject SupportsModifyPolyInteraction = new OnToothObject("supportsmodifypolyrequirement") { Kind = OnToothObject.EKind.ModifyPolyline };
        public static readonly OnToothObject SupportsAssignPlaneInteraction = new OnToothObject("supportsassignplanerequirement") { Kind = OnToothObject.EKind.Plane };
        public static readonly OnToothObject SupportsAssignLassoVisibleInteraction = new OnToothObject("supportsassignlassorequirement") { VerticesSelection = OnToothObject.EVerticesSelection.LassoVisibleEvenOdd };
        public static readonly OnToothObject SupportsAssignLassoAllInteraction = new OnToothObject("supportsassignlassorequirement") { VerticesSelection = OnToothObject.EVerticesSelection.LassoStraightThroughEvenOdd };
        public static readonly OnToothObject SupportsRemoveBrushVisibleInteraction = new OnToothObject("supportsremovebrushrequirement") { VerticesSelection = OnToothObject.EVerticesSelection.BrushVisible };
        public static readonly OnToothObject SupportsAddBrushVisibleInteraction = new OnToothObject("supportsaddbrushrequirement") { VerticesSelection = OnToothObject.EVerticesSelection.BrushVisible };
        public static readonly OnToothObject SupportsRemoveBrushAllInteraction = new OnToothObject("supportsremovebrushrequirement") { VerticesSelection = OnToothObject.EVerticesSelection.BrushStraightThrough };
        public static readonly OnToothObject SupportsAddBrushAllInteraction = new OnToothObject("supportsaddbrushrequirement") { VerticesSelection = OnToothObject.EVerticesSelection.BrushStraightThrough };
        public static readonly OnToothObject SupportsAssignBrushVisibleInteraction = new OnToothObject("supportsassignbrushrequirement") { VerticesSelection = OnToothObject.EVerticesSelection.BrushVisible };
        public static readonly OnToothObject SupportsAssignBrushAllInteraction = new OnToothObject("supportsassignbrushrequirement") { VerticesSelection = OnToothObject.EVerticesSelection.BrushStraightThrough };
        public static readonly OnToothObject PlatformsInteraction = new OnToothObject("platformsrequirement") { Kind = OnToothObject.EKind.Plane };
        public static readonly Version Milestone1 = new Version(2, 1, 0, 0);
        public static readonly Version Milestone2 = new Version(2, 10, 0, 0);
        public static readonly Version Milestone3 = new Version(2, 11, 0, 0);
        public static readonly Version Milestone4 = new Version(2, 12, 0, 0);
        public static readonly Version Milestone5 = new Version(2, 14, 0, 0);
        public static readonly Version Milestone6 = new Version(2, 15, 0, 0);
        public static readonly Version Milestone7 = new Version(2, 16, 0, 0);
        public static readonly float StepMinDistance = 0.25f;
        /// <summary>
        /// Static and mutable, so its value is shared by every instance of the class.
        /// </summary>
        public static bool InInteractionStep = false;
        /// <summary>
        /// Read once from the style manager when the type is initialised; the alpha is fixed at 1.
        /// </summary>
        public static readonly Vector4 CollidingColor = new Vector4(StyleManager.Instance.GetColor3("Builder:Collision:Partial").ToVector3(), 1f);
        public static readonly AsyncEventHandler<IPrintStudioChecked> ClickAsync = new AsyncEventHandler<IPrintStudioChecked>();
        /// <summary>
        /// Turning the FileDiscovery property on starts discovery, and turning it off stops it.
        /// </summary>
        private System.Threading.Tasks.Task OnFileDiscoveryChangedAsync() => FileDiscovery.Value ? StartFileDiscoveryAsync() : StopFileDiscoveryAsync();
        private System.Threading.Tasks.Task OnPrinterShortNameChangedAsync()
        {
            // The plate texture is reset before the configuration sync runs.
            ResetPlateTexture();
            return SyncConfigurationAsync(true);
        }
        private PrintStudioPlatform CreatePlatform() => new(this);
        private void OnConnectorInteractionModeChanged(bool enforce, bool fromCode, Property<bool> self)
        {
            // Runs on the thread pool, so the property setter returns before items are updated.
            // Selection is cleared first, then every interactive item gets the inverse of
            // connector mode: while connector mode is on, items lose interaction.
            _ = Task.Run(async () =>
            {
                await Target.ClearSelectionAsync();
                bool itemInteractionMode = !self.Value;
                foreach (PrintStudioItem pis in GetInteractiveItems1())
                    await pis.SetInteractionAsync(itemInteractionMode);
            });
        }
        /// <summary>
        /// Yields null when no IO watcher is set.
        /// </summary>
        private float? GetIOWatcherProgress(ITypeSafeChain c) => _ioWatcherProperty.ChainValue(c)?.Progress.ChainValue(c);
        private void OnHeatMapTextureIDChanged()
        {
            // The heat-map texture only applies when the preview is an EditableMeshRenderer.
            if (_preview is EditableMeshRenderer r)
            {
                r.LookupTextureID = HeatMapTextureID.Value;
            }
        }
        public void SetCanGrabRegions()
        {
            foreach (PrintStudioPlatform pla in Platforms)
                pla.SetCanGrabRegions();
        }
        public void ResetCanGrabRegions()
        {
            foreach (PrintStudioPlatform pla in Platforms)
                pla.ResetCanGrabRegions();
        }
        public void HighlightPreparationAreas()
        {
            foreach (PrintStudioPlatform pla in Platforms)
                pla.HighlightPreparationAreas();
            Vortice.Mathematics.Color areaColor = StyleManager.Instance.GetColor(PreparationAreaColorName, new Vortice.Mathematics.Color(127, 0, 0, 127));
            // The hatching colour keeps the area RGB with half its alpha, using integer division:
            // an alpha of 127 becomes 63.
            Vortice.Mathematics.Color hatchingColor = new Vortice.Mathematics.Color(areaColor.R, areaColor.G, areaColor.B, areaColor.A / 2);
            App.Current.D3DMain.HatchingColor.Set(hatchingColor.ToRgba());
        }
        public void HidePreparationAreas()
        {
            foreach (PrintStudioPlatform pla in Platforms)
                pla.HidePreparationAreas();
            // Hiding sets the hatching colour to a fixed packed value instead of deriving it from
            // the style colour.
            App.Current.D3DMain.HatchingColor.Set(0x7F00007F);
        }
        private Task ExecuteAddPlatformAsync() => AddPlatformImplAsync(false);
        private void UpdateAssignedItems(IList<bool> state)
        {
            // True when any entry is true; an empty list gives false. The update methods below
            // follow the same rule for their own flags.
            AssignedItems.Set(state.Any(b => b));
        }
        private void UpdateOverhangsDetected(IList<bool> list)
        {
            OverhangsDetected.Set(list.Any(b => b));
        }
        private void UpdateAirBubblesDetected(IList<bool> list)
        {
            AirBubblesDetected.Set(list.Any(b => b));
        }
        private void UpdateCollisionsDetected(IList<bool> list)
        {
            CollisionsDetected.Set(list.Any(b => b));
        }
        private void UpdatePartialCollisionsDetected(IList<bool> list)
        {
            PartialCollisionsDetected.Set(list.Any(b => b));
        }
        private void UpdateSeamLineCollisionsDetected(IList<bool> list)
        {
            SeamLineCollisionsDetected.Set(list.Any(b => b));
        }
        private void UpdateNarrowConnectorDetected(IList<bool> list)
        {
            NarrowConnectorDetected.Set(list.Any(b => b));
        }
        private void UpdateBadConnectorDetected(IList<bool> list)
        {
            BadConnectorDetected.Set(list.Any(b => b));
        }
        private async Task OnInteractionAnalysisChangedAsync(AsyncProperty<bool> self)
        {
            if (self.Value)
            {
                 // While analysis is on, undo/redo moves the platform/plunger selection to the
                 // affected renderers; turning it off removes that handler.
                 _target.AfterUndoRedoAsync.Add(FocusOnItemsAsync);
            }
            else
            {
                _target.AfterUndoRedoAsync.Remove(FocusOnItemsAsync);
            }
            foreach (PrintStudioPlatform pla in Platforms)
            {
                var pis = pla.EnumItems();
                // Within a platform, all items clear their Colliding flag and recompute their
                // collider concurrently; platforms themselves are processed in sequence.
                await pis.Select(async pi =>
                {
                    if (pi.MeshRenderer is RendererBase b)
                    {
                        await b.Colliding.SetAsync(false, false);
                    }
                    await ComputeColliderAsync(pi);
                }).WhenAllNonNull();
            }
        }
        /// <summary>
        /// Empty parts are left out along with their backslash: ("A", "", "C") gives "A\C", and
        /// ("A", "B", "C") gives "A\B\C".
        /// </summary>
        internal static string FormatItemPath(string pla, string plu, string it) => $"{pla}{(string.IsNullOrEmpty(plu) ? string.Empty : $"\\{plu}")}{(string.IsNullOrEmpty(it) ? string.Empty : $"\\{it}")}";
        private AsyncProperty<CorelessMeshRenderer> GetOutputFinalMesh() => _outputFinalMesh;
        #endregion
    }
}
