/*
 * Hit-tests a batch of interaction sources against one renderer on the GPU, then turns the results
 * into per-source hits on the CPU. MassiveHitTestOnGPU draws a screen-space quad around each click
 * point into half-resolution targets, and the renderer draws with per-pixel fragment lists inside
 * a scissor rectangle bounding every quad. The list heads and nodes are then downloaded.
 * GetClosestHit walks the downloaded list for a pixel and keeps the nearest fragment, and
 * SetPerFrameData fills the per-frame constants the shaders read. The downloaded heads and lists
 * arrays are shared state, so lookups must come after the download.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.Utils.Interaction;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Vortice.Mathematics;
using Windows.Graphics.Display;
using static System.Reflection.Metadata.BlobBuilder;


namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        /// <summary>
        /// Sets HitTestResult on each source whose centre pixel hits something and fills HitsArea
        /// from the (2 * regionSize + 1) square around it. regionSize is capped at MaxRegionSize,
        /// and an empty list or a zero-sized window returns before any GPU work.
        /// </summary>
        public void MassiveHitTestOnGPU(IList<InteractionSource> sources, RendererBase r, int regionSize = 0)
        {
            if (sources.Count == 0)
                return;

            int totalWidth = Width;
            int totalHeight = Height;

            if (totalWidth <= 0 || totalHeight <= 0)
                return;

            regionSize = Math.Min(MaxRegionSize, regionSize);

            int minX = int.MaxValue, maxX = int.MinValue, minY = int.MaxValue, maxY = int.MinValue;

            var VB = new Vertex[6 * sources.Count];
            var vbID = 0;

            var white = new Color(Colors.White);

            foreach (var source in sources)
            {
                var point = source.ClickPointRendering;
                // Rounding point - 0.5 maps a rendering coordinate to its pixel, e.g. 100.7 gives
                // Round(100.2) = 100; the lookup loop repeats this formula so both passes agree.
                int X = (int)Math.Round(point.X - 0.5);
                int Y = (int)Math.Round(point.Y - 0.5);
                // Pixel rows count downward but NDC y grows upward, so only the quad uses the
                // flipped row; the bounding box below uses the unflipped Y.
                int y = totalHeight - 1 - Y;

                float z = 1;

                // Corners map from pixels to NDC as p / size * 2 - 1, so the quad spans pixels X -
                // regionSize through X + regionSize inclusive, at depth 1.
                var v1 = ((new Vector3(X - regionSize, y - regionSize, z) / new Vector3(totalWidth, totalHeight, 1)) * new Vector3(2) - new Vector3(1));
                var v2 = ((new Vector3(X + regionSize + 1, y - regionSize, z) / new Vector3(totalWidth, totalHeight, 1)) * new Vector3(2) - new Vector3(1));
                var v3 = ((new Vector3(X - regionSize, y + regionSize + 1, z) / new Vector3(totalWidth, totalHeight, 1)) * new Vector3(2) - new Vector3(1));
                var v4 = ((new Vector3(X + regionSize + 1, y + regionSize + 1, z) / new Vector3(totalWidth, totalHeight, 1)) * new Vector3(2) - new Vector3(1));

                Vertex V1 = new Vertex(v1, white);
                Vertex V2 = new Vertex(v2, white);
                Vertex V3 = new Vertex(v3, white);
                Vertex V4 = new Vertex(v4, white);

                // Two triangles (V1, V2, V3) and (V3, V2, V4) cover the quad, six vertices per
                // source, matching the array size.
                VB[vbID++] = V1;
                VB[vbID++] = V2;
                VB[vbID++] = V3;
                VB[vbID++] = V3;
                VB[vbID++] = V2;
                VB[vbID++] = V4;

                minX = Math.Min(minX, X);
                maxX = Math.Max(maxX, X);
                minY = Math.Min(minY, Y);
                maxY = Math.Max(maxY, Y);
            }

            // Widening by regionSize makes the box hold every pixel the area loops below look up.
            minX = minX - regionSize;
            maxX = maxX + regionSize;
            minY = minY - regionSize;
            maxY = maxY + regionSize;

            // The box in half-resolution cells. Example: one click at pixel (100, 50) with
            // regionSize 2 gives minX 98, maxX 102, minY 48, maxY 52, so Left 49, Top 24, Width 51
            // - 49 = 2, Height 26 - 24 = 2.
            var testRect = new System.Drawing.Rectangle((int)(minX / 2f), (int)(minY / 2f), (int)((maxX + 1) / 2f) - (int)(minX / 2f), (int)((maxY + 1) / 2f) - (int)(minY / 2f));

            lock (RenderLock)
            {
            using (var suspendRenderingRegion = new SuspendRenderingRegion(this))
            {
                lock (RenderLock)
                {
                    using var VB_Hit = new DX_Buffer_Vertex<Vertex>(this.Device.IC, VB);

                    // Each hit-target cell covers a 2x2 block of full-resolution pixels; every
                    // index below halves coordinates the same way with (int)(v / 2f).
                    int halfW = (int)(totalWidth / 2f);
                    int halfH = (int)(totalHeight / 2f);

                    DX_Resource.Resize(ref _hitTestRT, ImmediateContext, Vortice.DXGI.Format.R8G8B8A8_UNorm, halfW, halfH, 1);
                    DX_Resource.Resize(ref _hitTestDS, ImmediateContext, Vortice.DXGI.Format.D32_Float, halfW, halfH);

                    _hitTestRT.ClearUAV_RTV(new Vector4(0, 0, 0, 0));
                    _hitTestDS.Clear();

                    // Math.Round(5.5) rounds to even, giving 6, so 36 fragments are budgeted per
                    // source, capped at the testRect area.
                    int sub = (int)Math.Round(2.75 * 2);
                    // One head per testRect cell, matching the R32_UInt texture below, so
                    // GetClosestHit can index it with that texture's width.
                    MemoryUtils.Resize(ref _hitTestHeadsMassive, testRect.Width * testRect.Height);
                    int totalFragments = Math.Min(sub * sub * sources.Count, testRect.Width * testRect.Height);
                    MemoryUtils.ResizeAtLeast(ref _hitTestListsMassive, totalFragments * 8 * 4);
                    DX_Resource.Resize(ref _oitHeadsHitTestMassive, ImmediateContext, Vortice.DXGI.Format.R32_UInt, testRect.Width, testRect.Height);
                    DX_Resource.ResizeAtLeast(ref _oitListsHitTestMassive, ImmediateContext, totalFragments * 8 * 4);

                    // The vertices came from the full size, but NDC does not depend on size, so
                    // each quad lands on the matching half-resolution cells.
                    Device.IC.SetViewport(new Viewport(0, 0, halfW, halfH));
                    Device.IC.SetScissorsRegion(testRect);

                    SetPerFrameData(new Vector4(testRect.Left, testRect.Top, testRect.Right, testRect.Bottom));

                    r.PrepareForHits();
                    r.PriorToVisibility();
                    r.PriorToRendering();

                    var ReconstructionShader = BasicRenderingShader;

                    {
                        HitTestMode = true;

                        ImmediateContext.SetBlendState(Device.AdditiveOneTarget);

                        var RTV_Binding = RTVBinding.Generate<uint>(_hitTestRT, ReconstructionShader);
                        var DSV_Binding = DSVBinding.Generate<float>(_hitTestDS, ReconstructionShader);
                        var perObjectBinding = CBVBinding.Generate(_perObjectBuffer, ReconstructionShader, "PerObject");
                        var perFrameBinding = CBVBinding.Generate(_perFrameBuffer, ReconstructionShader, "PerFrame");
                        var perMaterialBinding = CBVBinding.Generate(_perMaterialBuffer, ReconstructionShader, "PerMaterial");
                        var ClippingPlanesBinding = SRVBinding.Generate(ClippingPlanesBuffer, ReconstructionShader, "ClippingPlanes");
                        var perRunBinding = CBVBinding.Generate(_perRun, ReconstructionShader, "PerRun");

                        ImmediateContext.SetStates(Device.RS_Fill, Device.DSS4Always);
                        // The quads are drawn first, with additive blending and an always-pass
                        // depth state, before the fragment-list UAVs are bound.
                        ReconstructionShader.DrawTriangles(new("MainScreenspace", "MainScreenspace"), VB_Hit);

                        var UAV_HeadsBinding = UAVBinding.Generate(_oitHeadsHitTestMassive, ReconstructionShader, "headBuffer");
                        var UAV_ListsHitTestBinding = UAVBinding.Generate(_oitListsHitTestMassive, ReconstructionShader, "hitTestFragmentsList");

                        // -1 reads back as uint.MaxValue, the end-of-list value GetClosestHit
                        // stops on; the node list is restarted before the renderer draws into it.
                        _oitHeadsHitTestMassive.ClearUAV(new Int4(-1, -1, -1, -1));
                        _oitListsHitTestMassive.StartFromZero();

                        // Unlike the quads, the renderer draws with the opaque depth state.
                        ImmediateContext.SetStates(Device.RS_Fill, Device.DSS4Opaque);
                        r.RenderComplete();

                        ImmediateContext.SetBlendState(null);

                        HitTestMode = false;
                    }

                    // Both copies are taken while RenderLock is still held, so the CPU arrays come
                    // from this same pass.
                    _oitHeadsHitTestMassive.Download(_hitTestHeadsMassive);
                    _oitListsHitTestMassive.Download(_hitTestListsMassive);
                }
            }

            // Resets the viewport and scissors to the whole window; this only sets device state, so it may
            // run while RenderLock is held.
            SetDefaultViewportAndScissorsRegion();

            lock (_hitTestLock)
            {
                foreach (var source in sources)
                {
                    var point = source.ClickPointRendering;
                    int X = (int)Math.Round(point.X - 0.5);
                    int Y = (int)Math.Round(point.Y - 0.5);

                    // The centre pixel decides whether the source hits at all; with no hit there,
                    // HitTestResult is left unchanged and no area is collected.
                    var hit = GetClosestHit(X, Y, minX, minY, r);

                    if (hit != null)
                    {
                        source.HitTestResult = new HitTestResult(hit.Value)
                        {
                            Renderer = r,
                            HitsArea = new(),
                            Source = source,
                        };

                        int last = -1;

                        // Full rows that fall into an already visited cell are skipped. Example
                        // with minY 48, Y 50, regionSize 2: ay 48..52 give _y 0, 0, 1, 1, 2, so
                        // rows 48, 50 and 52 are tried, and 52 is then dropped because _y 2 equals
                        // the height 2.
                        for (int ay = Y - regionSize; ay <= Y + regionSize; ay++)
                        {
                            int _y = (int)((ay) / 2f) - (int)(minY / 2f);
                            if (_y == last)
                                continue;
                            last = _y;

                            int last2 = -1;
                            for (int ax = X - regionSize; ax <= X + regionSize; ax++)
                            {
                                // Same one-per-cell filter for columns; last2 resets for each row.
                                int _x = (int)((ax) / 2f) - (int)(minX / 2f);
                                if (_x == last2)
                                    continue;
                                last2 = _x;

                                // ax and ay never fall below minX and minY, so only the right and
                                // bottom edges can pass one cell beyond testRect.
                                if ((_x >= testRect.Width) || (_y >= testRect.Height))
                                    continue;

                                var _hit = GetClosestHit(ax, ay, minX, minY, r);

                                if (_hit != null)
                                {
                                    source.HitTestResult.HitsArea.Add(_hit.Value);
                                    // Only the final element of sources also hands its area hits
                                    // to the renderer through AddHit.
                                    if (source == sources.Last())
                                    {
                                        r.AddHit(_hit.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            }
        }

        #region Availability

        public void SetDefaultViewportAndScissorsRegion()
        {
            int totalWidth = Width;
            int totalHeight = Height;

            if (totalWidth <= 0 || totalHeight <= 0)
                return;

            Device.IC.SetScissorsRegion(new System.Drawing.Rectangle(0, 0, totalWidth, totalHeight));
            Device.Viewport = new Viewport(0, 0, totalWidth, totalHeight);
        }

        #endregion

        /// <summary>
        /// Returns the nearest fragment stored in the half-resolution cell holding full-resolution
        /// pixel (x, y), or null for an empty list; e.g. x 101 with minX 98 gives column 50 - 49 =
        /// 1.
        /// </summary>
        private RayHit? GetClosestHit(int x, int y, int minX, int minY, RendererBase r)
        {
            // Row-major index into the downloaded heads, with the heads texture width,
            // testRect.Width, as the stride.
            int index = (((int)(x / 2f) - (int)(minX / 2f)) + ((int)((y) / 2f) - (int)(minY / 2f)) * _oitHeadsHitTestMassive.W);
            var head = _hitTestHeadsMassive[index];

            RayHit? ret = null;

            while (head != uint.MaxValue)
            {
                // A head past the downloaded nodes ends the walk, keeping what was found so far.
                if (head >= _hitTestListsMassive.Length)
                    break;
                var node = _hitTestListsMassive[head];
                float d = node.Depth - r.AppliedBias;

                r.SetMatrixConversion(0, false);

                // Smaller depth is nearer; the first fragment wins ties and a later one must be
                // strictly closer.
                if (ret is null || ret.Value.PointScreenSpace.Z > d)
                {
                    // NDC at the centre of the full-resolution pixel, y flipped upward, with the
                    // bias-adjusted depth as z.
                    var pos = new Vector3((x + 0.5f) / Width * 2 - 1, 1 - ((y) + 0.5f) / Height * 2, d);

                    // Carries the point into the renderer's object space through
                    // ExtFromScreenToObject, keeping x, y and z of the result.
                    var posLocal = Vector4.Transform(new Vector4(pos, 1), r.ExtFromScreenToObject).XYZ();

                    var hit = new RayHit()
                    {
                        PointScreenSpace = pos,
                        PointObjectSpace = posLocal,
                        PrimitiveID = node.PrimitiveID,
                        RendererID = node.RendererID,
                        InstanceID = node.InstanceID,
                        NormalObjectSpace = node.Normal
                    };

                    ret = hit;
                }

                head = node.Next;
            }

            return ret;
        }

        /// <summary>
        /// RefreshPlanes runs before the buffer is filled so the stored plane count comes from the
        /// same view.
        /// </summary>
        private void SetPerFrameData(Vector4 region, ERendererPosition pos = ERendererPosition.Global, bool enableHitTransparency = false)
        {
            var vs = GetViewOf(pos);

            int nPlanes = RefreshPlanes(vs.View);

            _perFrameBuffer.Item = new PerFrame
            {
                Color = Colors.White,
                Direction = new(0, 0, -1),
                CameraPosition = vs.Position,
                Region = region,
                Scale = vs.Scale,
                AspectRatio = (float)Width / Height,
                ClippingPlanes = nPlanes,
                AllowTransparency = enableHitTransparency ? 1 : 0,
            };
        }

        /// <summary>
        /// Forces scale 0.6, saving the prior scale only when none is saved yet, so repeated pushes
        /// keep the first value.
        /// </summary>
        public void PushFrameData()
        {
            var copy = _perFrameBuffer.Item;
            _savedScale = _savedScale ?? _perFrameBuffer.Item.Scale;
            copy.Scale = 0.6f;
            _perFrameBuffer.Item = copy;
        }

        /// <summary>
        /// Restores the saved scale, or does nothing if none was saved; _savedScale stays set
        /// afterwards.
        /// </summary>
        public void PopFrameData()
        {
            if (_savedScale is null)
                return;
            var copy = _perFrameBuffer.Item;
            copy.Scale = _savedScale.Value;
            _perFrameBuffer.Item = copy;
        }

        public bool NeedsAreaTests => AllRenderers().Any(r => r.NeedsAreaTests);
        public static bool NotNullOrDisposed(RendererBase component) => component is not null && !component.IsDisposed && !component.IsDisposing;

        /// <summary>
        /// Union also drops renderers that appear in more than one list.
        /// </summary>
        IEnumerable<RendererBase> AllRenderers() => DList.GetValues().Union(TList.GetValues()).Union(VList.ToArray());
    }
}
