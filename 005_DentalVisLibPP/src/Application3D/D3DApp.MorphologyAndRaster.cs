/*
 * Slices meshes into a voxel raster on the GPU and reshapes that raster with ellipsoidal
 * morphology kernels. Rasterize handles one slab at a time. Its mesh path draws the main mesh, the
 * additional renderers and the instanced renderers through SlicingShader into a square target. It
 * then reads back a one-int counter and runs each configured kernel through ApplyMorphologyKernel.
 * An optional thickening pass writes markers with a compute stage. All work shares the buffers
 * held in InternalSlicingParameters, with Sync calls placed between dispatches whose results are
 * used afterwards. A separate group of methods sets or clears a screen-space translation or
 * rotation arrow under _ssLock and requests a redraw.
 */
using System.Drawing;
using System.Numerics;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Windows.Foundation;
using Windows.Storage;
using Vortice.Direct2D1;
using Vortice.Mathematics;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._3D;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX._2D;
using Dental.Utils.Graphics;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Renderers;
using Dental.Utils.Core;

namespace Dental.VisLibPP.Application3D
{
    public enum EAxesView
    {
        IJK,
        XYZ
    }

    /// <summary>
    /// Same choices as EAxesCoordinates plus ImageFrame.
    /// </summary>
    public enum EIntegratedAxesCoordinates
    {
        Active,
        Patient,
        World,
        ImageFrame
    }

    public enum EAxesCoordinates
    {
        Active,
        Patient,
        World,
    }

    /// <summary>
    /// ApplyMorphologyKernel encodes ToBackground as 1, ToForeground (and its alias dilated) as 2,
    /// and every other value, including Nothing and volumeKeeping, as 0.
    /// </summary>
    public enum EMorphologyResult
    {
        Nothing,
        ToBackground,
        ToForeground,
        /// <summary>
        /// Alias with the same numeric value as ToForeground, so any switch arm matching
        /// ToForeground matches it too.
        /// </summary>
        dilated = ToForeground,
        volumeKeeping,
    }

    public partial class MorphologyKernel
    {
        /// <summary>
        /// Leaves RadiusInMMs at zero, which ApplyMorphologyKernel rejects as smaller than one
        /// voxel unless the field is set afterwards.
        /// </summary>
        public MorphologyKernel()
        {
        }

        /// <summary>
        /// A dilation by the radius: voxels with foreground within the radius become foreground.
        /// </summary>
        public MorphologyKernel(decimal radiusInMMs)
        {
            RadiusInMMs = radiusInMMs;
            HasForeground = EMorphologyResult.ToForeground;
        }

        /// <summary>
        /// Converted per axis to whole voxels as radius*1000/voxel size in micrometres, truncated;
        /// e.g. 0.25 mm with 100 µm voxels gives 2.
        /// </summary>
        public decimal RadiusInMMs;
        /// <summary>
        /// Each of the four outcome fields fills two bits of the shader argument word: NoForeground
        /// in bits 6-7, then HasForeground, NoBackground, and HasBackground in bits 0-1.
        /// </summary>
        public EMorphologyResult NoForeground;
        public EMorphologyResult HasForeground;
        public EMorphologyResult NoBackground;
        public EMorphologyResult HasBackground;
    }

    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        /// <summary>
        /// Returns early, before any buffer is cleared, when a kernel axis truncates below one
        /// voxel or exceeds short.MaxValue. The second check matters because column offsets are
        /// packed into 16-bit halves.
        /// </summary>
        private void ApplyMorphologyKernel(InternalSlicingParameters p, MorphologyKernel kernel, Vortice.Mathematics.Int4 slabRange)
        {
            DX_Context Context = ImmediateContext;
            DX_Shader_Compute FloodFillShader = this.FloodFillShader;

            int w = p.RawSizes.X, h = p.RawSizes.Y, s = p.RawSizes.Z;

            // Truncation example: radius 0.3 mm with voxels of (100,100,250) µm gives (3,3,1); a
            // 0.2 mm radius on the last axis would give 0 and abort.
            Int3 kernelSizesInt3 = new Int3(
                (int)(kernel.RadiusInMMs * 1000.0M / p.SlicingRequest.VoxelInUMs.X),
                (int)(kernel.RadiusInMMs * 1000.0M / p.SlicingRequest.VoxelInUMs.Y),
                (int)(kernel.RadiusInMMs * 1000.0M / p.SlicingRequest.VoxelInUMs.Z)
            );

            if (kernelSizesInt3.X < 1 || kernelSizesInt3.Y < 1 || kernelSizesInt3.Z < 1)
            {
                RunningLog.Instance.WriteLine("Cannot operate with morphological kernels smaller than one voxel in any dimension.");
                return;
            }

            // Keeps every x, y and z offset representable in the 16-bit halves packed below.
            if (kernelSizesInt3.X > short.MaxValue || kernelSizesInt3.Y > short.MaxValue || kernelSizesInt3.Z > short.MaxValue)
            {
                RunningLog.Instance.WriteLine("Cannot operate with morphological kernels larger than short max value in any dimension.");
                return;
            }

            int kernelSizesX = kernelSizesInt3.X, kernelSizesY = kernelSizesInt3.Y, kernelSizesZ = kernelSizesInt3.Z;

            // Full extent 2k+1 per axis; the product only bounds the buffer size, since just the
            // (kx+1)(ky+1) first-quadrant columns are ever written. E.g. kx=ky=2 gives 25 slots,
            // at most 9 used.
            int halfKernelWidth = kernelSizesX * 2 + 1, halfKernelHeight = kernelSizesY * 2 + 1;

            int kernelMaxSize = halfKernelWidth * halfKernelHeight;

            int kernelRealSize = 0;

            RunningLog.Instance.WriteLine($"Operation on volume {w}x{h}x{s}");
            RunningLog.Instance.WriteLine($"Operating with {kernelSizesX}x{kernelSizesY}x{kernelSizesZ}");

            // Cleared to zero because the first ping-pong pass reads this texture.
            p.MorphologyTexture1.ClearUAV(new Vortice.Mathematics.Int4(0, 0, 0, 0));

            using (DX_Buffer_Structured<Int2> kernelBuffer = new DX_Buffer_Structured<Int2>(Context, kernelMaxSize, false))
            {
                // Each entry describes one z-column at a non-negative (x,y); the mirrored
                // quadrants are not stored, only counted in cCount.
                Int2[] dataOffsets = new Int2[kernelMaxSize];

                // Voxel population of the full ellipsoid including mirrored columns, kept in a
                // long so it can be compared against the 32-bit limit below.
                long cCount = 0;
                for (int y = 0; y <= kernelSizesY; y++)
                    for (int x = 0; x <= kernelSizesX; x++)
                    {
                        // Normalised coordinates; a column whose (X,Y) lies outside the unit
                        // ellipse (p2 < 0) is skipped.
                        float X = (float)x / kernelSizesX,
                            Y = (float)y / kernelSizesY;
                        float p2 = 1 - X * X - Y * Y;

                        if (p2 < 0)
                            continue;

                        double zHalfLength = Math.Sqrt(p2);

                        zHalfLength = Math.Min(zHalfLength, 1);

                        // Column half-height in voxels. E.g. k=(2,2,2), x=y=1: p2=0.5, sqrt≈0.707,
                        // z=round(1.414)=1, so the column spans -1..1 with ddd=3.
                        int z = (int)Math.Round(kernelSizesZ * zHalfLength);
                        int from = -z;
                        int to = z;
                        int ddd = 2 * z + 1;

                        // x and from go into the upper 16 bits, y and to into the lower 16 bits.
                        // Continuing the example, hi=0x00010001 and lo=0xFFFF0001, because -1<<16
                        // keeps the sign in the upper half.
                        int hi = (x << 16) | (y & ushort.MaxValue),
                            lo = (from << 16) | (to & ushort.MaxValue);
                        // Each stored column stands for up to four columns (±x, ±y), but columns
                        // on an axis are counted once per distinct sign. (1,1) adds 3×4=12 voxels,
                        // and (0,0) adds only its own 5.
                        cCount += ddd;

                        if (y > 0)
                            cCount += ddd;
                        if (x > 0)
                            cCount += ddd;
                        if (x > 0 && y > 0)
                            cCount += ddd;

                        dataOffsets[kernelRealSize++] = new Int2(hi, lo);
                    }

                // Exceeding 0xffffffff voxels only logs a warning; the kernel is still uploaded
                // and applied.
                long foo = 0xffffffff;
                if (cCount > foo)
                {
                    RunningLog.Instance.WriteLine($"The kernel population is too large ({cCount} voxels cannot fit {foo} available voxels). The results will be inaccurate.");
                }

                // Uploads all kernelMaxSize slots; slots past kernelRealSize stay default, and
                // kernelRealSize is sent separately in the W of the third args vector.
                kernelBuffer.Upload(dataOffsets);

                // Example: the radius constructor sets only HasForeground=ToForeground, so args
                // goes 0, 2, 8, 32 and ends as 32.
                int args = 0;
                args |= kernel.NoForeground switch { EMorphologyResult.ToBackground => 1, EMorphologyResult.ToForeground => 2, _ => 0 };
                args <<= 2;
                args |= kernel.HasForeground switch { EMorphologyResult.ToBackground => 1, EMorphologyResult.ToForeground => 2, _ => 0 };
                args <<= 2;
                args |= kernel.NoBackground switch { EMorphologyResult.ToBackground => 1, EMorphologyResult.ToForeground => 2, _ => 0 };
                args <<= 2;
                args |= kernel.HasBackground switch { EMorphologyResult.ToBackground => 1, EMorphologyResult.ToForeground => 2, _ => 0 };

                // Packs raw sizes, kernel entry count, outcome bits and the caller's slabRange
                // into the flood-fill constant buffer shared by every stage below.
                p.FloodFillArgs.Item = new GPUFloodFillingArgs(p.RawSizes, p.Stride, new Int4(0, 2, 0, kernelRealSize), new Int4(args, 0, 0, p.ReducedS), slabRange, p.StrideM4);
                // Stages run in this order: A writes MorphologyRasterBuffer while reading
                // ReducedRasterBuffer, B writes ReducedRasterBuffer, and C writes
                // MorphologyTexture1 from MorphologyRasterBuffer and the kernel.
                using (CBVBinding.Generate(p.FloodFillArgs, FloodFillShader, "globals"))
                using (UAVBinding.Generate(p.MorphologyRasterBuffer, FloodFillShader, "rasterBufferW"))
                using (SRVBinding.Generate(p.ReducedRasterBuffer, FloodFillShader, "rasterBufferR"))
                    FloodFillShader.Invoke2D("FF_Stage6_A", w, h, 32, 32);
                using (CBVBinding.Generate(p.FloodFillArgs, FloodFillShader, "globals"))
                using (UAVBinding.Generate(p.ReducedRasterBuffer, FloodFillShader, "rasterBufferW"))
                    FloodFillShader.Invoke2D("FF_Stage6_B", w, h, 32, 32);

                using (CBVBinding.Generate(p.FloodFillArgs, FloodFillShader, "globals"))
                using (UAVBinding.Generate(p.MorphologyTexture1, FloodFillShader, "morphologyW"))
                using (SRVBinding.Generate(p.MorphologyRasterBuffer, FloodFillShader, "rasterBufferR"))
                using (SRVBinding.Generate(kernelBuffer, FloodFillShader, "kernel"))
                    FloodFillShader.Invoke2D("FF_Stage6_C", w, h, 32, 32);

                // Waits for A to C before the loop rebinds the same resources.
                FloodFillShader.Sync();

                // One-int counter, cleared once here and not reset between passes.
                using (DX_Buffer_Structured<int> countBuffer = new DX_Buffer_Structured<int>(Context, 1, false))
                {
                    countBuffer.ClearUAV(new Vortice.Mathematics.Int4(0, 0, 0, 0));

                    bool swap = false;
                    // One pass per DivideUp(s, 32). Even passes read Texture1 and write Texture2,
                    // odd passes the reverse, so the last result lies in whichever texture the
                    // final pass wrote.
                    for (int slab = 0; slab < MemoryUtils.DivideUp(s, 32); slab++)
                    {
                        using (CBVBinding.Generate(p.FloodFillArgs, FloodFillShader, "globals"))
                        using (UAVBinding.Generate(p.ReducedRasterBuffer, FloodFillShader, "rasterBufferW"))
                        using (UAVBinding.Generate(countBuffer, FloodFillShader, "countBufferCPU"))
                        using (UAVBinding.Generate(swap ? p.MorphologyTexture1 : p.MorphologyTexture2, FloodFillShader, "morphologyW"))
                        using (SRVBinding.Generate(p.MorphologyRasterBuffer, FloodFillShader, "rasterBufferR"))
                        using (SRVBinding.Generate(kernelBuffer, FloodFillShader, "kernel"))
                        using (SRVBinding.Generate(swap ? p.MorphologyTexture2 : p.MorphologyTexture1, FloodFillShader, "morphologyR"))
                            FloodFillShader.Invoke2D("FF_Stage6_D", w, h, 32, 32);

                        // Stage E runs as a single-item dispatch with only the counter bound,
                        // between D and the Sync.
                        using (UAVBinding.Generate(countBuffer, FloodFillShader, "countBufferCPU"))
                        {
                            FloodFillShader.Invoke1D("FF_Stage6_E", 1, 1);
                        }

                        // Finishes this pass before the next one swaps the textures and reads what
                        // was just written.
                        FloodFillShader.Sync();

                        swap = !swap;
                    }
                }
            }
        }

        /// <summary>
        /// Processes one slab and returns null unless the mesh was drawn with flood filling on, in
        /// which case it returns whether the slicing counter ended non-zero. The mesh branch also
        /// runs whenever NoFloodFill is set, whatever rasterMesh is.
        /// </summary>
        private bool? Rasterize(int slab, bool rasterMesh, bool rasterElements, InternalSlicingParameters p)
        {
            int w = p.RawSizes.X, h = p.RawSizes.Y, s = p.RawSizes.Z;

            Vortice.Mathematics.Int4 slabRange = ComputeSlabRange(slab, p);

            DX_Shader_Standard SlicingShader = this.SlicingShader;
            DX_Shader_Compute FloodFillShader = this.FloodFillShader;
            DX_SwapchainDevice Device = this.Device;
            DX_Context Context = ImmediateContext;

            Int4 blockArgs = new Int4(w, h, p.ReducedS, 0);

            bool? r = null;

            if (rasterMesh || p.SlicingRequest.NoFloodFill)
            {
                // With flood filling on, earlier compute work is awaited before Stage0 writes
                // ReducedRasterBuffer.
                if (!p.SlicingRequest.NoFloodFill)
                    FloodFillShader.Sync();

                p.FloodFillArgs.Item = new GPUFloodFillingArgs(blockArgs, p.Stride, new Int4(0, 2, 0, 0), new Int4(0, 0, 0, p.ReducedS), Int4.Zero, p.StrideM4);
                using (UAVBinding.Generate(p.ReducedRasterBuffer, FloodFillShader, "rasterBufferW"))
                using (CBVBinding.Generate(p.FloodFillArgs, FloodFillShader, "globals"))
                    FloodFillShader.Invoke2D("FF_Stage0", w, h, 32, 32);

                // Stage10 fills NoFF_CountBuffer and NoFF_IntersectionBuffer instead of drawing,
                // and r stays null.
                if (p.SlicingRequest.NoFloodFill)
                {
                    using (CBVBinding.Generate(p.FloodFillArgs, FloodFillShader, "globals"))
                    using (UAVBinding.Generate(p.ReducedRasterBuffer, FloodFillShader, "rasterBufferW"))
                    using (UAVBinding.Generate(p.NoFF_CountBuffer, FloodFillShader, "countBuffer"))
                    using (UAVBinding.Generate(p.NoFF_IntersectionBuffer, FloodFillShader, "intersectionBuffer"))
                        FloodFillShader.Invoke2D("FF_Stage10", w, h, 32, 32);
                }
                else
                {
                    // Square raster side; e.g. w=300, h=200, ReducedS=4 gives
                    // max(300,200,128)=300.
                    int rasterSize = Math.Max(w, Math.Max(h, p.ReducedS * 32));

                    // Stage0 must finish before SlicingShader binds ReducedRasterBuffer as a UAV.
                    FloodFillShader.Sync();

                    using (DX_Buffer_Structured<int> countBufferCPU = new DX_Buffer_Structured<int>(SlicingShader.ExtContext, 1, false))
                    {
                        using (DSVBinding.Generate(p.DM, SlicingShader, "0"))
                        using (RTVBinding.Generate(p.RT, SlicingShader, "0"))
                        using (UAVBinding.Generate(p.ReducedRasterBuffer, SlicingShader, "rasterBufferW"))
                        using (UAVBinding.Generate(countBufferCPU, SlicingShader, "countBufferCPU"))
                        {
                            // Viewport and scissor cover the square; the states used are named for
                            // solid fill, an always-pass depth test and additive blending.
                            Device.SetViewSizes(new Int3(rasterSize, rasterSize, 0));

                            Matrix4x4 transform = GetMatrixC(w, h, s, (int)p.ReducedS * 32);

                            Context.SetStates(Device.RS_Fill, Device.DSS4Always);
                            Context.SetBlendState(Device.AdditiveOneTarget);
                            Context.SetScissorsRegion(new System.Drawing.Rectangle(0, 0, rasterSize, rasterSize));
                            // Depth map, target and counter are cleared before every slab, so the
                            // readback reflects this draw only.
                            p.DM.Clear();
                            p.RT.ClearUAV_RTV();
                            countBufferCPU.ClearUAV(new Int4(0, 0, 0, 0));

                            // The mirrored XYZ-to-IJK matrix is composed with GetMatrixC and
                            // transposed; W of the second vector carries rasterSize.
                            p.SlicingArgs.Item = new GPUSlicingArgs(Matrix4x4.Transpose(p.SlicingRequest.Results.XYZ2IJK_Mirrored * transform),
                                new Vector4(w, h, s, rasterSize), p.StrideM4, slabRange);

                            using (CBVBinding.Generate(p.SlicingArgs, SlicingShader, "PerFrame"))
                                Draw(p, "SliceMesh", "SliceInstancedMesh", "SliceMesh", "SliceMesh");
                        }

                        SlicingShader.Sync();

                        int[] readCount = new int[1];
                        countBufferCPU.Download(readCount);
                        // Any non-zero count from the draw makes the result true.
                        r = readCount[0] != 0;
                    }

                    // Applied in list order with the same slabRange; each kernel starts from
                    // ReducedRasterBuffer as the previous one left it.
                    foreach (MorphologyKernel kernel in p.SlicingRequest.MorphologyKernelsBeforeFilling)
                        ApplyMorphologyKernel(p, kernel, slabRange);
                }
            }

            // Independent of the mesh branch and may run alone.
            if (rasterElements)
            {
                Vector3 scaling = p.SlicingRequest.Scaling3;

                // Positions are scaled, then mapped with the non-mirrored XYZ2IJK, unlike the mesh
                // draw.
                Matrix4x4 totalT = Matrix4x4.CreateScale(scaling) * p.SlicingRequest.Results.XYZ2IJK;
                Decimal3 aaVoxelInUMs = p.SlicingRequest.AAVoxelInUMs;
                // Millimetres to voxels along X. E.g. 50 µm AA voxels and scale 1 give 20, so
                // radii 0.3 and 0.5 mm become 6 and 10.
                float pixelMMToXML = (float)(1000.0M / aaVoxelInUMs.X) * scaling.X;
                List<Tuple<Vector2, int, int, float, float>> thickenings = p.SlicingRequest.Thickenings;
                if (thickenings != null && thickenings.Any())
                {
                    int eT = thickenings.Count;
                    // Two Int3 entries per thickening; the buffer length is eT*2 passed through
                    // RoundUp with 16.
                    int eTpad = MemoryUtils.RoundUp(eT * 2, 16);

                    // W, which held Clusters, is replaced by the thickening count for this
                    // dispatch only, since slabRange is a local copy.
                    slabRange = new Int4(slabRange.X, slabRange.Y, slabRange.Z, eT);
                    p.FloodFillArgs.Item = new GPUFloodFillingArgs(blockArgs, p.Stride, new Int4(0, 2, 0, 0), new Int4(0, 0, 0, p.ReducedS), slabRange, p.StrideM4);
                    using (DX_Buffer_Structured<Int3> objectBuffer = new DX_Buffer_Structured<Int3>(Context, eTpad, false))
                    using (UAVBinding.Generate(p.ReducedRasterBuffer, FloodFillShader, "rasterBufferW"))
                    using (SRVBinding.Generate(objectBuffer, FloodFillShader, "objectsBufferR"))
                    using (CBVBinding.Generate(p.FloodFillArgs, FloodFillShader, "globals"))
                    {
                        Int3[] ebData = new Int3[eTpad];

                        int wClearCount = 0;
                        foreach (Tuple<Vector2, int, int, float, float> t in thickenings)
                        {
                            Vector2 v = Vector2.Transform(t.Item1, totalT);

                            // Ordering the radii means the second entry always holds the smaller
                            // before the larger, whatever order the tuple gives.
                            float rm = Math.Min(t.Item4, t.Item5);
                            float rx = Math.Max(t.Item4, t.Item5);

                            // Entry 2i holds the rounded transformed position and Item2, and entry
                            // 2i+1 holds Item3 and the two radii in voxels.
                            ebData[wClearCount++] = new Int3((int)Math.Round(v.X), (int)Math.Round(v.Y), t.Item2);
                            ebData[wClearCount++] = new Int3(t.Item3, (int)Math.Round(pixelMMToXML * rm), (int)Math.Round(pixelMMToXML * rx));
                        }

                        objectBuffer.Upload(ebData);

                        // One 1-D dispatch over eT thickenings; no Sync follows inside this
                        // method.
                        FloodFillShader.Invoke1D($"FF_Stage4_A", eT, 1024);
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Draws p.VBuffer/IBuffer, then every non-null additional renderer, then every non-null
        /// instanced renderer. All share gs and ps, and only instanced ones use vsInstanced;
        /// buffers come from SlicingRequest.GetBuffers.
        /// </summary>
        private void Draw(InternalSlicingParameters p, string vsNormal, string vsInstanced, string gs, string ps)
        {
            DX_Context Context = ImmediateContext;

            DX_Shader_Standard SlicingShader = this.SlicingShader;

            SlicingShader.DrawIndexedTriangles(new DX_Shader_Pass()
            {
                VertexShaderName = vsNormal,
                GeometryShaderName = gs,
                PixelShaderName = ps
            }, p.VBuffer, p.IBuffer);

            foreach (RendererBase renderer in p.SlicingRequest.AdditionalRenderers)
            {
                if (renderer == null)
                    continue;

                Tuple<DX_Buffer_Vertex<SlicingVertex>, DX_Buffer_Index> Buffers = p.SlicingRequest.GetBuffers(renderer, Context);
                SlicingShader.DrawIndexedTriangles(new DX_Shader_Pass()
                {
                    VertexShaderName = vsNormal,
                    GeometryShaderName = gs,
                    PixelShaderName = ps
                }, Buffers.Item1, Buffers.Item2);
            }

            foreach (IInstancedRenderer renderer in p.SlicingRequest.Instances)
            {
                if (renderer == null)
                    continue;

                Tuple<DX_Buffer_Vertex<SlicingVertex>, DX_Buffer_Index, DX_Buffer_Vertex<TransformedVertex>> Buffers = p.SlicingRequest.GetBuffers(renderer, Context);
                SlicingShader.DrawIndexedInstancedTriangles(new DX_Shader_Pass()
                {
                    VertexShaderName = vsInstanced,
                    GeometryShaderName = gs,
                    PixelShaderName = ps
                }, Buffers.Item1, Buffers.Item2, Buffers.Item3);
            }
        }

        /// <summary>
        /// Applied in row-vector order: volume to clip space, then TransformViewport, then clip to
        /// screen pixels.
        /// </summary>
        private static Matrix4x4 GetMatrixC(int w, int h, int s, int slabS)
        {
            // Equals Rasterize's rasterSize when slabS is ReducedS*32.
            int xy = Math.Max(w, Math.Max(h, slabS));

            // from spatial to clip space
            Matrix4x4 mView = Matrix4x4.CreateScale(1.0f / w, 1.0f / h, 1.0f / s) *
                              Matrix4x4.CreateScale(2, -2, 2) *
                              Matrix4x4.CreateTranslation(-1, 1, -1);

            // Maps -1..1 to 0..xy: -0.5 becomes 0.25, then 0.25·xy.
            Matrix4x4 mScreen = Matrix4x4.CreateScale(0.5f);
            mScreen *= Matrix4x4.CreateTranslation(0.5f, 0.5f, 0.5f);
            mScreen *= Matrix4x4.CreateScale(xy);

            Matrix4x4 mPostProjViewport = TransformViewport(new Vector3(xy, xy, xy), new Vector3(w, h, s));

            return mView * mPostProjViewport * mScreen;
        }

        /// <summary>
        /// Same x/y mapping as GetMatrixC's view step, but z goes to 0..1 with no shift and no
        /// viewport or screen stage.
        /// </summary>
        private static Matrix4x4 GetMatrixX(int w, int h, int s)
        {
            Matrix4x4 mView = Matrix4x4.CreateScale(1.0f / w, 1.0f / h, 1.0f / s) *
                              Matrix4x4.CreateScale(2, -2, 1) *
                              Matrix4x4.CreateTranslation(-1, 1, 0);
            return mView;
        }

        /// <summary>
        /// Returns (from, to+4, from or from+4, Clusters), with the +4 skipped on slab 0. E.g.
        /// SlabSize 64, Z=150, slab 2 gives (128,154,132); slab 0 gives (0,68,0). to+4 may exceed
        /// Z.
        /// </summary>
        private static Int4 ComputeSlabRange(int slab, InternalSlicingParameters p)
        {
            int slabSize = p.SlabSize;
            Int3 size = p.VolumeSizes;
            int from = Math.Min(slab * slabSize, size.Z);
            int to = Math.Min((slab + 1) * slabSize, size.Z);

            return new Int4(from, to + 4, from + (slab == 0 ? 0 : 4), p.Clusters);
        }

        /// <summary>
        /// Like ComputeSlabRange but with a fixed margin of 2 on both ends, slab 0 included; e.g.
        /// slab 0 with SlabSize 64 gives (0,66,2).
        /// </summary>
        private static Int4 ComputeInclusiveSlabRange(int slab, InternalSlicingParameters p)
        {
            int slabSize = p.SlabSize;
            Int3 size = p.VolumeSizes;
            int from = Math.Min(slab * slabSize, size.Z);
            int to = Math.Min((slab + 1) * slabSize, size.Z);

            return new Int4(from, to + 2, from + 2, p.Clusters);
        }

        /// <summary>
        /// Hides the arrow but keeps _beginning, _end and the type flags; UpdateSSRendering then
        /// clears _ssRendering.
        /// </summary>
        public void RemoveConnectionLine()
        {
            lock (_ssLock)
            {
                _drawArrow = false;
                UpdateSSRendering();
            }
        }

        /// <summary>
        /// Endpoints and type flags change together under _ssLock, so code holding the lock sees a
        /// consistent arrow.
        /// </summary>
        public void AddTranslationLine(Windows.Foundation.Point beginning, Windows.Foundation.Point end)
        {
            lock (_ssLock)
            {
                _beginning = beginning;
                _end = end;

                _drawArrow = true;
                _isTranslationArrow = true;
                _isRotationArrow = false;

                UpdateSSRendering();
            }
        }

        /// <summary>
        /// Mirror of AddTranslationLine with the type flags swapped.
        /// </summary>
        public void AddRotationLine(Windows.Foundation.Point beginning, Windows.Foundation.Point end)
        {
            lock (_ssLock)
            {
                _beginning = beginning;
                _end = end;

                _drawArrow = true;
                _isTranslationArrow = false;
                _isRotationArrow = true;

                UpdateSSRendering();
            }
        }

        /// <summary>
        /// Every shown caller holds _ssLock here; screen-space rendering follows _drawArrow
        /// exactly, then a redraw is requested.
        /// </summary>
        private void UpdateSSRendering()
        {
            _ssRendering = _drawArrow;
            RequestUpdate();
        }
    }
}
