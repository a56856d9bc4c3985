/*
 * Runs hit tests on the GPU by reusing the normal render pipeline: a ray or a block of screen
 * pixels is drawn into a tiny viewport with a test flag set, and the pass fills either per-pixel
 * linked lists of fragments (head indices plus nodes) or one counter slot per renderer. The CPU
 * downloads those buffers and turns them into RayHit records on the renderers or into a list of
 * renderers. RayHit tests one renderer along an arbitrary ray. The click overload tests the pixels
 * around a click and gathers area hits for the nearest renderer that needs them. The rectangle
 * overload reports which renderers cover a region. All three share the CPU arrays and GPU buffers
 * guarded by _hitTestLock, hold RenderLock, suspend normal rendering and restore a full-window
 * scissor after the pass.
 */
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Dental.Utils.Core;
using Dental.Utils.Interaction;
using Dental.Utils.Graphics;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
using Windows.Foundation;

using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.DirectX.Binding;

using Point = Windows.Foundation.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        // MARK: Single

        public void RayHit(RendererBase r, Ray ray)
        {
            // Nothing is drawn when the app cannot render, and no hits are added to the renderer.
            if (!CanRender)
                return;

            // Maps the ray into a local view space: the origin moves to zero, the direction turns
            // to -Z, x and y are scaled by 100 and z by 0.0001, so the ray becomes the axis
            // through the single 1x1 pixel used below.
            Matrix4x4 m = Matrix4x4.CreateTranslation(-ray.Position) *
                RendererBase.RotateFromTo(ray.Direction, -Vector3.UnitZ) *
                Matrix4x4.CreateScale(100.0f, 100.0f, 0.0001f);

            // The inverse undoes the scale, rotation and translation, taking depths read back at x
            // = y = 0 in that space to object space.
            Matrix4x4 im = m.InvertM();

            // RenderLock is held for the whole method; the inner lock(RenderLock) further down
            // re-enters it, which C# locks allow on the same thread.
            lock (RenderLock)
            {
            lock (_hitTestLock)
            {
                // One head for the single pixel and room for 32 fragment nodes; CPU arrays and GPU
                // resources are sized alike so the downloads below match.
                MemoryUtils.Resize(ref _hitTestHeads, 1);
                MemoryUtils.Resize(ref _hitTestLists, 32);

                DX_Resource.Resize(ref _oitHeadsHitTest, ImmediateContext, Format.R32_UInt, 1, 1);
                DX_Resource.Resize(ref _oitListsHitTest, ImmediateContext, 32, true);
            }

            // Normal frame rendering is suspended while the shared back buffer, depth buffer and
            // scissor are repurposed for the test.
            using (new SuspendRenderingRegion(this))
            {
                lock (RenderLock)
                {
                    // Clears the shared targets so contents of an earlier frame do not take part
                    // in this pass.
                    BackBufferPrecise.Value?.ClearUAV_RTV(Vector4.Zero);
                    DepthBufferOIT.Value?.Clear();

                    Vector4 viewport = new(0.0f, 0.0f, 1.0f, 1.0f);
                    SetPerFrameData(viewport);

                    // Clips rasterization to the single pixel the ray maps to.
                    Device.IC.SetScissorsRegion(new(0, 0, 1, 1));

                    // PrepareForHits runs before the pass; the hits added at the end are added
                    // after it.
                    r.PrepareForHits();
                    r.PriorToRendering();

                    DX_Shader_Standard shader = BasicRenderingShader;

                    using (RTVBinding.Generate<Vector4>(BackBufferPrecise, shader, "0"))
                    using (DSVBinding.Generate<uint>(DepthBufferOIT, shader, "0"))
                    using (CBVBinding.Generate<PerObject>(_perObjectBuffer, shader, nameof(PerObject)))
                    using (CBVBinding.Generate<PerFrame>(_perFrameBuffer, shader, nameof(PerFrame)))
                    using (CBVBinding.Generate<PerMaterial>(_perMaterialBuffer, shader, nameof(PerMaterial)))
                    using (UAVBinding.Generate<DX_Texture2D<uint>>(_oitHeadsHitTest, shader, "headBuffer"))
                    using (UAVBinding.Generate<DX_Buffer_Structured<HitTestListNode>>(_oitListsHitTest, shader, "hitTestFragmentsList"))
                    using (SRVBinding.Generate<DX_Buffer_Structured<Vector4>>(ClippingPlanesBuffer, shader, "ClippingPlanes"))
                    {
                        // The flag is on only while the bindings are active and is cleared before
                        // they are disposed.
                        HitTestMode = true;

                        // Every head becomes uint.MaxValue (-1 as bits), the end-of-list marker
                        // the traversal stops on; the node counter restarts so node indices begin
                        // at 0.
                        _oitHeadsHitTest.ClearUAV(new Int4(-1, -1, -1, -1));
                        _oitListsHitTest.StartFromZero();

                        ImmediateContext.SetBlendState(Device.AdditiveOneTarget);
                        ImmediateContext.SetStates(Device.RS_Fill, HitTestDSS);

                        using (CBVBinding.Generate<PerRun>(_perRun, shader, nameof(PerRun)))
                        {
                            // Only GlobalV carries the ray transform; world and model stay
                            // identity, so the vertices go through m alone.
                            PerObject perObject = new()
                            {
                                GlobalV = m,
                                GlobalN = Vertex.GetNormalTransformation(m),

                                WorldV = Matrix4x4.Identity,
                                WorldN = Matrix4x4.Identity,
                                ModelV = Matrix4x4.Identity,
                                ModelN = Matrix4x4.Identity,

                                BoundingBodies = 0,
                                Vertices = r.ExtVertices.Length,
                            };

                            // Transposed before SetObject uploads it to the constant buffer.
                            perObject.Transpose();
                            SetObject(perObject);

                            r.DrawBuffers();
                        }

                        ImmediateContext.SetBlendState(null);
                        HitTestMode = false;
                    }

                    // Downloads happen after the pass while RenderLock is still held, before the
                    // scissor goes back to full window size.
                    _oitHeadsHitTest.Download(_hitTestHeads);
                    _oitListsHitTest.Download(_hitTestLists);

                    Device.IC.SetScissorsRegion(new(0, 0, Width, Height));
                }
            }

            lock (_hitTestLock)
            {
                // Head of the single pixel's list; nodes chain through Next until uint.MaxValue.
                uint listID = _hitTestHeads[0];

                while (listID != uint.MaxValue)
                {
                    // An index past the downloaded node array ends the whole method; hits already
                    // added stay on the renderer.
                    if (listID >= _hitTestLists.Length)
                        return;

                    HitTestListNode listItem = _hitTestLists[listID];

                    // The renderer's AppliedBias is subtracted from the stored depth before
                    // converting back.
                    float depth = listItem.Depth - r.AppliedBias;
                    Vector3 pointScreenSpace = new(0.0f, 0.0f, depth); // Because we are using local space ray.
                    Vector3 pointObjectSpace = Vector3.Transform(pointScreenSpace, im);

                    RayHit rayHit = new()
                    {
                        PointScreenSpace = pointScreenSpace,
                        PointObjectSpace = pointObjectSpace,

                        PrimitiveID = listItem.PrimitiveID,
                        RendererID = listItem.RendererID,
                        InstanceID = listItem.InstanceID,

                        NormalObjectSpace = listItem.Normal
                    };

                    // Hits are added in list order; this loop does no depth sorting.
                    r.AddHit(rayHit);

                    listID = listItem.Next;
                }
            }
            }
        }

        // MARK: Multiple

        public void HitTestOnGPU(InteractionSource source, RendererBase[]? only = null,
            int regionSize = 0, bool allowTransparency = false)
        {
            if (!CanRender)
                return;

            // Clamps the half-width of the square region; regionSize 2 gives a 5x5 pixel block.
            regionSize = Math.Min(MaxRegionSize, regionSize);

            Point point = source.ClickPointRendering;
            // Picks the pixel containing the click: 10.7 gives Math.Round(10.2) = 10; a point
            // exactly on an edge, such as 11.0, rounds 10.5 to even and gives 10.
            int x = (int)Math.Round(point.X - 0.5);
            int y = (int)Math.Round(point.Y - 0.5);

            lock (RenderLock)
            {
            lock (_hitTestLock)
            {
                // Example: regionSize 2 gives 5 x 5 = 25 heads and 25 * 32 = 800 nodes, i.e. 32
                // fragments of capacity per pixel.
                int xLength = regionSize * 2 + 1;
                int yLength = regionSize * 2 + 1;

                MemoryUtils.Resize(ref _hitTestHeads, xLength * yLength);
                MemoryUtils.Resize(ref _hitTestLists, xLength * yLength * 32);

                DX_Resource.Resize(ref _oitHeadsHitTest, ImmediateContext, Format.R32_UInt, xLength, yLength);
                DX_Resource.Resize(ref _oitListsHitTest, ImmediateContext, xLength * yLength * 32, true);
            }

            using (new SuspendRenderingRegion(this))
            {
                lock (RenderLock)
                {
                    BackBufferPrecise.Value?.ClearUAV_RTV(Vector4.Zero);
                    DepthBufferOIT.Value?.Clear();

                    // Maps RendererID to renderer for this pass only and decides which nodes in
                    // the downloaded lists are accepted.
                    _hitLookup.Clear();

                    // For a left click without transparency only renderers with CanBeClicked are
                    // kept, otherwise all are; decoration and context renderers are always
                    // dropped.
                    RendererBase[] targets = [.. (only ?? GetVisibleItems()).
                        Where(p => !allowTransparency && source.IsLeftMouseButtonClicked ? p.CanBeClicked : true).
                        Where(p => !p.IsDecorationOrContext)];

                    // Descendants are tested too; Distinct keeps each renderer once, so it is
                    // prepared and registered a single time.
                    RendererBase[] selectable =
                        [.. targets.SelectMany(r => r.DescendantsAndSelf).Distinct()];

                    // Any OwnedObject among the selectable renderers turns transparency on even if
                    // the caller passed false.
                    if (selectable.Any(r => r.OwnedObject))
                        allowTransparency = true;

                    // Left, top, right, bottom of the region with right and bottom exclusive:
                    // click pixel (100, 50) with regionSize 2 gives (98, 48, 103, 53).
                    Vector4 viewport = new(x - regionSize, y - regionSize,
                        x + regionSize + 1, y + regionSize + 1);

                    SetPerFrameData(viewport, enableHitTransparency: allowTransparency);
                    Device.IC.SetScissorsRegion(new(x - regionSize, y - regionSize, regionSize * 2 + 1, regionSize * 2 + 1));

                    // Without an explicit list every renderer goes through PrepareForHits, and the
                    // selectable ones get a second call in the next loop.
                    if (only is null)
                    {
                        foreach (RendererBase r in AllRenderers())
                            r.PrepareForHits();
                    }

                    foreach (RendererBase r in selectable)
                    {
                        r.PrepareForHits();
                        _hitLookup.Add(r.RendererID, r);
                    }

                    // Returns without a pass, but buffers were already cleared. The full-window
                    // scissor is restored first.
                    if (selectable.Length == 0)
                    {
                        Device.IC.SetScissorsRegion(new(0, 0, Width, Height));
                        return;
                    }

                    // Only targets get PriorToRendering and RenderComplete here; descendants are
                    // prepared and registered above but not drawn directly by this method.
                    foreach (RendererBase r in targets)
                        r.PriorToRendering();

                    DX_Shader_Standard shader = BasicRenderingShader;

                    using (RTVBinding.Generate<Vector4>(BackBufferPrecise, shader, "0"))
                    using (DSVBinding.Generate<uint>(DepthBufferOIT, shader, "0"))
                    using (CBVBinding.Generate<PerObject>(_perObjectBuffer, shader, nameof(PerObject)))
                    using (CBVBinding.Generate<PerFrame>(_perFrameBuffer, shader, nameof(PerFrame)))
                    using (CBVBinding.Generate<PerMaterial>(_perMaterialBuffer, shader, nameof(PerMaterial)))
                    using (UAVBinding.Generate<DX_Texture2D<uint>>(_oitHeadsHitTest, shader, "headBuffer"))
                    using (UAVBinding.Generate<DX_Buffer_Structured<HitTestListNode>>(_oitListsHitTest, shader, "hitTestFragmentsList"))
                    using (SRVBinding.Generate<DX_Buffer_Structured<Vector4>>(ClippingPlanesBuffer, shader, "ClippingPlanes"))
                    {
                        HitTestMode = true;

                        _oitHeadsHitTest.ClearUAV(new Int4(-1, -1, -1, -1));
                        _oitListsHitTest.StartFromZero();

                        ImmediateContext.SetBlendState(Device.AdditiveOneTarget);
                        // The transparent depth-stencil state is used when transparency is allowed
                        // or forced, otherwise HitTestDSS.
                        ImmediateContext.SetStates(Device.RS_Fill, allowTransparency || ForceDSSTransparency ? Device.DSS4Transparent : HitTestDSS);

                        using (CBVBinding.Generate<PerRun>(_perRun, shader, nameof(PerRun)))
                        {
                            foreach (RendererBase r in targets)
                                r.RenderComplete();
                        }

                        ImmediateContext.SetBlendState(null);
                        HitTestMode = false;
                    }

                    _oitHeadsHitTest.Download(_hitTestHeads);
                    _oitListsHitTest.Download(_hitTestLists);

                    Device.IC.SetScissorsRegion(new(0, 0, Width, Height));
                }
            }

            lock (_hitTestLock)
            {
                RayHit? centerRayHit = default;

                {
                    // Center pixel of the (2r+1)-wide grid, stored row by row: regionSize 2 gives
                    // 2 + 2 * 5 = 12, the middle of 25 heads.
                    uint listID = _hitTestHeads[regionSize + regionSize * (regionSize * 2 + 1)];

                    while (listID != uint.MaxValue)
                    {
                        // Unlike RayHit, an out-of-range index only stops this list walk.
                        if (listID >= _hitTestLists.Length)
                            break;

                        HitTestListNode listItem = _hitTestLists[listID];

                        // Fragments from renderers outside the selectable set are skipped.
                        if (_hitLookup.ContainsKey(listItem.RendererID))
                        {
                            RendererBase r = _hitLookup[listItem.RendererID];

                            float depth = listItem.Depth - r.AppliedBias;
                            // SetMatrixConversion runs before ExtFromScreenToObject is read for
                            // this renderer.
                            r.SetMatrixConversion(0.0f);

                            // Pixel center to normalized device coordinates with y flipped: x =
                            // 399 on an 800-wide view gives 399.5 / 800 * 2 - 1 = -0.00125.
                            Vector3 pointScreenSpace = new((x + 0.5f) / Width * 2.0f - 1.0f,
                                1.0f - (y + 0.5f) / Height * 2.0f, depth);

                            Vector3 pointObjectSpace = Vector4.Transform(new Vector4(pointScreenSpace, 1.0f),
                                r.ExtFromScreenToObject).XYZ();

                            RayHit rayHit = new()
                            {
                                PointScreenSpace = pointScreenSpace,
                                PointObjectSpace = pointObjectSpace,

                                PrimitiveID = listItem.PrimitiveID,
                                RendererID = listItem.RendererID,
                                InstanceID = listItem.InstanceID,

                                NormalObjectSpace = listItem.Normal
                            };

                            r.AddHit(rayHit);

                            // Only renderers that need area tests compete for the center hit; the
                            // smallest depth wins, and its renderer decides whose fragments the
                            // surrounding pixels collect.
                            if (r.NeedsAreaTests)
                            {
                                if (!centerRayHit.HasValue || centerRayHit.Value.PointScreenSpace.Z > depth)
                                    centerRayHit = rayHit;
                            }
                        }

                        listID = listItem.Next;
                    }
                }

                // With no such hit the method returns here, skipping the single-renderer fallback
                // and the HitsArea copy at the end.
                if (!centerRayHit.HasValue)
                    return;

                // Visits every pixel of the grid row by row, skipping the center, which was
                // handled above.
                for (int j = 0; j <= regionSize * 2; j++)
                {
                    for (int i = 0; i <= regionSize * 2; i++)
                    {
                        if (i == regionSize && j == regionSize)
                            continue;

                        RayHit? lastRayHit = default;

                        uint listID = _hitTestHeads[i + j * (regionSize * 2 + 1)];

                        while (listID != uint.MaxValue)
                        {
                            if (listID >= _hitTestLists.Length)
                                break;

                            HitTestListNode listItem = _hitTestLists[listID];

                            // Only fragments of the renderer that owns the center hit count; that
                            // renderer came from _hitLookup, so the indexer below finds it.
                            if (listItem.RendererID == centerRayHit.Value.RendererID)
                            {
                                RendererBase r = _hitLookup[listItem.RendererID];

                                float depth = listItem.Depth - r.AppliedBias;
                                r.SetMatrixConversion(0.0f);

                                // Keeps the nearest fragment per pixel; positions are computed
                                // only when a new nearest one is found.
                                if (!lastRayHit.HasValue || lastRayHit.Value.PointScreenSpace.Z > depth)
                                {
                                    // Same conversion as for the center, shifted by the pixel's
                                    // offset in the grid; i = regionSize is the click column.
                                    Vector3 pointScreenSpace = new((x + i - regionSize + 0.5f) / Width * 2.0f - 1.0f,
                                        1.0f - (y + j - regionSize + 0.5f) / Height * 2.0f, depth);

                                    Vector3 pointObjectSpace = Vector4.Transform(new Vector4(pointScreenSpace, 1.0f),
                                        r.ExtFromScreenToObject).XYZ();

                                    RayHit rayHit = new()
                                    {
                                        PointScreenSpace = pointScreenSpace,
                                        PointObjectSpace = pointObjectSpace,

                                        PrimitiveID = listItem.PrimitiveID,
                                        RendererID = listItem.RendererID,
                                        InstanceID = listItem.InstanceID,

                                        NormalObjectSpace = listItem.Normal
                                    };

                                    lastRayHit = rayHit;
                                }
                            }

                            listID = listItem.Next;
                        }

                        // At most one hit per surrounding pixel goes into MassiveHits.
                        if (lastRayHit.HasValue)
                            _hitLookup[lastRayHit.Value.RendererID].MassiveHits.Add(lastRayHit.Value);
                    }
                }
            }
            }

            // When nothing set a HitTestResult and exactly one renderer was requested, its first
            // hit becomes the result and is linked back to the source.
            if (source.HitTestResult is null && only is not null && only.Length == 1)
            {
                HitTestResult? result = only[0].GetFirstHit();
                if (result is not null)
                {
                    source.HitTestResult = result;
                    result.Source = source;
                }
            }

            // For an area test, the result renderer's MassiveHits are copied into HitsArea as an
            // array.
            if (regionSize > 0)
            {
                if (source.HitTestResult?.Renderer?.MassiveHits is not null)
                    source.HitTestResult.HitsArea = [.. source.HitTestResult.Renderer.MassiveHits];
            }
        }

        public RendererBase[] HitTestOnGPU(Rectangle rect, RendererBase[]? only = null, bool allowTransparency = false)
        {
            if (!CanRender)
                return [];

            // Empty or negative rectangles return no renderers before any GPU work.
            if (rect.Width <= 0 || rect.Height <= 0)
                return [];

            // Unlike the click test, CanBeClicked does not filter here.
            RendererBase[] targets = [.. (only ?? GetVisibleItems()).
                Where(p => !p.IsDecorationOrContext)];

            RendererBase[] selectable =
                [.. targets.SelectMany(r => r.DescendantsAndSelf).Distinct()];

            // Empty only when there are no targets; beyond that, descendants only affect the
            // transparency choice, and the result indexes targets alone.
            if (selectable.Length == 0)
                return [];

            if (selectable.Any(r => r.OwnedObject))
                allowTransparency = true;

            int total = targets.Length;

            lock (RenderLock)
            {
            lock (_hitTestLock)
            {
                // One counter slot per target, on both the CPU and the GPU.
                MemoryUtils.Resize(ref _quadRendererTest, total);
                DX_Resource.Resize(ref _idxQuadRendererTest, ImmediateContext, total, false);
            }

            using (new SuspendRenderingRegion(this))
            {
                lock (RenderLock)
                {
                    // Each target gets SequenceID 0..n-1 in array order, matching its slot in the
                    // counter buffer; the IDs are reset to default after the pass.
                    uint counter = 0;

                    foreach (RendererBase r in targets)
                        r.SequenceID = counter++;

                    BackBufferPrecise.Value?.ClearUAV_RTV(Vector4.Zero);
                    DepthBufferOIT.Value?.Clear();

                    // Right and bottom get +1 and the scissor is Width + 1 wide, so edge pixels
                    // are included: Left 10 and Width 5 give Right 15, covering columns 10 through
                    // 15.
                    Vector4 viewport = new(rect.Left, rect.Top, rect.Right + 1, rect.Bottom + 1);

                    SetPerFrameData(viewport, enableHitTransparency: allowTransparency);
                    Device.IC.SetScissorsRegion(new(rect.Left, rect.Top, rect.Width + 1, rect.Height + 1));

                    foreach (RendererBase r in targets)
                        r.PriorToRendering();

                    DX_Shader_Standard shader = BasicRenderingShader;

                    using (RTVBinding.Generate<Vector4>(BackBufferPrecise, shader, "0"))
                    using (DSVBinding.Generate<uint>(DepthBufferOIT, shader, "0"))
                    using (CBVBinding.Generate<PerObject>(_perObjectBuffer, shader, nameof(PerObject)))
                    using (CBVBinding.Generate<PerFrame>(_perFrameBuffer, shader, nameof(PerFrame)))
                    using (CBVBinding.Generate<PerMaterial>(_perMaterialBuffer, shader, nameof(PerMaterial)))
                    using (UAVBinding.Generate<DX_Buffer_Structured<uint>>(_idxQuadRendererTest, shader, "rendererTestBuffer"))
                    using (SRVBinding.Generate<DX_Buffer_Structured<Vector4>>(ClippingPlanesBuffer, shader, "ClippingPlanes"))
                    {
                        RendererQuadTestMode = true;

                        // All slots start at zero, so a nonzero value after the pass means the
                        // slot was written in this pass.
                        _idxQuadRendererTest.ClearUAV(new Int4(0, 0, 0, 0));

                        ImmediateContext.SetBlendState(Device.AdditiveOneTarget);
                        ImmediateContext.SetStates(Device.RS_Fill, allowTransparency || ForceDSSTransparency ? Device.DSS4Transparent : HitTestDSS);

                        using (CBVBinding.Generate<PerRun>(_perRun, shader, nameof(PerRun)))
                        {
                            foreach (RendererBase r in targets)
                                r.RenderComplete();
                        }

                        ImmediateContext.SetBlendState(null);
                        RendererQuadTestMode = false;
                    }

                    // The counters are downloaded before the scissor is restored and the sequence
                    // IDs are cleared.
                    _idxQuadRendererTest.Download(_quadRendererTest);
                    Device.IC.SetScissorsRegion(new(0, 0, Width, Height));

                    foreach (RendererBase r in targets)
                        r.SequenceID = default;
                }
            }

            lock (_hitTestLock)
            {
                List<RendererBase> rendererTest = [];

                // Slot i corresponds to targets[i] through the SequenceID assigned above.
                for (int i = 0; i < _quadRendererTest.Length; i++)
                {
                    if (_quadRendererTest[i] != 0)
                        rendererTest.Add(targets[i]);
                }

                return [.. rendererTest];
            }
            }
        }
    }
}
