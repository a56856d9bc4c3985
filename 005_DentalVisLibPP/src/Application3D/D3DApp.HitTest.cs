/*
 * Covers this D3DApp's rendering toggles and its picking of scene objects under a screen ray.
 * MouseHitTest takes non-decoration renderers from DList, TList and VList and collects
 * screen-space hits from each. It then runs HitTestOnGPU and merges each renderer's model-space
 * hit into the same per-key dictionaries. From these it picks the nearest mesh hit, the nearest
 * model hit and the final hit, and stores them in _lastMeshHit, _lastActualHit, _lastHit and the
 * source. GetHit limits the GPU test to mesh renderers chosen by object flags. ToggleDepthTestMode
 * saves state on one call and restores it on the next, so calls must alternate.
 */
using Dental.Utils.Graphics;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
using System.Numerics;
using Vortice;

using System;
using System.Collections.Generic;
using System.Linq;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Core;
using Dental.Utils;
using D2D1 = Vortice.Direct2D1;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.Utils.Core;
using Microsoft.UI.Xaml;
using CommunityToolkit.WinUI;

namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        #region OITAndSSAO
        /// <summary>
        /// In Show mode the getter reports false whatever is stored. The setter ignores a repeated
        /// value, so RequestUpdate runs only on a real change.
        /// </summary>
        public bool SSAO
        {
            get
            {
                if (Resources.AppModeProperty.Value == EAppMode.Show)
                    return false;
                return _SSAO;
            }
            set
            {
                if (_SSAO == value)
                    return;

                _SSAO = value;
                RequestUpdate();
            }
        }
        /// <summary>
        /// With UseAOIT set, both per-pixel buffers are released. Otherwise the heads texture is
        /// resized to Width×Height R32_UInt and the list buffer to Width*Height*8, so 1920×1080
        /// gives 16,588,800. Each step has its own try, so a failure in the first still lets the
        /// second run.
        /// </summary>
        void UpdateOITBuffers()
        {
            bool hasFail = false;
            try
            {
                if (UseAOIT)
                    DX_Resource.Delete(ref _oitHeads);
                else
                    DX_Resource.Resize(ref _oitHeads, ImmediateContext, Format.R32_UInt, Width, Height, false);
            }
            catch (SharpGen.Runtime.SharpGenException) { hasFail = true; }
            try
            {
                if(UseAOIT)
                    DX_Resource.Delete(ref _oitLists);
                else
                    DX_Resource.Resize(ref _oitLists, ImmediateContext, Width * Height * 8, true);
            }
            catch (SharpGen.Runtime.SharpGenException) { hasFail = true; }
            // After any failure both references are dropped and the code switches to AOIT. The
            // current OIT value is then written to the settings store, so the per-pixel path is
            // not retried from those settings.
            if (!hasFail)
                return;

            _oitHeads = null;
            _oitLists = null;
            UseAOIT = true;
            SettingsStoreBase.OIT = OIT;
        }
        #endregion
        #region Properties
        public DX_Buffer_Constant<Vector4> ShaderCall
        {
            get { return _shaderCall; }
        }

        /// <summary>
        /// The setter only stores the flag. The rasterizer state changes only through
        /// ToggleWireframeMode.
        /// </summary>
        public bool WireframeMode { 
            get
            { 
                return _wireframeMode;
            }
            set 
            {
                _wireframeMode = value;
            }
        }

        public void ToggleWireframeMode()
        {
            _wireframeMode = !_wireframeMode;

            // Applies the rasterizer state that matches the new flag at once.
            ImmediateContext.SetState(_wireframeMode ? Device.RS_WireFrame : Device.RS_Fill );
        }

        /// <summary>
        /// Turning the mode on saves the current depth-stencil state and sets DSS4Transparent.
        /// Turning it off restores the saved state and clears it. Any state set in between is
        /// overwritten on restore.
        /// </summary>
        public void ToggleDepthTestMode()
        {
            _depthTestMode = !_depthTestMode;

            if (_depthTestMode)
            {
                _originalDSS = ImmediateContext.GetDSState();
                ImmediateContext.SetState(Device.DSS4Transparent);
            }
            else
            {
                ImmediateContext.SetState(_originalDSS);
                _originalDSS = null;
            }
        }

        public IDisposable GetSuspendedRenderingRegion() => new SuspendRenderingRegion(this, false);
        #endregion
        #region Hit
        public HitTestResult LastHit { get { return _lastHit; } }
        #region HitTest
        /// <summary>
        /// Uses the transparent state whenever ForceDSSTransparency holds, that is an inside pivot
        /// mode or at least one clipping plane; otherwise the opaque state.
        /// </summary>
        ID3D11DepthStencilState HitTestDSS
        {
            get
            {
                if (ForceDSSTransparency)
                    return Device.DSS4Transparent;
                return Device.DSS4Opaque;
            }
        }

        bool ForceDSSTransparency { get { return Pivot.Value == EPivot.FirstInside || Pivot.Value == EPivot.MiddleInside || _clippingPlanes.Any(); } }

        /// <summary>
        /// The GPU pass runs only when a source is given and there is at least one renderer.
        /// Without a source, each renderer reports the first hit it already holds. The nearest hit
        /// is the one with the smallest screen-space Z, and the earlier one wins a tie. For
        /// example, with Z values 0.4 then 0.3 the result is the 0.3 hit.
        /// </summary>
        public HitTestResult GetHit(eDentalObject[] o, InteractionSource source)
        {
            RendererBase[] gg = GetRendererForProjection(o);

            if (gg is null)
                return null;

            if (source != null && gg.Length > 0)
                HitTestOnGPU(source, gg);

            HitTestResult result = null;

            foreach (var ggg in gg)
            {
                var xHit = ggg.GetFirstHit();
                if (xHit is null)
                    continue;
                if (result != null)
                {
                    if (result.PointScreenSpace.Z > xHit.PointScreenSpace.Z)
                        result = xHit;
                }
                else
                    result = xHit;
            }

            return result;
        }

        /// <summary>
        /// Takes DList entries whose key is in o and VList renderers whose CurrentDentalObject is
        /// in o. Both groups must carry the Mesh flag and allow CanBeBaseForHitTest. Union drops a
        /// renderer found in both lists, and an empty o yields an empty array.
        /// </summary>
        public RendererBase[] GetRendererForProjection(eDentalObject[] o)
        {
            var scene = DList.ToArray();
            var tools = VList.ToArray();

            return scene.Where(p => o.Contains(p.Key)).Select(p => p.Value).Where(r => r.CurrentDentalObject.HasFlag(eDentalObject.Mesh))
                .Union(tools.Where(p => o.Contains(p.CurrentDentalObject)).Where(r => r.CurrentDentalObject.HasFlag(eDentalObject.Mesh))).Where(r => r.CanBeBaseForHitTest).ToArray();
        }

        /// <summary>
        /// regionSize and allowTransparency go only to the GPU pass. A positive regionSize also
        /// copies the renderer's MassiveHits into the result.
        /// </summary>
        public HitTestResult MouseHitTest(InteractionSource source, int regionSize = 0, bool allowTransparency = false)
        {
            var drResult = new Dictionary<eDentalObject, HitTestResult>();
            var drTools = new Dictionary<eToolObject, HitTestResult>();
            var drVisuals = new Dictionary<RendererBase, HitTestResult>();

            var DSArray = DList.ToArray().Where(p => !p.Value.IsDecorationOrContext).ToArray();
            var TSArray = TList.ToArray().Where(p => !p.Value.IsDecorationOrContext).ToArray();
            var VSArray = VList.ToArray().Where(p => !p.IsDecorationOrContext).ToArray();

            // Cleared first so a failed or empty test leaves no stale hit from an earlier call.
            _lastActualHit = null;
            _lastMeshHit = null;

            var ray = source.GetScreenRay();

            // per renderer data updates for the ray
            foreach (var ren in DSArray.Select(ren => ren.Value).Union(TSArray.Select(ren => ren.Value)).Union(VSArray))
                if (NotNullOrDisposed(ren))
                    ren.AdjustInScreenSpace(ray);

            // Records whether any renderer reported a screen-space hit; only then is the
            // actual-hit choice below made.
            bool hasScreenSpaceHit = false;

            //
            // check screen space hit
            //

            foreach (var pr in DSArray)
            {
                if (!NotNullOrDisposed(pr.Value))
                    continue;

                var screenSpaceHit = pr.Value.ScreenSpaceHitTest(ray);
                if (screenSpaceHit is null)
                    continue;

                hasScreenSpaceHit = true;
                screenSpaceHit.IsScreenSpace = true;
                screenSpaceHit.CanGrab = pr.Value.CanGrab;

                drResult.Add(pr.Key, screenSpaceHit);
            }

            foreach (var tt in TSArray)
            {
                if (!NotNullOrDisposed(tt.Value))
                    continue;

                var xHit = tt.Value.ScreenSpaceHitTest(ray);
                if (xHit is null)
                    continue;

                hasScreenSpaceHit = true;
                xHit.IsScreenSpace = true;
                xHit.CanGrab = tt.Value.CanGrab;

                drTools.Add(tt.Key, xHit);
            }

            foreach (var vi in VSArray)
            {
                if (!NotNullOrDisposed(vi))
                    continue;

                var vHit = vi.ScreenSpaceHitTest(ray);
                if (vHit is null)
                    continue;

                hasScreenSpaceHit = true;
                vHit.IsScreenSpace = true;
                vHit.CanGrab = vi.CanGrab;

                drVisuals.Add(vi, vHit);
            }

            //
            // check model space hit
            //

            HitTestOnGPU(source, null, regionSize, allowTransparency);

            // Model-space hits come from the GPU pass just run. Where a key already has a
            // screen-space hit, the new hit is merged into it with MergeWith instead of replacing
            // the entry.
            foreach (var pr in DSArray)
            {
                if (!NotNullOrDisposed(pr.Value))
                    continue;

                var xHit = pr.Value.HitTest();
                if (xHit is null)
                    continue;

                xHit.CanGrab = pr.Value.CanGrab;

                if (drResult.ContainsKey(pr.Key))
                    drResult[pr.Key].MergeWith(xHit);
                else
                    drResult.Add(pr.Key, xHit);
            }

            foreach (var pr in TSArray)
            {
                if (!NotNullOrDisposed(pr.Value))
                    continue;

                var xHit = pr.Value.HitTest();
                if (xHit is null)
                    continue;

                xHit.CanGrab = pr.Value.CanGrab;


                if (drTools.ContainsKey(pr.Key))
                    drTools[pr.Key].MergeWith(xHit);
                else
                    drTools.Add(pr.Key, xHit);
            }

            foreach (var pr in VSArray)
            {
                if (!NotNullOrDisposed(pr))
                    continue;

                var xHit = pr.HitTest();
                if (xHit is null)
                    continue;

                xHit.CanGrab = pr.CanGrab;

                if (drVisuals.ContainsKey(pr))
                    drVisuals[pr].MergeWith(xHit);
                else
                    drVisuals.Add(pr, xHit);
            }

            // Each category keeps only mesh entries not flagged as screen-space, ordered by
            // Distance, so its first element is its nearest mesh hit.
            var meshResultArray = drResult.Where(p => p.Key.HasFlag(eDentalObject.Mesh)).Select(p => p.Value).Where(x => !x.IsScreenSpace).OrderBy(x => x.Distance);
            var meshToolArray = drTools.Where(p => p.Key.IsMesh()).Select(p => p.Value).Where(x => !x.IsScreenSpace).OrderBy(x => x.Distance);
            var meshVisualArray = drVisuals.Where(p => p.Key.CurrentDentalObject.HasFlag(eDentalObject.Mesh) || p.Key.CurrentToolObject.IsMesh()).Select(p => p.Value).Where(x => !x.IsScreenSpace).OrderBy(x => x.Distance);

            // The nearest of the three per-category mesh hits, or null if none exist.
            var meshFinalHit = new HitTestResult[] { meshResultArray.FirstOrDefault(), meshToolArray.FirstOrDefault(), meshVisualArray.FirstOrDefault() }.Where(x => x != null).OrderBy(x => x.Distance).FirstOrDefault();
            if (meshFinalHit != null)
                meshFinalHit.Source = source;
            _lastMeshHit = meshFinalHit;

            if (hasScreenSpaceHit)
            {
                // Unlike the mesh lists, these take any non-screen-space entry, mesh or not.
                var actualDentalObjectHit = drResult.Values.Where(x => !x.IsScreenSpace).OrderBy(x => x.Distance).FirstOrDefault();
                var actualToolObjectHit = drTools.Values.Where(x => !x.IsScreenSpace).OrderBy(x => x.Distance).FirstOrDefault();
                var actualVisualObjectHit = drVisuals.Values.Where(x => !x.IsScreenSpace).OrderBy(x => x.Distance).FirstOrDefault();

                var actualFinalHit = new HitTestResult[] { actualDentalObjectHit, actualToolObjectHit, actualVisualObjectHit }.Where(x => x != null).OrderBy(x => x.Distance).FirstOrDefault();

                _lastActualHit = actualFinalHit;

                // A mesh hit more than 0.005 behind the actual hit is replaced by it. For example,
                // mesh 1.010 against actual 1.000 differs by 0.010 and is replaced, while mesh
                // 1.003 is kept.
                if (_lastActualHit != null && _lastMeshHit != null && _lastMeshHit.Distance - _lastActualHit.Distance > 0.005)
                {
                    _lastMeshHit = _lastActualHit;
                }

                // When the nearest model hit belongs to a non-mesh renderer other than
                // CorelessMeshRenderer, every screen-space entry is pushed to float.MaxValue. The
                // model hit then wins the final ordering.
                if (actualFinalHit?.Renderer != null && !actualFinalHit.Renderer.CurrentDentalObject.HasFlag(eDentalObject.Mesh) && !(actualFinalHit.Renderer is CorelessMeshRenderer))
                {
                    foreach (var xHit in drResult.Values)
                        if (xHit.IsScreenSpace)
                            xHit.Distance = float.MaxValue;
                    foreach (var xHit in drTools.Values)
                        if (xHit.IsScreenSpace)
                            xHit.Distance = float.MaxValue;
                    foreach (var xHit in drVisuals.Values)
                        if (xHit.IsScreenSpace)
                            xHit.Distance = float.MaxValue;
                }
            }

            // These defaults keep nulls out of the final array, so eFinal is never null here. With
            // no hits at all it is one of these empty results. On equal distances OrderBy keeps
            // the dental, tool, visual order.
            var eHitFinal = new KeyValuePair<eDentalObject, HitTestResult>(eDentalObject.Null, new HitTestResult());
            var toolHitFinal = new KeyValuePair<eToolObject, HitTestResult>(eToolObject.NULL, new HitTestResult());
            var visualHitFinal = new KeyValuePair<RendererBase, HitTestResult>(null, new HitTestResult());


            if (drResult.Count > 0)
                eHitFinal = drResult.OrderBy(x => x.Value.Distance).First();
            if (drTools.Count > 0)
                toolHitFinal = drTools.OrderBy(x => x.Value.Distance).First();
            if (drVisuals.Count > 0)
                visualHitFinal = drVisuals.OrderBy(x => x.Value.Distance).First();


            var eFinal = new HitTestResult[] { eHitFinal.Value, toolHitFinal.Value, visualHitFinal.Value }.OrderBy(x => x.Distance).FirstOrDefault();

            if (eFinal != null)
                eFinal.Source = source;

            // The chosen hit is also stored on the source, so callers holding only the source can
            // read it.
            source.HitTestResult = eFinal;

            if (regionSize > 0)
            {
                // Copied into a new list so later changes to the renderer's MassiveHits do not
                // change this result.
                if (eFinal?.Renderer?.MassiveHits != null)
                    eFinal.HitsArea = new List<RayHit>(eFinal.Renderer.MassiveHits);
            }

            // Exposed through LastHit until the next call replaces it.
            _lastHit = eFinal;

            return eFinal;
        }
        #endregion
        #endregion
    }
}
