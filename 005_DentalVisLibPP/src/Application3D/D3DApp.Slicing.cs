/*
 * Voxelizes a triangle mesh on the GPU and fills a slicing request with the results the request
 * asked for, such as volume, planes, height map or triangles. Slice checks the request's options,
 * derives the grid size and transforms, and builds carving images from any negative volumes. It
 * can also shift each connected mesh part onto the voxel grid before rasterizing. It then takes
 * one of two GPU paths: per-pixel intersection lists with no flood fill, or slab-by-slab
 * rasterization followed by flood-fill cluster stages. Both paths run while rendering is suspended
 * and RenderLock is held, and then hand the buffers to ExtractData.
 */
using Dental.Utils.Graphics;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers.Primitive;
using System;
using System.Linq;
using System.Numerics;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP.Renderers;
using Vortice.DXGI;
using Vortice.Mathematics;
using Viewport = Vortice.Mathematics.Viewport;

namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        /// <summary>
        /// Returns null when there is no geometry, when no output is requested, when the geometry
        /// is too complex, or when any GPU step throws. Otherwise it returns the same request
        /// object after Finalize and ExtractData have filled it and its buffers have been deleted.
        /// </summary>
        public SlicingRequest Slice(SlicingRequest req)
        {
            // Vertices are copied into a new SlicingVertex array, so snapping below changes only
            // this copy and never req.Vertices.
            var vertices = req.Vertices?.Select(p => new SlicingVertex(p)).ToArray();
            var indices = req.Indices;
            // Empty or null geometry yields null before any validation or GPU allocation takes
            // place.
            if (vertices == null || vertices.Length == 0) { return null; }
            if (indices == null || indices.Length == 0) { return null; }

            // Morphology kernels count as used if either the before-filling or the after-filling
            // list has entries, and several of the checks below depend on this.
            var any_mks = req.MorphologyKernelsAfterFilling.Any() || req.MorphologyKernelsBeforeFilling.Any();
            // Each incompatible combination throws before any GPU resource is created, so a bad
            // request leaves no device state behind.
            if (any_mks && req.AA != Int3.One) { throw new Exception("Anti-aliasing and morphological kernel application are incompatible options!"); }
            if (any_mks && req.Unslab) { throw new Exception("Correct results cannot be achieved due to usage of slabs and morphological kernel application!"); }
            if (req.MorphologyKernelsBeforeFilling.Any() && req.NoFloodFill) { throw new Exception("Correct results cannot be achieved due to usage of NoFloodFill mode and morphological kernel application!"); }
            if (req.StoreHeightMap && req.AA != Int3.One) { throw new Exception("Anti-aliasing and height map computation are incompatible options!"); }
            if (req.StoreVolume && req.NoFloodFill) { throw new Exception("Correct results cannot be achieved due to usage of no flood filling algorithm!"); }
            if (req.ComputeVolume && req.NoFloodFill) { throw new Exception("Correct results cannot be achieved due to usage of no flood filling algorithm!"); }
            // This check comes after the validation checks, so a request that is both invalid and
            // empty still throws rather than returning null.
            if (!req.StoreVolume && !req.ComputeVolume && !req.StorePlanes && !req.StoreHeightMap && !req.StoreTriangles) { return null; }
            RunningLog.Instance.WriteLine($"Operation with {MemoryUtils.FormatMemorySize(Device.MaxM)} of VRAM and {req.AA.X}x{req.AA.Y}x{req.AA.Z} anti-aliasing coefficients and {nameof(req.NoFloodFill)}='{req.NoFloodFill}'");

            Decimal3? reqHalfD = req.RequestedHalfD;
            var finalResolution = req.GetRequestedResolution();
            var halfD = GetHalfDFromResolution(finalResolution);
            // The three matrices go to req.Finalize together. X2W is only passed on there, while
            // XYZ2IJK feeds the mirrored grid transforms used later.
            var (X2W, XYZ2IJK, XYZ2ResolutionOrigin) = GetTransformationMatrix(vertices, halfD, reqHalfD, req);
            // Sets the Z depth of one slab in voxels, rounded up to a multiple of the Z
            // anti-aliasing factor. For example, Z=500 with 2 slabs gives 250, and AA.Z=4 rounds
            // that up to 252.
            var spanZ = MemoryUtils.DivideUp(finalResolution.Z, req.GetSlabs());
            spanZ = MemoryUtils.RoundUp(spanZ, req.AA.Z);
            // Gives the number of 32-bit words per pixel column, with 4 spare bits added before
            // dividing. Continuing the example, (252+4)/32 gives 8 words, so each column holds 256
            // bits.
            int d = MemoryUtils.DivideUp(spanZ + 4, 32);
            // Grid extents are twice the half dimensions, so they are always even.
            var sw = halfD.X * 2;
            var sh = halfD.Y * 2;
            var sd = halfD.Z * 2;

            // The grid size is handed on as (sw, sh, d), with Z in words rather than voxels,
            // alongside the transforms. The later code reads req.Results.XYZ2IJK and
            // XYZ2IJK_Mirrored, so this call must come first.
            req.Finalize(X2W, XYZ2IJK, XYZ2ResolutionOrigin, new Int3(sw, sh, d * 1));
            var ff = FloodFillShader;
            var graphicsDevice = Device;
            var context = ImmediateContext;

            // Buffers are created for each non-null instance and additional renderer up front, and
            // req.DeleteBuffers releases them at the end.
            foreach (var instance in req.Instances) { if (instance != null) { req.GetBuffers(instance, context); } }
            foreach (var renderer in req.AdditionalRenderers) { if (renderer != null) { req.GetBuffers(renderer, context); } }
            // Each negative volume is drawn into an 8-bit top-view texture, and the images are
            // merged into one imprint.
            if (req.NegativeVolumes.Any())
            {
                //Preparatory phase 1: building all negative volume depth buffers
                using (var ngtTopW = new DX_Texture2D<byte>(context, Format.R8_UInt, sw, sh, false))
                using (var carving = new DX_Buffer_Constant<GPUCarvingArgs>(context))
                {
                    // With System.Numerics row vectors, the request's scaling applies before
                    // XYZ2IJK. The inverse is also sent, so the shader can map in both directions.
                    var XYZ2IJK_Mirrored = Matrix4x4.CreateScale(req.Scaling3) * req.Results.XYZ2IJK;
                    var IJK2XYZ_Mirrored = XYZ2IJK_Mirrored.InvertM();
                    SoftwareImage1 negBuffer = null;
                    // One texture and one constant buffer serve every negative volume, and the
                    // bindings are recreated inside the loop for each one.
                    foreach (var negative in req.NegativeVolumes)
                    {
                        using var negT = UAVBinding.Generate(ngtTopW, ff, "negativeTopW");
                        using var glb = CBVBinding.Generate(carving, ff, "carving");
                        // The item count goes in the W slot of the first vector. Matrices are
                        // transposed because System.Numerics stores them row-major, while HLSL
                        // constant buffers default to column-major.
                        carving.Item = new GPUCarvingArgs(new(sw, sh, 0, negative.GetNumberOfItems()), Matrix4x4.Transpose(XYZ2IJK_Mirrored), Matrix4x4.Transpose(IJK2XYZ_Mirrored));
                        negative.Execute(FloodFillShader, context, carving);
                        var sgl = new SoftwareImage1(null, sw, sh, false);
                        ngtTopW.Download(sgl.Data);
                        // The first image is kept as it is, and each later image is merged into it
                        // with a per-pixel maximum. With two volumes marking a pixel 3 and 5, the
                        // imprint holds 5.
                        if (negBuffer == null) { negBuffer = sgl; }
                        else { negBuffer.Max(sgl); }
                    }
                    req.NegativeImprint = negBuffer;
                }
            }

            // The resolved transformation is computed once here and passed to every ExtractData
            // call on both GPU paths.
            var X2W_Resolved = req.GetTransformation2Resolved();

            // Snapping runs only without anti-aliasing. It moves each connected part rigidly, so
            // that its minimum corner falls on a whole grid coordinate.
            if (req.AA == Int3.One && req.Snap)
            {
                //Snapping every connected part of the mesh to the voxel grid
                var vertexCount = vertices.Length;
                var indexCount = indices.Length;
                var components = 0;
                // indexCount serves as the "no component yet" marker. It can never be a real
                // component id, because there are at most indexCount/3 components.
                var componentOf = new int[vertexCount];
                for (int v = 0; v < componentOf.Length; v++) { componentOf[v] = indexCount; }
                // Union-find parent array, where each id starts as its own root. The extra slot at
                // indexCount lets the marker be used as an index without going out of range.
                var parents = new int[indexCount + 1];
                for (int n = 0; n < parents.Length; n++) { parents[n] = n; }
                // Triangles are read as index triples. A triangle that touches any labelled vertex
                // joins that label's set, and one whose vertices are all unlabelled starts a new
                // component.
                for (int t = 0; t < indexCount; t += 3)
                {
                    var i0 = indices[t];
                    var i1 = indices[t + 1];
                    var i2 = indices[t + 2];
                    var c0 = componentOf[i0];
                    var c1 = componentOf[i1];
                    var c2 = componentOf[i2];
                    var cMin = Math.Min(c0, Math.Min(c1, c2));
                    // All three vertices are unlabelled only when the smallest of the three ids is
                    // the marker.
                    if (cMin == indexCount)
                    {
                        var newComponent = components++;
                        componentOf[i0] = componentOf[i1] = componentOf[i2] = newComponent;
                    }
                    else
                    {
                        // The root of each id seen on this triangle is linked to the root of the
                        // smallest id, which merges components that meet at this triangle.
                        var rMin = FindComponentRoot(parents, cMin);
                        // Unlabelled vertices have no root to look up, so the write goes to the
                        // marker slot instead. Labelled vertices have their current root pointed
                        // at rMin. For example, ids 2 and 5 on one triangle, with roots 0 and 5,
                        // become one set rooted at 0.
                        parents[c0 == indexCount ? c0 : FindComponentRoot(parents, c0)] = rMin;
                        parents[c1 == indexCount ? c1 : FindComponentRoot(parents, c1)] = rMin;
                        parents[c2 == indexCount ? c2 : FindComponentRoot(parents, c2)] = rMin;
                        // Vertices take the smallest id rather than the root. The root is resolved
                        // for every vertex once the loop ends.
                        componentOf[i0] = componentOf[i1] = componentOf[i2] = cMin;
                    }
                }
                // Each component id is resolved to its final root by walking up the parent chain.
                // Later ids may read parents already updated by this loop.
                for (int cmp = 0; cmp < components; cmp++)
                {
                    var root = parents[cmp];
                    while (root != parents[root]) { root = parents[root]; }
                    parents[cmp] = root;
                }
                // After this step, every vertex used by a triangle holds the root id of its
                // connected part.
                for (int v = 0; v < vertexCount; v++) { componentOf[v] = parents[componentOf[v]]; }

                // Maps mesh coordinates into the voxel grid, including the Z extent of d*32 bits,
                // so that floor() gives the lower grid cell.
                var XYZ2Grid = req.Results.XYZ2IJK_Mirrored * GetMatrixC(sw, sh, sd, d * 32);
                var Grid2XYZ = XYZ2Grid.InvertM();
                var snapped = new bool[components];
                // Components are visited through the index list, so only parts that own triangles
                // are snapped, and the snapped array makes each one run only once.
                foreach (var index in indices)
                {
                    var component = componentOf[index];
                    if (snapped[component]) { continue; }
                    snapped[component] = true;
                    // The minimum corner is found by a full scan of all vertices for each
                    // component, which costs the vertex count times the component count.
                    var minCorner = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                    for (int v = 0; v < vertexCount; v++)
                    {
                        if (componentOf[v] != component) { continue; }
                        minCorner.X = Math.Min(minCorner.X, vertices[v].Position.X);
                        minCorner.Y = Math.Min(minCorner.Y, vertices[v].Position.Y);
                        minCorner.Z = Math.Min(minCorner.Z, vertices[v].Position.Z);
                    }
                    var gridCorner = Vector3.Transform(minCorner, XYZ2Grid);
                    var flooredCorner = new Vector3(MathF.Floor(gridCorner.X), MathF.Floor(gridCorner.Y), MathF.Floor(gridCorner.Z));
                    // The fractional grid offset is turned back into a mesh-space direction.
                    // TransformNormal ignores translation, so only the difference is mapped. For
                    // example, a corner at grid X 12.3 gives 0.3 cells, and subtracting its
                    // mesh-space length moves the corner to 12.0.
                    var shift = Vector3.TransformNormal(gridCorner - flooredCorner, Grid2XYZ);
                    // W is 0, so subtracting the offset leaves the fourth component of each
                    // position unchanged.
                    var offset = new Vector4(shift.X, shift.Y, shift.Z, 0f);
                    for (int v = 0; v < vertexCount; v++)
                    {
                        if (componentOf[v] == component) { vertices[v] = new SlicingVertex(vertices[v].Position - offset); }
                    }
                }
            }

            // Scene rendering is suspended, and RenderLock keeps other users off the shared device
            // context while slicing changes its states, viewport and bindings.
            using (new SuspendRenderingRegion(this))
            {
                lock (RenderLock)
                {
                    InternalSlicingParameters slicingParameters = null;
                    try
                    {
                        if (req.NoFloodFill)
                        //Special variant: no flood filling algorithm used
                        {
                            //Preparatory phase 1: passing the rasterized data to DirectX
                            using var rastDataR = new DX_Buffer_Raw<uint>(context, sw * sh * d);
                            //Preparatory phase 2: initializing buffers for the compute shader
                            using var DM = new DX_Texture2D_DS<float>(context, Format.D32_Float, sw, sh, 1);
                            using var RT = new DX_Texture2D_RT<uint>(context, Format.R8G8B8A8_UInt, sw, sh, 1);
                            using var slicingArgs = new DX_Buffer_Constant<GPUSlicingArgs>(context);
                            using var vtx = new DX_Buffer_Vertex<SlicingVertex>(context, vertices);
                            using var idx = new DX_Buffer_Index(context, indices);
                            using var ffArgs = new DX_Buffer_Constant<GPUFloodFillingArgs>(context);
                            // One uint count per pixel, plus one spare entry, is allocated.
                            var buffSize = sw * sh + 1;
                            using var countBuffer = new DX_Buffer_Structured<uint>(context, buffSize, false);
                            var globList = new Int4(sw, sh, sd, 0);
                            // Element strides for X, Y and Z in a raster of sw by sh by d words.
                            // Multiplying by 4 gives byte strides for the raw uint buffer, and its
                            // W slot carries the request's encoded aspect ratio.
                            var rwb2sc = new Int4(1, sw, sw * sh, 0);
                            var rwb2db = rwb2sc.Mul(4);
                            rwb2db = new Int4(rwb2db.X, rwb2db.Y, rwb2db.Z, req.EncodedAspectRatio);
                            slicingParameters = new InternalSlicingParameters(globList, rwb2sc, rwb2db, d, req, rastDataR, null, null, null, DM, RT, slicingArgs, vtx, idx, spanZ, ffArgs, finalResolution);
                            //Phase 2: initializing an UAV and drawing to the texture
                            var slicingShader = SlicingShader;
                            // maxClusters ends up as the largest number of intersections at any
                            // single pixel, and it sets how many FF_Stage8 passes run.
                            uint maxClusters = 0;
                            DX_Buffer_Structured<uint> octreeBuffer = null;
                            try
                            {
                                uint[] cnt;
                                {
                                    using var dm = DSVBinding.Generate(slicingParameters.DM, slicingShader, "0");
                                    using var rt = RTVBinding.Generate(slicingParameters.RT, slicingShader, "0");
                                    using var cb = UAVBinding.Generate(countBuffer, slicingShader, "countBufferCPU");
                                    // With the depth test set to always and additive blending,
                                    // every surface crossing adds to its pixel's count in the
                                    // first draw, and none is hidden by depth.
                                    graphicsDevice.SetViewSizes(new Int3(sw, sh, 0));
                                    var SpanZW = GetMatrixX(sw, sh, sd);
                                    context.SetStates(graphicsDevice.RS_Fill, graphicsDevice.DSS4Always);
                                    context.SetBlendState(graphicsDevice.AdditiveOneTarget);
                                    context.SetScissorsRegion(new(0, 0, sw, sh));
                                    slicingParameters.DM.Clear(1.0f, 0);
                                    slicingParameters.RT.ClearUAV_RTV(new Vector4(0, 0, 0, 0));
                                    countBuffer.ClearUAV(new());
                                    // The grid matrix is mirrored XYZ2IJK followed by GetMatrixX
                                    // for this grid. It is transposed for HLSL in the same way as
                                    // the carving arguments.
                                    slicingParameters.SlicingArgs.Item = new GPUSlicingArgs(
                                        Matrix4x4.Transpose(slicingParameters.SlicingRequest.Results.XYZ2IJK_Mirrored * SpanZW),
                                        new Vector4(sw, sh, sd, 0),
                                        slicingParameters.StrideM4,
                                        slicingParameters.Stride);
                                    using var sa = CBVBinding.Generate(slicingParameters.SlicingArgs, slicingShader, "PerFrame");
                                    Draw(slicingParameters, "SliceMesh", "SliceInstancedMesh", "ChSliceMesh", "ChSliceMeshI");
                                    // Reads back the per-pixel counts from the first
                                    // ("ChSliceMeshI") draw.
                                    cnt = new uint[countBuffer.Count];
                                    countBuffer.Download(cnt);
                                    long mms = 0;
                                    // Turns the counts into an exclusive prefix sum, which gives
                                    // each pixel its start offset in the intersection buffer. For
                                    // example, counts 2, 0, 3 become offsets 0, 2, 2 with a total
                                    // of 5 and maxClusters of 3.
                                    for (int i = 0; i < cnt.Length; i++)
                                    {
                                        var ct = cnt[i];
                                        maxClusters = Math.Max(maxClusters, ct);
                                        cnt[i] = (uint)mms;
                                        mms += ct;
                                    }
                                    countBuffer.Upload(cnt);
                                    // A total that does not fit in an int makes the casts
                                    // disagree, and the method logs and returns null. The finally
                                    // block still restores device state.
                                    int total = (int)mms;
                                    if (total != mms)
                                    {
                                        RunningLog.Instance.WriteLine("The input geometry has excessive complexity.");
                                        return null;
                                    }
                                    // The buffer is sized to the exact total from the prefix sum.
                                    // The second ("ChSliceMeshII") draw then writes each pixel's
                                    // intersections starting at its offset.
                                    octreeBuffer = new DX_Buffer_Structured<uint>(context, total, false);
                                    using var ab = UAVBinding.Generate(octreeBuffer, slicingShader, "intersectionBufferCPU");
                                    Draw(slicingParameters, "SliceMesh", "SliceInstancedMesh", "ChSliceMesh", "ChSliceMeshII");
                                    slicingShader.Sync(true);
                                }
                                {
                                    using var glb = CBVBinding.Generate(ffArgs, ff, "globals");
                                    using var ab2 = UAVBinding.Generate(countBuffer, ff, "countBuffer");
                                    using var abO = UAVBinding.Generate(octreeBuffer, ff, "intersectionBuffer");
                                    // The prefix offsets are uploaded again just before the
                                    // flood-fill stages bind countBuffer, so they read the offsets
                                    // computed on the CPU.
                                    countBuffer.Upload(cnt);
                                    ffArgs.Item = new GPUFloodFillingArgs(slicingParameters.RawSizes, slicingParameters.Stride, new Int4(0, 2, 0, 0), new(0, 0, 0, d), Int4.Zero, slicingParameters.StrideM4);
                                    // FF_Stage8 runs maxClusters-1 times, so a grid with at most
                                    // one intersection per pixel skips it and goes straight to
                                    // FF_Stage9.
                                    for (uint s = 1; s < maxClusters; s++)
                                    {
                                        ff.Invoke2D("FF_Stage8", sw, sh, 32, 32);
                                    }
                                    ff.Invoke2D("FF_Stage9", sw, sh, 32, 32);
                                    ff.Sync(true);
                                }
                                // The two buffers are attached only for the ExtractData call and
                                // detached afterwards, because countBuffer is disposed by its
                                // using declaration and octreeBuffer by the finally below.
                                slicingParameters.NoFF_CountBuffer = countBuffer;
                                slicingParameters.NoFF_IntersectionBuffer = octreeBuffer;
                                ExtractData(slicingParameters, null, null, null, X2W_Resolved);
                                slicingParameters.NoFF_CountBuffer = null;
                                slicingParameters.NoFF_IntersectionBuffer = null;
                            }
                            finally { octreeBuffer?.Dispose(); }
                        }
                        else
                        {
                            //Preparatory phase 1: passing the rasterized data to DirectX and allocating a removal buffer
                            var maxSize0 = Math.Max(sw, Math.Max(sh, d * 32));
                            // RastData1 and both last-map textures exist only when morphology
                            // kernels are used. Otherwise they are null, and the using
                            // declarations accept that.
                            using var RastData0 = new DX_Buffer_Raw<uint>(context, sw * sh * d);
                            using var RastData1 = any_mks ? new DX_Buffer_Raw<uint>(context, sw * sh * d) : null;
                            //Map pointers are initially uninitialized, so no GPU clear call is needed, which provides a better performance
                            using var lastMapW = any_mks ? new DX_Texture2D_GPU<Int2>(context, Format.R32G32_UInt, sw, sh) : null;
                            using var lastMapR = any_mks ? new DX_Texture2D_GPU<Int2>(context, Format.R32G32_UInt, sw, sh) : null;

                            //Preparatory phase 2: initializing buffers for the compute shader
                            using var DM = new DX_Texture2D_DS<float>(context, Format.D32_Float, maxSize0, maxSize0, 1);
                            // The depth and render targets are square, with the side set to the
                            // largest of sw, sh and d*32. In the other branch they are only sw by
                            // sh.
                            using var RT = new DX_Texture2D_RT<uint>(context, Format.R8G8B8A8_UInt, maxSize0, maxSize0, 1);
                            using var slicingArgs = new DX_Buffer_Constant<GPUSlicingArgs>(context);
                            using var vtx = new DX_Buffer_Vertex<SlicingVertex>(context, vertices);
                            using var idx = new DX_Buffer_Index(context, indices);
                            using var ffArgs = new DX_Buffer_Constant<GPUFloodFillingArgs>(context);
                            var globList = new Int4(sw, sh, sd, 0);
                            var rwb2sc = new Int4(1, sw, sw * sh, 0);
                            var rwb2db = rwb2sc.Mul(4);
                            rwb2db = new Int4(rwb2db.X, rwb2db.Y, rwb2db.Z, req.EncodedAspectRatio);
                            const int select_matchM_Size = 32;
                            // The select buffers hold one int per pixel, rounded up to a multiple
                            // of 32. For example, 100 by 50 pixels gives 5000, which rounds to
                            // 5024.
                            var sp_matchM_Size = MemoryUtils.RoundUp(sw * sh, select_matchM_Size);
                            slicingParameters = new InternalSlicingParameters(globList, rwb2sc, rwb2db, d, req, RastData0, RastData1, lastMapW, lastMapR, DM, RT, slicingArgs, vtx, idx, spanZ, ffArgs, finalResolution);
                            {
                                // A single counter collects the number of clusters found across
                                // all slabs by FF_Stage1.
                                using var clusterCountW = new DX_Buffer_Structured<int>(context, 1, false);
                                using var selectBufferW = new DX_Buffer_Raw_GPU<int>(context, sp_matchM_Size);
                                using var selectBufferR = new DX_Buffer_Raw_GPU<int>(context, sp_matchM_Size);
                                // The two select buffers swap roles after each slab, so FF_Stage1
                                // reads the map written for the previous slab and writes a new
                                // one. firstSel stays true only if slab 0 had no hits.
                                var FF_UseSelectA = false;
                                var firstSel = true;
                                for (int k = 0; k < slicingParameters.GetActualSlabs(); k++)
                                {
                                    var hasHits = Rasterize(k, true, false, slicingParameters);
                                    // The first slab with no hits ends the pass. The slab count is
                                    // cut to include this slab, and the following slabs are
                                    // treated as background.
                                    if (hasHits == false) { slicingParameters.SetActualSlabs(k + 1); ff.ExtContext.Sync(true); break; /*all other slabs are background*/ }
                                
                                    //Phase 5: computing postfix counts
                                    var range = ComputeSlabRange(k, slicingParameters);
                                    // The counter and both select buffers are cleared only before
                                    // slab 0, so their contents carry over between slabs.
                                    if (k == 0) { firstSel = false; clusterCountW.ClearUAV(); selectBufferW.ClearUAV(); selectBufferR.ClearUAV(); }

                                    // The slab index goes in the first field and the slab's range
                                    // in the fifth, and the other fields match the no-flood-fill
                                    // branch.
                                    ffArgs.Item = new GPUFloodFillingArgs(slicingParameters.RawSizes, slicingParameters.Stride, new Int4(k, 2, 0, 0), new(0, 0, 0, d), range, slicingParameters.StrideM4);

                                    using (var cb = CBVBinding.Generate(ffArgs, ff, "globals"))
                                    using (var cb2r = UAVBinding.Generate(FF_UseSelectA ? selectBufferW : selectBufferR, ff, "lastMapXW"))
                                    using (var clb2w = UAVBinding.Generate(clusterCountW, ff, "countBuffer"))
                                    using (var ab2r = SRVBinding.Generate(RastData0, ff, "rasterBufferR"))
                                    using (var ab2w = SRVBinding.Generate(FF_UseSelectA ? selectBufferR : selectBufferW, ff, "lastMapXR"))
                                        ff.Invoke2D("FF_Stage1", sw, sh, 32, 32);
                                    // Flips which select buffer is written next. The Sync that
                                    // follows waits for the stage to finish before the next slab
                                    // is rasterized.
                                    FF_UseSelectA = !FF_UseSelectA;
                                    ff.ExtContext.Sync(true);
                                }
                                // If slab 0 had no hits, the counter was never cleared or written,
                                // so the cluster count is set to zero instead of being read back.
                                if (firstSel) { slicingParameters.Clusters = 0; }
                                else
                                {
                                    int[] clusterCount = new int[1];
                                    clusterCountW.Download(clusterCount);
                                    slicingParameters.Clusters = clusterCount[0];
                                }
                            }

                            // Clusters are labelled and linked only when the first pass found at
                            // least one. Otherwise extraction runs without cluster buffers.
                            if (slicingParameters.Clusters > 0)
                            {
                                const int cluster_matchM_Size = 16;
                                // The cluster buffers are rounded up to a multiple of 16 entries.
                                // For example, 37 clusters gives 48.
                                var cl_matchM_Size = MemoryUtils.RoundUp(slicingParameters.Clusters, cluster_matchM_Size);
                                using (var clusterBufferW = new DX_Buffer_Raw_GPU<Int3>(context, cl_matchM_Size))
                                using (var clusterMapW = new DX_Texture2D_GPU<int>(context, Format.R32_UInt, sw, sh))
                                using (var matchBuffer = new DX_Buffer_Structured_GPU<int>(context, cl_matchM_Size, false))
                                {
                                    using (var clusterCountW2 = new DX_Buffer_Structured<int>(context, 1, false))
                                    using (var selectBufferW2 = new DX_Buffer_Structured_GPU<Int4>(context, sw * sh, false))
                                    using (var selectBufferR2 = new DX_Buffer_Structured_GPU<Int4>(context, sw * sh, false))
                                    {
                                        // A second pass over the same slabs uses its own Int4
                                        // select buffers and the same ping-pong pattern as
                                        // FF_Stage1.
                                        var FF_UseSelectB = false;
                                        for (int k = 0; k < slicingParameters.GetActualSlabs(); k++)
                                        {
                                            var range = ComputeSlabRange(k, slicingParameters);
                                            // With Unslab set, each slab is rasterized again here.
                                            // Otherwise FF_Stage2_A reads RastData0 as the first
                                            // pass left it.
                                            if (req.Unslab) { Rasterize(k, true, false, slicingParameters); }

                                            // Everything is cleared once at slab 0, and then state
                                            // builds up across the slabs as in the first pass.
                                            if (k == 0) { clusterCountW2.ClearUAV(); clusterMapW.ClearUAV(); selectBufferW2.ClearUAV(); selectBufferR2.ClearUAV(); }
                                            ffArgs.Item = new GPUFloodFillingArgs(slicingParameters.RawSizes, slicingParameters.Stride, new Int4(k, 2, 0, 0), new(0, 0, 0, d), range, slicingParameters.StrideM4);

                                            using (var clb2w = UAVBinding.Generate(clusterCountW2, ff, "countBuffer"))
                                            using (var cbfw = UAVBinding.Generate(clusterBufferW, ff, "clusterBufferW"))
                                            using (var cmcw = UAVBinding.Generate(clusterMapW, ff, "clusterMapW"))
                                            using (var mbw = UAVBinding.Generate(matchBuffer, ff, "matchBuffer"))
                                            using (var cb2r = UAVBinding.Generate(FF_UseSelectB ? selectBufferW2 : selectBufferR2, ff, "lastMapW"))
                                            using (var ab2r = SRVBinding.Generate(RastData0, ff, "rasterBufferR"))
                                            using (var ab2w = SRVBinding.Generate(FF_UseSelectB ? selectBufferR2 : selectBufferW2, ff, "lastMapR"))
                                            using (var cb = CBVBinding.Generate(ffArgs, ff, "globals"))
                                                ff.Invoke2D("FF_Stage2_A", sw, sh, 32, 32);
                                            FF_UseSelectB = !FF_UseSelectB;
                                            ff.ExtContext.Sync(true);
                                        }
                                        // After the last swap, lastMapR is bound to the buffer
                                        // written by the final FF_Stage2_A. FF_Stage2_B is the
                                        // only stage here that writes RastData0 through a UAV.
                                        using (var ab2w = UAVBinding.Generate(RastData0, ff, "rasterBufferW"))
                                        using (var clb2w = UAVBinding.Generate(clusterCountW2, ff, "countBuffer"))
                                        using (var cbfw = UAVBinding.Generate(clusterBufferW, ff, "clusterBufferW"))
                                        using (var cmcw = UAVBinding.Generate(clusterMapW, ff, "clusterMapW"))
                                        using (var mbw = UAVBinding.Generate(matchBuffer, ff, "matchBuffer"))
                                        using (var ab2rz = SRVBinding.Generate(FF_UseSelectB ? selectBufferR2 : selectBufferW2, ff, "lastMapR"))
                                        using (var cb = CBVBinding.Generate(ffArgs, ff, "globals"))
                                            ff.Invoke2D("FF_Stage2_B", sw, sh, 32, 32);
                                        // The second-pass counter is only logged next to the
                                        // first-pass cluster count, and a mismatch does not change
                                        // the flow.
                                        int[] checkCount = new int[1];
                                        clusterCountW2.Download(checkCount);
                                        RunningLog.Instance.WriteLine("Check {0}=={1}", slicingParameters.Clusters, checkCount[0]);
                                    }
                                    //Assign a linked list to every cluster
                                    using (var dstBufferW = new DX_Buffer_Structured_GPU<int>(context, cl_matchM_Size, false))
                                    using (var selectBufferW3 = new DX_Buffer_Structured_GPU<int>(context, 1, false))
                                    {
                                        // Both output buffers are zeroed before FF_Stage3_E and
                                        // FF_Stage3_F write them.
                                        dstBufferW.ClearUAV();
                                        selectBufferW3.ClearUAV();
                                        using (var cb = CBVBinding.Generate(ffArgs, ff, "globals"))
                                        using (var cb2r = UAVBinding.Generate(matchBuffer, ff, "matchBuffer"))
                                        using (var cbfw = SRVBinding.Generate(clusterBufferW, ff, "clusterBufferR"))
                                        using (var cmcw = SRVBinding.Generate(clusterMapW, ff, "clusterMapR"))
                                        {
                                            // Stages A to E run one thread per cluster in groups
                                            // of 1024, in this order. dstBufferW is bound only
                                            // from stage E onward.
                                            ff.Invoke1D("FF_Stage3_A", slicingParameters.Clusters, 1024);
                                            ff.Invoke1D("FF_Stage3_B", slicingParameters.Clusters, 1024);
                                            ff.Invoke1D("FF_Stage3_C", slicingParameters.Clusters, 1024);
                                            ff.Invoke1D("FF_Stage3_D", slicingParameters.Clusters, 1024);
                                            using var cb4r = UAVBinding.Generate(dstBufferW, ff, "dstBufferW");
                                            ff.Invoke1D("FF_Stage3_E", slicingParameters.Clusters, 1024);
                                            using var cb3r = UAVBinding.Generate(selectBufferW3, ff, "selectBufferW");
                                            // FF_Stage3_F runs as a single thread with
                                            // selectBufferW3 bound.
                                            ff.Invoke1D("FF_Stage3_F", 1, 1);
                                        }
                                        // The cluster data, the per-cluster destination buffer and
                                        // the selection buffer go to extraction together with the
                                        // raster data held in slicingParameters.
                                        ExtractData(slicingParameters, clusterBufferW, dstBufferW, selectBufferW3, X2W_Resolved);
                                    }
                                }
                            }
                            //Phase 6: draw short meshes
                            else { ExtractData(slicingParameters, null, null, null, X2W_Resolved); }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any failure inside the GPU work is logged, and StopAndTerminate is
                        // called. The method then returns null, and the finally block still runs.
                        RunningLog.Instance.LogException(exc);
                        StopAndTerminate();
                        return null;
                    }
                    finally
                    {
                        // The viewport, states, blend and scissors are reset to the panel's own
                        // Width and Height, on success, on failure, or when the complexity check
                        // returns early.
                        graphicsDevice.Viewport = new Viewport(0, 0, Width, Height);
                        context.SetStates(null, null);
                        context.SetBlendState(null);
                        context.SetScissorsRegion(new(0, 0, Width, Height));

                        // The progress reporter is disposed through null-conditional access,
                        // because slicingParameters stays null if the exception came before it was
                        // built.
                        slicingParameters?.ProgressReporter?.Dispose();
                    }
                }
            }
            // Request buffers created by GetBuffers are released only on this successful path, and
            // the request itself is returned as the result.
            req.DeleteBuffers();
            return req;
        }

        /// <summary>
        /// Follows parent links until it reaches an id that is its own parent. It does not compress
        /// the path, so each call walks the whole chain, and it returns c unchanged when c is
        /// already a root.
        /// </summary>
        private static int FindComponentRoot(int[] parents, int c)
        {
            while (c != parents[c]) { c = parents[c]; }
            return c;
        }
    }
}
