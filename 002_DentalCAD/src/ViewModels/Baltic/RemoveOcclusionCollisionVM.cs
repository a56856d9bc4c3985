/*
 * Shows a blended before/after preview while occlusion collisions are removed from a tooth mesh. A
 * user-set opacity parameter drives the slot-0 style directly and drives a snapshot renderer of
 * the original teeth inversely, so one fades in as the other fades out. In interactive mode
 * PreviewAsync runs from OnShowAsync. With AutoExec it runs from ExecuteCoreAsync instead, and no
 * snapshot renderer is built. The snapshot lives in _newRenderer until OnHideAsync disposes it.
 */
#nullable enable
using System;
using System.Linq;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Nito.AsyncEx;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Tools;
using static Dental.VisLibPP.Application3D.D3DApp;

namespace Dental.CAD.ViewModels.Baltic
{
    public class RemoveOcclusionCollisionVM : ToolViewModelBase
    {
        private readonly SingleRangeParameter _opacity;
        /// <summary>
        /// Holds the snapshot renderer created by PreviewAsync, so the opacity callback can restyle
        /// it and OnHideAsync can dispose it.
        /// </summary>
        private readonly SafeAsyncDisposedHandle<CorelessMeshRenderer> _newRenderer = new();

        private readonly string _unitPCT = Dental.Utils.Resources.GetString("Unit_PCT");

        public RemoveOcclusionCollisionVM(CtorArgs args) : base(args)
        {
            // Percent from 0 to 100, default 50, step 1; the Opacity property turns it into a 0..1
            // alpha.
            _opacity = new SingleRangeParameter(DefaultPrefix(args) + "@Baltic_BlendingWeight_ParamName", 0, 100, 50, 1)
            {
                Unit = _unitPCT
            };
            // Both the snapshot renderer and slot 0 read Opacity, the snapshot inverted, so both
            // must be restyled when the value changes.
            _opacity.ValueChangedAsync.Add(async (_) =>
            {
                await _newRenderer.Value.RefreshToStyle();
                await RefreshStyleOnSlotAsync(0);
            });
            RegisterParameter(_opacity);

            // Skip interaction when not needed
            var core = BalticCore.Instance;
            // Interaction is skipped when the occlusion-collision cut is switched off in
            // BalticCore or when the tool runs automatically; the one-way setter keeps
            // SkipExpertInteraction following this value.
            var skipInteraction = new Property<bool>(AutoCompute.Get<bool, bool>(core.OcclusionCollisionCut, a => !a || AutoExec));
            _ = new PropertyOneWaySetter<bool>(skipInteraction, SkipExpertInteraction);
        }

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            PreferredView = EViewProjection.FrontView;
        }

        public override async Task OnShowAsync()
        {
            await base.OnShowAsync();

            // Interactive mode previews on show; the AutoExec case is handled in ExecuteCoreAsync
            // instead.
            if (!AutoExec)
            {
                await PreviewAsync();
            }
        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            if (AutoExec)
            {
                await PreviewAsync();
            }

            return await base.ExecuteCoreAsync();
        }

        public override async Task OnHideAsync()
        {
            // Releases the snapshot renderer before the base hide logic runs.
            await _newRenderer.DisposeAsync();
            await base.OnHideAsync();
        }

        public override Style GetStyle(int slot, eDentalObject o)
        {
            switch (slot)
            {
                case 0:
                    return new Style
                    {
                        Opacity = Opacity
                    };
                case 1:
                    return Style.Visible;
            }
            return base.GetStyle(slot, o);
        }

        /// <summary>
        /// With AOIT the alpha is square-rooted: 25% gives 0.5, so the snapshot also gets 1 - 0.5 =
        /// 0.5. Without AOIT, 25% gives 0.25 against the snapshot's 0.75.
        /// </summary>
        private float Opacity => App.Current.D3DMain.UseAOIT ?
                            MathF.Sqrt(_opacity.Value / 100f) :
                            _opacity.Value / 100f;

        public override Style GetStyle(eToolObject o)
        {
            // Only the snapshot mesh gets the complementary alpha; for example, at 50% without
            // AOIT both meshes draw at 0.5.
            if (o != eToolObject.eCompareSpecialMesh)
            {
                return base.GetStyle(o);
            }
            else
            {
                var result = new Style();
                result.Opacity = 1f - Opacity;
                return result;
            }
        }

        public override Style GetStyle(RendererBase r)
        {
            // Same rule as the eToolObject overload, applied here to the renderer built in
            // PreviewAsync through its CurrentToolObject tag.
            if (r.CurrentToolObject != eToolObject.eCompareSpecialMesh)
            {
                return base.GetStyle(r);
            }
            else
            {
                var result = new Style();
                result.Opacity = 1f - Opacity;
                return result;
            }
        }

        private async Task PreviewAsync()
        {
            var teeth = ConvertInputSlot(0, ETernary.Yes).ToArray();
            var gingiva = ConvertInputSlot(1, ETernary.Yes).ToArray();
            var cover = ConvertInputSlot(2, ETernary.Yes).ToArray();

            // The snapshot is copied from the first tooth mesh before the tool runs, so it shows
            // the state before collision removal; its eCompareSpecialMesh tag routes its style
            // through GetStyle(RendererBase).
            if (!AutoExec)
            {
                // Create new renderer
                var (vs, es) = (await Dental.VisLib.Core.Tools.GetMesh(teeth.FirstOrDefault()).WaitUntilFinishedAndGetResultEx()).ConvertFromCore();
                var d3dMain = App.Current.D3DMain;
                var newRenderer = new CorelessMeshRenderer(d3dMain)
                {
                    CurrentToolObject = eToolObject.eCompareSpecialMesh,
                    ExtVertices = vs.ToArray(),
                    ExtIndices = es.ToArray(),
                };
                // Stored in the handle before it is added to the scene list, so later opacity
                // changes and OnHideAsync reach this instance.
                await _newRenderer.SetAsync(newRenderer);
                newRenderer.FillBuffers();
                d3dMain.VList.Add(newRenderer);
                await newRenderer.IsInteractive.SetAsync(false);
                await newRenderer.Pinned.SetAsync(false);
                await newRenderer.RefreshToStyle();
            }

            // Run tool
            await Dental.CAD.Tools.Tools.RemoveOcclusionCollisionAsync(teeth.FirstOrDefault(), gingiva.FirstOrDefault(), cover.FirstOrDefault(), 0.6f, 30);
        }
    }
}
