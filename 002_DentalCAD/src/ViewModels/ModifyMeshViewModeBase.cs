/*
 * Runs a mesh-modifying tool as a live preview: the abstract Process step works on a copy of the
 * editing mesh in a separately created dental object, and the result is colour-mapped by its
 * per-vertex distance to the source. Showing the tool creates that object, its renderer and the
 * colour-map texture, and hiding it tears them down again in reverse order. StartPreviewAsync
 * copies the source into the object, calls the UpdateMeshInfoBefore/Process/UpdateMeshInfoAfter
 * hooks on a dispatched parallel task, then compares both meshes. The _finishedPreview flag,
 * published through FinishedPreview, drives visibility, opacity and whether Apply may copy the
 * result back into the editing mesh.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Core3D_WinRT;

using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;

using Dental.VisLib.Core;
using Dental.VisLib.Renderer;

using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;

using static Dental.CAD.Tools.Tools;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// This is the highest level base class for tools that modify data within a mesh.
    /// </summary>
    public abstract class ModifyMeshViewModeBase : SelectMeshViewModelBase
    {
        // IMPORTANT: The mesh has been taken directly from the DentalModel which is always being shown.
        //            That means you have to expect to get a mesh that is already split into parts, etc.
        //            The job of this base class is to copy it and do your work but make sure to write 
        //            your data into the left side always (left => source, + above on right => destination).

        public const float DifferenceRange = 0.05f;

        #region Fields
        /// <summary>
        /// Handle of the destination object holding the processed copy; Null while the tool is
        /// hidden.
        /// </summary>
        private eDentalObject _newHandle = eDentalObject.Null;
        /// <summary>
        /// Renderer for _newHandle; null while hidden, which the preview and apply paths use to
        /// skip their work.
        /// </summary>
        private DentalMeshRenderer _newRenderer;
        /// <summary>
        /// 1 when no preview computation is running, 0 while one is set up or running; written with
        /// Interlocked.Exchange and copied into FinishedPreview by UpdateStatusAsync.
        /// </summary>
        private int _finishedPreview;
        /// <summary>
        /// Texture of the colour scheme used as lookup and legend in Shaded mode; 0 when not
        /// loaded.
        /// </summary>
        private uint _colorMapTextureID = 0;
        /// <summary>
        /// Region opened while a preview is not finished and disposed as soon as FinishedPreview
        /// changes again.
        /// </summary>
        private IRegion _computation = null;
        #endregion

        #region Properties

        public readonly UIPropertyS<bool> FinishedPreview;
        public readonly UIPropertyS<bool> SuccessOperation;
        public readonly UIPropertyC<string> EditingInfo;
        public readonly AsyncUIPropertyS<EMeshComparison> MeshComparison;
        #endregion

        #region Constructor

        protected ModifyMeshViewModeBase(ToolViewModelBase.CtorArgs args) : base(args)
        {
            // Text shown to the user about the edit; cleared whenever a preview ends without
            // running Process.
            this.EditingInfo = new UIPropertyC<string>( this.UID(nameof(EditingInfo)) );
            this.SuccessOperation = new UIPropertyS<bool>( this.UID(nameof(SuccessOperation)) );

            // The command is built with SuccessOperation passed in its arguments, so a failed or
            // missing preview affects it.
            this.ApplyCommand = new AsyncRelayCommand
            (
                this.RCCA(nameof(this.ApplyCommand)),
                new AsyncRelayCommand.CA( true, this.SuccessOperation ),
                this.ApplyCommandImplAsync
            );

            // Changing the comparison mode only restyles both renderers and redraws; no new
            // preview is computed.
            this.MeshComparison = new AsyncUIPropertyS<EMeshComparison>
            (
                this.UID(nameof(this.MeshComparison)),
                new AsyncUIPropertyCA<EMeshComparison>(async (_, _) =>
                {
                    var src = EditingMesh;
                    await SetVisualPropertiesAsync(src);
                    await SetVisualPropertiesAsync(this._newRenderer);
                    App.Current.D3DMain.RequestUpdate();
                })

            );

            // Every change of FinishedPreview first closes any open computation region, and opens
            // a new one only when the value becomes false, so at most one region exists at a time.
            this.FinishedPreview = new UIPropertyS<bool>( this.UID(nameof(FinishedPreview)), new UIPropertyCA<bool>((_, _) =>
            {
                this._computation?.Dispose();
                this._computation = null;
                if (!this.FinishedPreview.Value)
                {
                    this._computation = new RegionByResource("MessageEditorComputation");
                }
            }
            , null, _finishedPreview==1)
            );

            // Registers FinishedPreview as a condition of the tool, so a running preview is
            // reflected in the tool's state.
            this.AddCondition(this.FinishedPreview);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Can be used to modify gui sensible output which needs to be available for writing to <see cref="SuccessOperation"/> and/or error report.
        /// </summary>
        /// <param name="src"></param>
        protected abstract void UpdateMeshInfoBefore(RendererBase src);

        /// <summary>
        /// The processing step itself, working on a copy of the source mesh.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <returns>True if a problem occured and processing should be canceled</returns>
        protected abstract bool Process(DispatchedParallelTask t, RendererBase src, RendererBase dst);
        
        /// <summary>
        /// Will be called after <see cref="Process"></see> has succeeded in the success case before the preview values are being computed from the before scenario and after scenario.
        /// </summary>
        /// <param name="dst"></param>
        /// <param name="src"></param>
        protected abstract void UpdateMeshInfoAfter(RendererBase dst, RendererBase src);
        #endregion

        #region Apply Command

        public IRelayCommand ApplyCommand { get; }

        /// <summary>
        /// Copies the previewed result from the destination object back into the editing mesh, then
        /// runs a fresh preview, so the next preview starts from the already modified mesh.
        /// </summary>
        public async Task ApplyCommandImplAsync()
        {
            // Ignored while a preview is still computing, so a half-written destination is never
            // applied.
            if (!FinishedPreview.Value) return;

            var src = this._newRenderer;
            if (src == null) return;
            var dst = this.EditingMesh;

            // The copy must finish before the renderer reloads the mesh from the core, otherwise
            // it would show old data.
            await Copy(new[] { src.CurrentDentalObject }, new[] { dst.CurrentDentalObject }).WaitUntilFinished();
            await dst.RefreshMeshFromCoreAsync();
            await StartPreviewAsync();
        }
        #endregion


        /// <summary>
        /// Showing creates the destination object and its renderer, registers it for drawing and
        /// loads the colour map; hiding releases the texture, the renderer and the handle.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            App.Current.D3DMain.SynchronousRotation = show;
            if (show)
            {
                // Creating the object can fail when no more handles are available, which is
                // treated as fatal.
                var tmp = await Dental.VisLib.Core.Tools.CreateObjectAsync(eDentalObject.COUNTER_EXTERN_MESH);
                if (tmp.IsNull()) throw new Exception($"{nameof(ModifyMeshViewModeBase)} *** Severe *** Couldn't create custom handles anymore!");
                this._newHandle = tmp;
                // Marked as busy while the renderer is set up, then as finished once setup is
                // complete.
                Interlocked.Exchange(ref this._finishedPreview, 0);
                this._newRenderer = new DentalMeshRenderer(this._newHandle, eDentalObject.Null, App.Current.D3DMain);
                await this._newRenderer.RefreshToStyle();
                this._newRenderer.Initialize();
                App.Current.D3DMain.Register(this._newHandle, this._newRenderer);
                this.AdditionalRenderers.Add(this._newRenderer);
                await this._newRenderer.RefreshToStyle();
                this._colorMapTextureID = (await App.Current.D3DMain.TextureManager.LoadOnceAndGetAsync(Legacy.PrependIfNotRooted(@"AppResources\icons\ColorScheme.png"))).ToSingleId();

                // Each time the tool is shown it starts in Shaded mode.
                await this.MeshComparison.SetAsync(EMeshComparison.Shaded);
                Interlocked.Exchange(ref this._finishedPreview, 1);
                await UpdateStatusAsync();
                this.EditingInfo.Set(string.Empty);
                return;
            }

            // The legend texture is cleared on the render target before the texture itself is
            // deleted.
            App.Current.D3DMain.ColorLegendTextureID = 0;
            App.Current.D3DMain.TextureManager.DeleteAndDispose(ref this._colorMapTextureID);
            // Pending dispatched tasks are awaited first, then the renderer is disposed before its
            // handle is destroyed. This way no task keeps working on a destroyed object.
            await ParallelAsyncTaskDispatcher.Instance.WaitUntilCompletedAsync();
            await (this._newRenderer?.DisposeAsync() ?? Task.CompletedTask);
            this._newRenderer = null;
            await Dental.VisLib.Core.Tools.Destroy(new[] { this._newHandle }).WaitUntilFinished();
            this._newHandle = eDentalObject.Null;
            // Marks the preview as finished so FinishedPreview turns true and any open computation
            // region is disposed.
            Interlocked.Exchange(ref this._finishedPreview, 1);
            await UpdateStatusAsync();
        }

        /// <summary>
        /// A new selection invalidates the old result, so the preview is recomputed for the newly
        /// selected mesh.
        /// </summary>
        protected override async Task OnEditingIndexChangedAsync()
        {
            await StartPreviewAsync();
        }


        #region Visual Properties

        /// <summary>
        /// Lays out the two renderers for the current comparison mode: SideBySide puts the
        /// destination on the right half and the selected mesh on the left, the other modes draw
        /// both globally.
        /// </summary>
        protected override async Task SetVisualPropertiesAsync(DentalMeshRenderer r)
        {
            if (r == null) return;
            var comparison = this.MeshComparison.Value;
            var selection = this.EditingElement?.ObjectHandle ?? eDentalObject.Null;
            var o = r.CurrentDentalObject;

            // For the destination object the legend covers -DifferenceRange to +DifferenceRange
            // (±0.05) and the lookup texture is used only in Shaded mode, otherwise it is 0.
            if (o == this._newHandle)
            {
                // The small negative bias on the right-hand mesh in SideBySide mode is applied
                // only to the destination renderer.
                r.LocalZBias = comparison == EMeshComparison.SideBySide ? -0.05f : 0;
                r.Position = comparison == EMeshComparison.SideBySide ? ERendererPosition.RightHalf : ERendererPosition.Global;
                r.GrayscaleOnTexture = true;
                var target = App.Current.D3DMain;
                target.ColorLegendTextureID = this._newRenderer.LookupTextureID = (uint)(comparison == EMeshComparison.Shaded ? this._colorMapTextureID : 0);
                target.LegendOrientation = D3DApp.ELegendOrientation.Horizontal;
                target.ColorLegendBounds = D3DApp.DefaultLegendBoundsH;
                target.LegendMin = -(double)DifferenceRange;
                target.LegendMax = DifferenceRange;
                target.LegendBias = 0;
                target.LegendScale = 1;
                target.LegendTitle = Dental.Utils.Resources.GetString("Value_2MeshesDistance");
                target.LegendUnit = Dental.Utils.Resources.GetString("Unit_MM");
                await r.Registration1.SetAsync(comparison != EMeshComparison.Shaded);
            }
            else if (o == selection)
            {
                r.Position = comparison == EMeshComparison.SideBySide ? ERendererPosition.LeftHalf : ERendererPosition.Global;
                await r.Registration2.SetAsync(comparison != EMeshComparison.Shaded);
                await r.ActiveSelection.SetAsync(comparison == EMeshComparison.Shaded);
            }
            await r.RefreshToStyle();
        }

        /// <summary>
        /// Destination and editing mesh share opacity opacityOthers; every other object is hidden.
        /// </summary>
        public override Style GetStyle(eDentalObject o)
        {
            var value = MeshComparison.Value;
            // In Distance mode both meshes are drawn at half opacity so they can be seen
            // overlapping.
            float opacityOthers = (MeshComparison.Value == EMeshComparison.Distance) ? 0.50f : 1.0f;
            if (o == _newHandle)
            {
                // The destination is hidden while a preview is computing, so a partly processed
                // copy is never shown.
                return new Style
                {
                    Opacity = FinishedPreview.Value ? opacityOthers : 0,
                };
            }
            else if (o == this.EditingMesh?.CurrentDentalObject)
            {
                // In Shaded mode the source is hidden once the preview is finished, leaving only
                // the colour-mapped result; in other modes, or while computing, it stays visible.
                return new Style
                {
                    Opacity = (value != EMeshComparison.Shaded || !FinishedPreview.Value) ? opacityOthers : 0,
                };
            }

            return Style.Invisible;
        }
        #endregion

        #region Processing step
        /// <summary>
        /// Recomputes the preview; each early return still marks the preview finished and refreshes
        /// the status, so FinishedPreview never stays false.
        /// </summary>
        protected async Task StartPreviewAsync()
        {
            Interlocked.Exchange(ref this._finishedPreview, 0);
            var dst = this._newRenderer;
            if (dst == null)
            {
                Interlocked.Exchange(ref this._finishedPreview, 1);
                await UpdateStatusAsync();
                this.EditingInfo.Set(string.Empty);
                return;
            }
            await dst.RefreshToStyle();
            var src = this.EditingMesh;
            if (src == null)
            {
                // Without an editing mesh the operation counts as failed, so SuccessOperation is
                // false.
                this.SuccessOperation.Set(false);
                Interlocked.Exchange(ref this._finishedPreview, 1);
                await UpdateStatusAsync();
                this.EditingInfo.Set(string.Empty);
                return;
            }

            // Publishes the unfinished state (FinishedPreview false) before the task starts, which
            // opens the computation region and hides the destination.
            await UpdateStatusAsync();
            this.UpdateMeshInfoBefore(src);

            // The task declares the source as read-only input and the destination as read-write.
            // Each stage returns early on cancel or failure: copy source into destination,
            // Process, download the result, the after hook, then the distance comparison.
            var task = new DispatchedParallelTask(t =>
            {
                t.PreventFetching = true;
                if (t.ReturnIfCancelled()) return;
                if (t.FailTaskIf(API.copy((ulong)src.CurrentDentalObject, (ulong)dst.CurrentDentalObject), "copy", dst.CurrentDentalObject)) return;
                using (new RegionTimeMeasurer($"{nameof(ModifyMeshViewModeBase)}"))
                {
                    // Process returns true when a problem occurred, which ends the task before the
                    // result is downloaded.
                    if (Process(t, src, dst)) return;
                }
                if (t.ReturnIfCancelled()) return;
                dst.DownloadMeshFromCore(t, dst.CurrentDentalObject, string.Empty);
                if (t.ReturnIfFailed()) return;
                UpdateMeshInfoAfter(dst: dst, src: src);
                // Compares destination with source within DifferenceRange; res holds one distance
                // per destination vertex, indexed like ExtVertices.
                if (t.FailTaskIf(API.compareMeshesFast((ulong)dst.CurrentDentalObject, (ulong)src.CurrentDentalObject, DifferenceRange, out var res), "compareMeshesFast", dst.CurrentDentalObject)) return;
                var ext = dst.ExtVertices;
                for (int i = 0; i < res.Length; i++)
                {
                    float n = (float)res[i];
                    // NaN and infinite distances are treated as zero, i.e. drawn as no change.
                    if (float.IsNaN(n)) n = 0f;
                    if (float.IsInfinity(n)) n = 0f;
                    var v = ext[i];
                    // The distance is normalised over the legend range -0.05 to 0.05; a distance
                    // of 0.025 lies three quarters of the way along it.
                    v.Value = D3DApp.LegendNormalize(n, -DifferenceRange, DifferenceRange);
                    ext[i] = v;
                }
                // The vertex buffer is uploaded again so the new per-vertex values reach the colour
                // map.
                dst.UpdateVertexBuffer();
            }, inputsR: new[] { src.CurrentDentalObject }, inputsRW: new[] { dst.CurrentDentalObject }
            );


            await task.WaitUntilFinishedAndReportStatus();
            // A cancelled task leaves the flag at 0; the restarted preview is expected to set it
            // again.
            if (!task.CodeCancelled)
            {
                this.SuccessOperation.Set(task.Succeeded);
                Interlocked.Exchange(ref this._finishedPreview, 1);
                await UpdateStatusAsync();
            }
        }
        /// <summary>
        /// Publishes _finishedPreview to FinishedPreview, restyles both renderers to match and
        /// requests a redraw.
        /// </summary>
        private async Task UpdateStatusAsync()
        {
            this.FinishedPreview.Set(this._finishedPreview == 1);
            var src = this.EditingMesh;
            await SetVisualPropertiesAsync(src);
            await SetVisualPropertiesAsync(this._newRenderer);
            App.Current.D3DMain.RequestUpdate();
        }

        /// <summary>
        /// Called on parameter changes: the before-info is always refreshed, while onHold skips
        /// recomputing the preview.
        /// </summary>
        public async Task CallbackForParametersAsync(bool onHold)
        {

            var src = this.EditingMesh;
            if (src == null) return;
            UpdateMeshInfoBefore(src);
            if (onHold) return;
            await StartPreviewAsync();
        }
        #endregion
    }
}
