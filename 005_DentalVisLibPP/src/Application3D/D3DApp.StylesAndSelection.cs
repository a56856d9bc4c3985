/*
 * Restyles the renderers held in the dental, tool and extra lists, tracks the selection set and
 * the grabbed renderer, and builds the ordered array of visible renderers for the mesh view. The
 * style methods look up a renderer by object key and call RefreshToStyle on it. Each public
 * selection method opens a SelectionManipulationRegion, changes _selectedObjects through a private
 * helper that takes the region, then awaits region.SyncAsync before the region is disposed.
 * GetVisibleItems merges the three lists, updates the per-jaw visibility flags and _bothJaws, and
 * calls PriorToVisibility before it filters by complete visibility and by arrow hiding.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;
using Nito.AsyncEx.Synchronous;

namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp
    {
        /// <summary>
        /// Reports true without any lookup in the merged design modification, implant library and
        /// smile design modes; in every other mode it is true only when DList holds a renderer for
        /// o.
        /// </summary>
        public bool HasVisibleRenderer(eDentalObject o)
        {
            switch (Resources.AppModeProperty.Value)
            {
                case EAppMode.DesignModification_Merged:
                case EAppMode.ImplantLibraryModel:
                case EAppMode.SmileDesign:
                    return true;

                default:
                    return DList.GetRenderer<RendererBase>(o)!=null;
            }
        }

        public Task RefreshStyleOfAsync(eDentalObject o)
        {
            // Single-object refresh needs a key with the Unique flag; group masks belong in
            // RefreshStyleOfGroupAsync.
            if (!o.HasFlag(eDentalObject.Unique)) throw new ArgumentException("Unique object should be provided");

            var item = GetRenderer<RendererBase>(o);
            // When no renderer exists for the object, a completed task is returned instead of an
            // error.
            return item != null ? item.RefreshToStyle(null) : Task.CompletedTask;
        }

        /// <summary>
        /// Unlike the dental overload, tool objects are not checked for the Unique flag.
        /// </summary>
        public Task RefreshStyleOfAsync(eToolObject o)
        {
            var item = GetRenderer<RendererBase>(o);
            return item != null ? item.RefreshToStyle(null) : Task.CompletedTask;
        }

        /// <summary>
        /// Refreshes run one after another, and the Unique check is made per item, so a bad key
        /// late in the sequence throws after the earlier renderers have already been refreshed.
        /// </summary>
        public async Task RefreshStylesOfAsync(IEnumerable<eDentalObject> os)
        {
            foreach (var o in os)
            {
                if (!o.HasFlag(eDentalObject.Unique)) throw new ArgumentException("Unique object should be provided");

                var item = GetRenderer<RendererBase>(o);
                if (item!=null) await item.RefreshToStyle(null);
            }
        }

        public async Task RefreshStyleOfGroupAsync(eDentalObject mask)
        {
            // This is the reverse of the single-object check: a key carrying Unique is rejected.
            if (mask.HasFlag(eDentalObject.Unique)) throw new ArgumentException("Group mask should be provided");

            // Works on a snapshot of DList and picks entries whose key contains every bit of mask.
            // It starts all refreshes before awaiting them together. An entry with a null renderer
            // gives a null task rather than a call.
            await DList.ToArray()
                .Where(pair => pair.Key.HasFlag(mask))
                .Select(pair => pair.Value?.RefreshToStyle(null))
                .WhenAllNonNull();
        }

        /// <summary>
        /// Each renderer in DList, TList and VList is refreshed in turn with an empty style, and
        /// the view gets a single RequestUpdate after all of them.
        /// </summary>
        public override async Task RefreshStylesOfAllAsync()
        {
            foreach (var item in DList.GetValues()) 
                await item.RefreshToStyle(Style.Empty, true);

            foreach (var item in TList.GetValues()) 
                await item.RefreshToStyle(Style.Empty, true);

            foreach (var item in VList.ToArray()) 
                await item.RefreshToStyle(Style.Empty, true);
            
            RequestUpdate();
        }

        public async Task ShowHideAllObjectsAsync(bool show)
        {
            var codeStyle = new Style(show);

            if (!show)
            {
                // When hiding, the four grab and identification flags on the style are also set
                // false.
                codeStyle.CanGrab = false;
                codeStyle.CanGrabAsWhole = false;
                codeStyle.IdentifyAbutment = false;
                codeStyle.NoGrabUndo = false;
            }

            // Null or disposed renderers and the listed tool objects keep their current style.
            foreach (var item in AllRenderers())
            {
                if (!NotNullOrDisposed(item)) continue;

                //Not Hide on ImplantInDesign and arrows
                if (item.CurrentToolObject == eToolObject.ImplantInDesign) continue;
                if (item.CurrentToolObject == eToolObject.RestorationsArrow) continue;
                if (item.CurrentToolObject == eToolObject.ImplantInDesignArrow) continue;
                if (item.CurrentToolObject == eToolObject.ArrowOrgan) continue;
                if (item.CurrentToolObject == eToolObject.AbutmentSku) continue;
                if (item.CurrentToolObject == eToolObject.WasteModel) continue;
                if (item.CurrentToolObject == eToolObject.Ellipse3D) continue;

                // The second argument is true only when hiding.
                await item.RefreshToStyle(codeStyle, !show);
            }
        }

        /// <summary>
        /// The result tells the caller whether TList had a renderer for o; opacity is the only
        /// style value set.
        /// </summary>
        public async Task<bool> ShowHideTObjectAsync(eToolObject o, float opacity, bool doNotSearchVMStyles = false)
        {
            var item = TList.GetRenderer<RendererBase>(o);
            if (item != null) await item.RefreshToStyle(new Style {Opacity = opacity}, doNotSearchVMStyles);
            return item != null;
        }

        //Grab manager
        /// <summary>
        /// Selected Items dont effect when finding object which can be grabbed.
        /// It's your responsibility to synchronize arrow hiding and selection update.
        /// </summary>
        public IReadOnlyCollection<RendererBase> SelectedObjects => _selectedObjects;

        public bool HasGrabbedRenderer => _grabbedRenderer != null;

        public async Task AddToSelectionAsync(RendererBase r)
        {
            // The using declaration disposes the region only after SyncAsync has completed.
            using var region = new SelectionManipulationRegion(this);
            AddToSelection(region, r);
            await region.SyncAsync();
        }

        public async Task ClearSelectionAsync()
        {
            using var region = new SelectionManipulationRegion(this);
            ClearSelection(region);
            await region.SyncAsync();
        }

        public async Task SetSelectionAsync(IEnumerable<RendererBase> rs)
        {
            using var region = new SelectionManipulationRegion(this);
            ClearSelection(region);
            // Null entries in rs are skipped by AddToSelection, so the new selection holds only
            // the non-null renderers.
            foreach (var renderer in rs) AddToSelection(region, renderer);
            await region.SyncAsync();
        }

        private void AddToSelection(SelectionManipulationRegion region, RendererBase r)
        {
            if (r == null) return;
            _selectedObjects.Add(r);
        }

        /// <summary>
        /// Replaces the whole selection with rs rather than removing items one by one.
        /// </summary>
        private void ShrinkSelection(SelectionManipulationRegion region, ICollection<RendererBase> rs)
        {
            _selectedObjects.Clear();
            _selectedObjects.UnionWith(rs);
        }

        private void ClearSelection(SelectionManipulationRegion region)
        {
            _selectedObjects.Clear();
        }

        private void RemoveFromSelection(SelectionManipulationRegion region, RendererBase r)
        {
            if (r == null) return;
            _selectedObjects.Remove(r);
        }

        public async Task RemoveFromSelectionAsync(RendererBase r)
        {
            // When r is not selected, no region is created and no sync happens.
            if (!_selectedObjects.Contains(r)) return;

            using var region = new SelectionManipulationRegion(this);
            RemoveFromSelection(region, r);
            await region.SyncAsync();
        }

        private async Task SetGrabbedRendererAsync(RendererBase next)
        {
            // A renderer with AlwaysRotateCamera is never held as grabbed; passing it clears the
            // grab instead.
            if (next != null && next.AlwaysRotateCamera) next = null;

            // Interlocked.Exchange swaps in the new renderer atomically and returns the old one;
            // the same renderer on both sides means no select or deselect calls.
            var prev = System.Threading.Interlocked.Exchange(ref _grabbedRenderer, next);
            if (ReferenceEquals(prev, next)) return;

            // The previous renderer is deselected only when it is not in the selection set, so
            // selected renderers keep their selected state after losing the grab.
            if (NotNullOrDisposed(prev) && !_selectedObjects.Contains(prev)) await prev.DeselectAsync();
            if (NotNullOrDisposed(next)) await next.SelectAsync();
        }

        /// <summary>
        /// Returns currently visible renderers, also invoking all their <see cref="RendererBase.PriorToVisibility"/> methods.
        /// Precedence is guaranteed.
        /// </summary>
        /// <returns></returns>
        private RendererBase[] GetVisibleItems()
        {
            // Visible items are only computed for the Meshes visualization method; any other method
            // gets an empty array.
            if (VisualizationMethod != EVisualizationMethod.Meshes) return Array.Empty<RendererBase>();

            // Snapshots of the three lists, so the merge below works on fixed contents.
            var dentals = DList.ToArray();
            var tools = TList.ToArray();
            var vas = VList.ToArray();

            // Order comes from SortListRendererCompare; this ordering is the precedence the
            // summary promises.
            var allRenderers = new SortedList<eDentalObject, RendererBase>(new SortListRendererCompare());
            foreach (var item in dentals)
                if (NotNullOrDisposed(item.Value))
                    allRenderers.Add(item.Key, item.Value);

            foreach (var item in tools)
            {
                if (!NotNullOrDisposed(item.Value)) continue;

                var dental = item.Value.CurrentDentalObject;

                // A tool renderer whose dental key is already taken is dropped, except for the
                // upper and lower SelectedTeethMaster meshes, which go in under the Null key.
                if (allRenderers.ContainsKey(dental))
                {
                    if(dental==eDentalObject.Upper_SelectedTeethMaster_UMesh || 
                       dental==eDentalObject.Lower_SelectedTeethMaster_UMesh) allRenderers.Add(eDentalObject.Null, item.Value);
                    continue;
                }

                allRenderers.Add(dental, item.Value);
            }

            foreach (var item in vas)
                if (NotNullOrDisposed(item))
                    allRenderers.Add(eDentalObject.Null, item);

            // Null or disposed values are filtered out again, so every later step sees only live
            // renderers.
            var allVisible = allRenderers.Where(item => NotNullOrDisposed(item.Value)).ToList();

            // A visible renderer counts as upper when OverrideIsUpper is Yes, or when the override
            // is null and IsUpperJaw is Yes. For example, IsUpperJaw Yes with override No counts
            // as lower, not upper.
            HasUpperJawVisible.Set(allVisible.Any(item =>
            {
                if (!item.Value.IsVisible) return false;

                return item.Value.IsUpperJaw == ETernary.Yes && item.Value.OverrideIsUpper == null ||
                       item.Value.OverrideIsUpper == ETernary.Yes;
            }));

            HasLowerJawVisible.Set(allVisible.Any(item =>
            {
                if (!item.Value.IsVisible) return false;

                return item.Value.IsUpperJaw == ETernary.No && item.Value.OverrideIsUpper == null ||
                       item.Value.OverrideIsUpper == ETernary.No;
            }));

            // Collects the effective jaw of each visible renderer, with the override taking
            // precedence. _bothJaws is true only when both Yes and No occur; any other value is
            // ignored.
            var jaws = allVisible.Where(item => item.Value.IsVisible).Select(item =>
            {
                var prev = item.Value.OverrideIsUpper;
                return prev == null ? item.Value.IsUpperJaw : prev.Value;
            }).Distinct().ToArray();

            _bothJaws = jaws.Contains(ETernary.No) && jaws.Contains(ETernary.Yes);

            // PriorToVisibility runs on every live renderer, visible or not, before
            // IsVisibleCompletely is read below.
            foreach (var item in allVisible) item.Value.PriorToVisibility();

            //Filter renderers which are visible
            var visibleRenderers = allVisible
                .Where(item => item.Value.IsVisibleCompletely)
                .SelectMany(item => item.Value.PartsAndSelf).Distinct()
                .Union(_captureRs);

            // The filter runs after the union with _captureRs, so arrows among the captured
            // renderers are removed as well.
            if (_forceHiddenArrows || HideArrows.Value)
            {
                visibleRenderers = visibleRenderers.Where(r =>
                    r.CurrentToolObject != eToolObject.RestorationsArrow &&
                    r.CurrentToolObject != eToolObject.ImplantInDesignArrow &&
                    r.CurrentToolObject != eToolObject.ArrowOrgan);
            }

            // The lazy query is materialized once here, so callers get a fixed array.
            return visibleRenderers.ToArray();
        }
    }
}
