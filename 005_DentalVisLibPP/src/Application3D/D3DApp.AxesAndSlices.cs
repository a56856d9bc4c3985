/*
 * Draws three kinds of overlay on the 3D view: mesh boundary loops with a bridge path to a vertex
 * selection, the X/Y/Z axis arrows, and a sliced volume shown either as one slice or as a stack of
 * view-aligned layers. Boundary display keeps two curve renderers in _globalBoundary and
 * _bridgeRenderer and swaps each with Interlocked.Exchange, so the previous renderer can be
 * detached and disposed. Selecting a loop on the first curve triggers
 * OnCurveSelectionIndexChanged, which computes a bridge path and shows it in the second curve.
 * Axis visibility depends on constraints, editing mode and a pinned flag;
 * ShowAxesOfAsync(Matrix4x4) sets the flag and HideAxesAsync clears it. Slice data lives in a GPU
 * buffer, and a shader change re-slices on a worker thread and applies the result under
 * RenderLock.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Graphics;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using static Dental.VisLibPP.Interaction.OnToothObject;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Vortice.DXGI;
using Vortice.Mathematics;
using Windows.ApplicationModel.Core;
using WinRT;

using Style = Dental.VisLibPP.XMLUtils.Style;
namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        /// <summary>
        /// Any existing boundary curves are removed first, so a null renderer or a null object
        /// leaves no boundary shown. When loopIndices is not supplied, the loops come from
        /// GetMeshBoundariesAsync with the given diameter. A null or empty result returns after
        /// that cleanup.
        /// </summary>
        public async Task ShowBoundariesOfAsync(RendererBase r, bool reloadObject, float diameter = -1f, int[][] loopIndices = null)
        {
            await CleanBoundariesAsync();
            if (r == null) return;
            eDentalObject o = r.CurrentDentalObject;
            if (o.IsNull()) return;
            // The reload happens before the boundaries are computed and before ExtVertices is
            // read, so the loop indices and the vertex positions come from the same loaded object.
            if (reloadObject) await r.LoadObjectAsync();
            if (loopIndices is null) loopIndices = await GetMeshBoundariesAsync(diameter, o);
            if (loopIndices is not null && loopIndices.Any())
            {
                CorelessCurveRenderer newCurve = new(this)
                {
                    CurrentToolObject = eToolObject.MeshBoundary
                };
                await newCurve.RefreshToStyle(Style.GrabbableVisible, false);
                newCurve.Initialize();
                // Each inner array of loopIndices is one loop of indices into the renderer's
                // ExtVertices positions.
                await newCurve.SetPointsAsync(r.ExtVertices.Select(v => v.Position), loopIndices);
                // Using VisibleWorld as PostWorld draws the curve with the object's current
                // placement.
                newCurve.PostWorld = r.VisibleWorld;
                newCurve.SelectedIndexChanged.Add(OnCurveSelectionIndexChanged);
                Register(newCurve);
                newCurve.Thickness = 3f;
                // The old curve is returned by the exchange and has its handler removed before
                // disposal, so it no longer calls OnCurveSelectionIndexChanged.
                CorelessCurveRenderer old = Interlocked.Exchange(ref _globalBoundary, newCurve);
                if (old is not null)
                {
                    old.SelectedIndexChanged.Remove(OnCurveSelectionIndexChanged);
                    await old.DisposeAsync();
                }
                // The second curve has no points and starts hidden through Style(false). Only
                // OnCurveSelectionIndexChanged gives it a path and makes it visible.
                newCurve = new CorelessCurveRenderer(this)
                {
                    CurrentToolObject = eToolObject.MeshBoundary
                };
                await newCurve.RefreshToStyle(new Style(false), false);
                newCurve.Initialize();
                newCurve.PostWorld = r.VisibleWorld;
                Register(newCurve);
                old = Interlocked.Exchange(ref _bridgeRenderer, newCurve);
                if (old is not null) await old.DisposeAsync();
            }
        }
        /// <summary>
        /// Both fields are set to null before anything is disposed, so a selection handler that
        /// runs at the same time reads null and returns early.
        /// </summary>
        private async Task CleanBoundariesAsync()
        {
            CorelessCurveRenderer old = Interlocked.Exchange(ref _globalBoundary, null);
            if (old is not null)
            {
                old.SelectedIndexChanged.Remove(OnCurveSelectionIndexChanged);
                await old.DisposeAsync();
            }
            old = Interlocked.Exchange(ref _bridgeRenderer, null);
            if (old is not null) await old.DisposeAsync();
        }

        /// <summary>
        /// Shows the bridge only when all of these hold: _boundarySelection has exactly one entry,
        /// the boundary curve has a selected index other than -1, that loop exists, and
        /// BuildMeshBridgePathAsync returns a path. In every other case the bridge curve is hidden.
        /// </summary>
        private async Task OnCurveSelectionIndexChanged()
        {
            // Both fields are read once into locals, so a concurrent swap cannot change which
            // curves this call uses partway through.
            CorelessCurveRenderer o = _globalBoundary;
            if (o is null) return;
            CorelessCurveRenderer b = _bridgeRenderer;
            if (b is null) return;
            var sel = _boundarySelection?.ToArray();
            if (sel is null || 1 != sel.Length) await b.RefreshToStyle(new Style(false), false);
            else
            {
                int idx = o.SelectedIndex;
                if (-1 == idx) await b.RefreshToStyle(new Style(false), false);
                else
                {
                    var selectedBoundary = o.GetSelectedLoop();
                    if (selectedBoundary is null) await b.RefreshToStyle(new Style(false), false);
                    else
                    {
                        // The key and values of the single selection entry are passed together
                        // with the selected loop index and that loop's points. The shared
                        // _queuedBoundaryTask field is passed by reference.
                        Vector3[] res = await BuildMeshBridgePathAsync(ref _queuedBoundaryTask, VertexSelectionDO.Value, sel[0].Key, idx, sel[0].Value.ToArray(), selectedBoundary.ToArray());
                        if (res is null) await b.RefreshToStyle(new Style(false), false);
                        else
                        {
                            await b.SetPointsAsync(res);
                            await b.RefreshToStyle(new Style(true), false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns without changing anything while the arrows are pinned or if any axis renderer is
        /// missing, and defers to the global axes when _globalCS is set. All three arrows are
        /// hidden when r is null, when the editing mode is anything other than Nothing or Readonly,
        /// when any listed print-item constraint is active, or when HideArrows2 is set.
        /// </summary>
        public async Task ShowAxesOfAsync(RendererBase r)
        {
            if (_pinnedArrows) return;
            if (_axisX is null || _axisY is null || _axisZ is null) return;
            if (_globalCS) { await ShowGlobalAxesAsync(); return; }
            EConstraints con = Constraints.Value;
            EKind kind = EditingModeKind.Value;
            if (r is null || (kind != EKind.Nothing && kind != EKind.Readonly)
                || con == EConstraints.PrintItemScaling || con == EConstraints.PrintItemArcRotation
                || con == EConstraints.PrintItemAxisRotation || con == EConstraints.PrintItemClickAlign
                || con == EConstraints.PrintItemConnectorPoint || con == EConstraints.PrintItemAddRemoveConnector
                || con == EConstraints.PrintItemFreeRotation || con == EConstraints.PrintItemHeightTranslation
                || con == EConstraints.PrintItemPlungerPoint || con == EConstraints.PrintItemRadiusTranslation
                || HideArrows2.Value
                )
            {
                await _axisX.RefreshToStyle(Style.Invisible, false);
                await _axisY.RefreshToStyle(Style.Invisible, false);
                await _axisZ.RefreshToStyle(Style.Invisible, false);
                return;
            }
            // A non-interactive renderer leaves the arrows in whatever state they already had.
            if (!r.IsInteractive.Value) return;
            bool x = r.DisplayAxisX;
            bool y = r.DisplayAxisY;
            bool z = r.DisplayAxisZ;
            bool anyOn = x || y || z;

            // All three arrows share one style, visible if any axis is on, and only the Unused
            // flag differs per axis. Example: X on and Y, Z off gives three visible-styled arrows,
            // with Y and Z marked Unused.
            await _axisX.Unused.SetAsync(!x, false);
            await _axisY.Unused.SetAsync(!y, false);
            await _axisZ.Unused.SetAsync(!z, false);

            await _axisX.RefreshToStyle(new Style(anyOn), false);
            await _axisY.RefreshToStyle(new Style(anyOn), false);
            await _axisZ.RefreshToStyle(new Style(anyOn), false);

            // Under the OptimalGlobal, OptimalGlobalSnap and OLayer constraints, the arrows stay
            // in the identity frame instead of following the object's VisibleWorld.
            Matrix4x4 tWorld = con == EConstraints.OptimalGlobal || con == EConstraints.OptimalGlobalSnap || con == EConstraints.OLayer ? Matrix4x4.Identity : r.VisibleWorld;

            _axisX.PostWorld = tWorld;
            _axisY.PostWorld = tWorld;
            _axisZ.PostWorld = tWorld;
        }
        /// <summary>
        /// Pins all three arrows at matrix m; from then on the renderer overload returns early
        /// until HideAxesAsync runs. Nothing is pinned when HideArrows2 is set.
        /// </summary>
        public async Task ShowAxesOfAsync(Matrix4x4 m)
        {
            if (_axisX is null || _axisY is null || _axisZ is null || HideArrows2.Value) return;
            _pinnedArrows = true;

            await _axisX.Unused.SetAsync(false, false);
            await _axisY.Unused.SetAsync(false, false);
            await _axisZ.Unused.SetAsync(false, false);

            await _axisX.RefreshToStyle(new Style(true), false);
            await _axisY.RefreshToStyle(new Style(true), false);
            await _axisZ.RefreshToStyle(new Style(true), false);

            _axisX.PostWorld = m;
            _axisY.PostWorld = m;
            _axisZ.PostWorld = m;
        }
        /// <summary>
        /// Clears the pin so the renderer overload works again, then hides all three arrows.
        /// </summary>
        public async Task HideAxesAsync()
        {
            if (_axisX is null || _axisY is null || _axisZ is null) return;
            _pinnedArrows = false;
            await _axisX.RefreshToStyle(Style.Invisible, false);
            await _axisY.RefreshToStyle(Style.Invisible, false);
            await _axisZ.RefreshToStyle(Style.Invisible, false);
        }
        /// <summary>
        /// Both handlers are detached first and re-attached only when a volume is present, so the
        /// handler is never attached twice. A null request or a request with a null Volume clears
        /// the data, switches to mesh visualization and deletes the GPU buffer.
        /// </summary>
        public void SetSlicesData(SlicingRequest v)
        {
            SlicingShader.ShaderChanged -= ShadersOnShaderChanged;
            FloodFillShader.ShaderChanged -= ShadersOnShaderChanged;
            // The assignment stores v before the test, which is why the null case resets the field
            // on the next line.
            if ((_slicedVolume = v)?.Volume is null)
            {
                _slicedVolume = null;
                VisualizationMethod = EVisualizationMethod.Meshes;
                DX_Resource.Delete(ref _slicesVolume);
                return;
            }
            // The buffer is resized to the volume's element count and then filled.
            DX_Resource.Resize(ref _slicesVolume, ImmediateContext, v.Volume.Length);
            _slicesVolume.Upload(v.Volume);
            SlicingShader.ShaderChanged += ShadersOnShaderChanged;
            FloodFillShader.ShaderChanged += ShadersOnShaderChanged;
        }
        /// <summary>
        /// Re-slices the current request on a thread pool task. SetSlicesData runs under RenderLock
        /// so it never overlaps other code that holds that lock, and it re-attaches this handler
        /// before a redraw is requested.
        /// </summary>
        private void ShadersOnShaderChanged(object sender, EventArgs e)
        {
            SlicingRequest rq = _slicedVolume;
            if (rq is null) return;
            Task.Run(() => { SlicingRequest sliced = Slice(rq); lock (RenderLock) SetSlicesData(sliced); RequestUpdate(); });
        }

        #region drawing slices
        /// <summary>
        /// Draws layer z of the volume as one screen quad, scaled by zoom and aspect ratio and
        /// shifted by _slicingOffset.
        /// </summary>
        private void RenderSliceData(float z)
        {
            float f = GetZoomFactor();
            int w = Width;
            int h = Height;
            float zm = 1f;
            float ar = _slicedVolume.AspectRatio;
            // An aspect ratio below 1 is moved into the horizontal factor. Example: ar = 0.5 gives
            // zm = 2 and ar = 1, which doubles xscale. With ar = 2, zm stays 1 and yscale doubles.
            if (ar < 1f)
            {
                zm = 1f / ar;
                ar = 1f;
            }
            float xscale = w * f / _slicedVolume.RequestedResolution.X * zm;
            float yscale = h * f / _slicedVolume.RequestedResolution.Y * ar;
            Vector2 offset = _slicingOffset;
            // Converts the pixel offset to clip-space units by dividing by the view size and
            // doubling, with Y negated. Example: offset.X = 100 and w = 800 gives 0.25.
            Vector4 pos_offset = new(offset.X / w * 2, -offset.Y / h * 2, 0f, 0f);
            // The corners form a rectangle centred on the offset, with half-width yscale along
            // screen X and half-height xscale along screen Y.
            Vector4 v0 = new Vector4(-yscale, -xscale, 0f, 1f) + pos_offset;
            Vector4 v1 = new Vector4(-yscale, xscale, 0f, 1f) + pos_offset;
            Vector4 v2 = new Vector4(yscale, -xscale, 0f, 1f) + pos_offset;
            Vector4 v3 = new Vector4(yscale, xscale, 0f, 1f) + pos_offset;
            int d = _slicedVolume.Results.EntireD.Z;
            // The third coordinate picks the depth layer: (z + 0.5 + 2) / d. Example: z = 0 and d
            // = 10 gives 0.25.
            Vector4 uv0 = new(0f, 1f, (z + .5f + 2f) / d, 0f);
            Vector4 uv1 = new(0f, 0f, (z + .5f + 2f) / d, 0f);
            Vector4 uv2 = new(1f, 1f, (z + .5f + 2f) / d, 0f);
            Vector4 uv3 = new(1f, 0f, (z + .5f + 2f) / d, 0f);
            // Triangles (v0, v2, v1) and (v1, v2, v3) together cover the quad.
            _sliceSSQuad.Upload(new[]
            {
                    new SliceVertex(v0, uv0),
                    new SliceVertex(v2, uv2),
                    new SliceVertex(v1, uv1),
                    new SliceVertex(v1, uv1),
                    new SliceVertex(v2, uv2),
                    new SliceVertex(v3, uv3)
            });
            DX_Shader_Standard shader = SSRenderingShader;
            using SRVBinding _s3 = SRVBinding.Generate(_slicesVolume, shader, "Input4");
            using CBVBinding _c1 = CBVBinding.Generate(_volumeRenderingCall, shader, "VolumeRendererCall");
            // The first component carries the same z + 2 shift used in the texture depth
            // coordinate.
            _volumeRenderingCall.Item = new PerVolumeRendering(
                Matrix4x4.Identity,
                Vector3.Zero,
                Vector3.Zero,
                Vector3.Zero,
                Vector3.Zero,
                new(z + 2f, 0f, 0f, 0f),
                _slicedVolume.Results.EntireD4,
                _slicedVolume.Results.Stride);
            shader.DrawTriangles(new DX_Shader_Pass
            {
                VertexShaderName = "Slice",
                PixelShaderName = "Slice"
            }, _sliceSSQuad);
        }
        #endregion
        #region VolumeRenderingAdventures
        /// <summary>
        /// Builds the volume's oriented box in view space and takes its depth range, then draws
        /// about 500 full-screen layers from far to near into a float render target. That target is
        /// then copied to the back buffer.
        /// </summary>
        public void VolumeRenderSlicesSimple()
        {
            SlicingRequest s = _slicedVolume;
            if (s is null) return;

            // Inverting T maps the zero point to the box centre. Inverting RS turns the
            // half-extents HalfD into the box's three half-axes, with the Y axis negated to give
            // up.
            Matrix4x4 invOTW = s.Results.T.InvertM();
            Matrix4x4 invROTS = s.Results.RS.InvertM();

            Int3 ss = s.Results.HalfD;
            int w = Width;
            int h = Height;

            Vector3 origin = Vector3.Transform(Vector3.Zero, invOTW);
            Vector3 right = Vector3.TransformNormal(Vector3.UnitX * ss.X, invROTS);
            Vector3 up = Vector3.TransformNormal(-Vector3.UnitY * ss.Y, invROTS);
            Vector3 front = Vector3.TransformNormal(Vector3.UnitZ * ss.Z, invROTS);

            // The whole draw holds RenderLock, so the slice buffer cannot be replaced by
            // ShadersOnShaderChanged while the layers are being drawn.
            lock (RenderLock)
            {
                Matrix4x4 toView = GetWorldViewProjection(ERendererPosition.Global);
                Matrix4x4 invToView = toView.InvertM();
                Vector3 viewOrigin = Vector3.Transform(origin, toView);
                Vector3 viewRight = Vector3.TransformNormal(right, toView);
                Vector3 viewUp = Vector3.TransformNormal(up, toView);
                Vector3 viewFront = Vector3.TransformNormal(front, toView);

                // The eight box corners are the centre plus or minus each view-space half-axis.
                Vector3[] corners =
                {
                    viewOrigin + viewRight + viewUp + viewFront,
                    viewOrigin - viewRight + viewUp + viewFront,
                    viewOrigin + viewRight - viewUp + viewFront,
                    viewOrigin - viewRight - viewUp + viewFront,
                    viewOrigin + viewRight + viewUp - viewFront,
                    viewOrigin - viewRight + viewUp - viewFront,
                    viewOrigin + viewRight - viewUp - viewFront,
                    viewOrigin - viewRight - viewUp - viewFront
                };
                Vector3 viewV = Vector3.UnitZ;
                // near and far are the smallest and largest view Z among the corners. Example:
                // near 0.2 and far 0.7 gives a step (fract) of 0.001.
                float near = corners.Min(pt => Vector3.Dot(viewV, pt));
                float far = corners.Max(pt => Vector3.Dot(viewV, pt));
                float fract = (far - near) / 500f;

                // These full-screen quad corners use w = 0. The blit quad below uses w = 1.
                Vector4 sqTL = new(-1f, 1f, 0f, 0f);
                Vector4 sqBL = new(-1f, -1f, 0f, 0f);
                Vector4 sqTR = new(1f, 1f, 0f, 0f);
                Vector4 sqBR = new(1f, -1f, 0f, 0f);

                Vector4 uvTL = new(0f, 1f, 0f, 0f);
                Vector4 uvBL = new(0f, 0f, 0f, 0f);
                Vector4 uvTR = new(1f, 1f, 0f, 0f);
                Vector4 uvBR = new(1f, 0f, 0f, 0f);
                _sliceSSQuad.Upload(new []
                {
                    new SliceVertex(sqTL, uvTL),
                    new SliceVertex(sqTR, uvTR),
                    new SliceVertex(sqBL, uvBL),
                    new SliceVertex(sqBL, uvBL),
                    new SliceVertex(sqTR, uvTR),
                    new SliceVertex(sqBR, uvBR)
                });
                _blitSSQuad.Upload(new []
                {
                    new ScreenVertex(new Vector4(-1f, -1f, 0f, 1f), new Vector2(0f, 1f), 1),
                    new ScreenVertex(new Vector4(1f, -1f, 0f, 1f), new Vector2(1f, 1f), 1),
                    new ScreenVertex(new Vector4(-1f, 1f, 0f, 1f), new Vector2(0f, 0f),1),
                    new ScreenVertex(new Vector4(-1f, 1f, 0f, 1f), new Vector2(0f, 0f), 1),
                    new ScreenVertex(new Vector4(1f, -1f, 0f, 1f), new Vector2(1f, 1f), 1),
                    new ScreenVertex(new Vector4(1f, 1f, 0f, 1f), new Vector2(1f, 0f), 1)
                });
                DX_Shader_Standard ss2 = SSRenderingShader;
                using DX_Texture2D_RT<Vector4> tmpRT = new(ImmediateContext, Format.R32G32B32A32_Float, w, h, 1, false);
                tmpRT.ClearUAV_RTV(new(0f, 0f, 0f, 0f));
                using (RTVBinding _o0 = RTVBinding.Generate(tmpRT, ss2, "0"))
                using (SMPBinding _s0 = SMPBinding.Generate(Device.ClampedSampler, ss2, "Sampler"))
                using (SRVBinding _vtf = SRVBinding.Generate(TextureManager.GetValue(_volumeTFID), ss2, "ColorMap"))
                using (SRVBinding _s3 = SRVBinding.Generate(_slicesVolume, ss2, "Input4"))
                using (CBVBinding _c1 = CBVBinding.Generate(_volumeRenderingCall, ss2, "VolumeRendererCall"))
                {
                    // The guard matters because when near equals far, fract is 0 and the loop
                    // would never advance.
                    if (near < far)
                    {
                        for (float zz = far; zz >= near; zz -= fract)
                        {
                            // The second component, fract * 5000, equals ten times the depth range
                            // (far - near).
                            _volumeRenderingCall.Item = new PerVolumeRendering(
                                invToView,
                                origin,
                                right,
                                up,
                                front,
                                new(zz, fract * 5000f, 0f, 0f),
                                _slicedVolume.Results.EntireD4,
                                _slicedVolume.Results.Stride);
                            ss2.DrawTriangles(new DX_Shader_Pass
                            {
                                VertexShaderName = "VSR",
                                PixelShaderName = "VSR"
                            }, _sliceSSQuad);
                        }
                    }
                }
                // Copies the accumulated target onto the back buffer through the blit quad. Its
                // texture V coordinate runs from 1 at the bottom to 0 at the top.
                using (RTVBinding _o1 = RTVBinding.Generate(BackBuffer, ss2, "0"))
                using (SMPBinding _s1 = SMPBinding.Generate(Device.ClampedSampler, ss2, "Sampler"))
                using (SRVBinding _i0 = SRVBinding.Generate(tmpRT, ss2, "Input1"))
                    ss2.DrawTriangles(new DX_Shader_Pass
                    {
                        VertexShaderName = "Copy",
                        PixelShaderName = "Blit"
                    }, _blitSSQuad);
            }
        }
        #endregion
    }
}
