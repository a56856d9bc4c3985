using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.Renderers;
using Nito.AsyncEx;
using Vortice.DXGI;
using Vortice.Mathematics;
using Rectangle = System.Drawing.Rectangle;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// The render targets, the shared shape geometry, the shaders and the draw calls the renderers
    /// go through, and the saving of the rendered frame as screenshots.
    /// </summary>
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        #region Handle cases of the direct interaction
        /// <summary>
        /// The handle ids of the direct interaction (_directInteractionCase): the arrow, ring or
        /// box of the X, Y and Z axis are 1, 2 and 3, the guide lines along them 4, 5 and 6.
        /// </summary>
        private enum EInteractionType
        {
            TranslateX = 1, TranslateY = 2, TranslateZ = 3,
            GuideTranslate = 4, GuideTranslate2 = 5, GuideTranslate3 = 6,
            RotateC = 1, RotateB = 2, RotateA = 3,
            ScaleX = 1, ScaleY = 2, ScaleZ = 3,
            GuideScale = 4, GuideScale2 = 5, GuideScale3 = 6,
        }
        #endregion

        #region Render targets
        private const string ShaderFolder = "Shaders\\";

        private int _msaa = 1;
        private int _msaaInUse;

        /// <summary>
        /// Colour target of the 3D passes, multisampled; it is resolved into BackBufferPrecise.
        /// </summary>
        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> MSAABuffer = new();
        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> BackBufferPrecise = new();
        public readonly SafeDisposedHandle<DX_Texture2D_DS<uint>> DepthBufferOIT = new();
        public readonly SafeDisposedHandle<DX_Buffer_Structured<Vector4>> ClippingPlanesBuffer = new();

        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> SSAODepths = new();
        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> SSAODepthMax = new();
        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> SSAODepthMin = new();
        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> SSAOFactor = new();
        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> SSAOResult = new();
        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> SSAODepthsOIT = new();
        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> SSAOFactorOIT = new();

        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> BufferAOIT1MSAA = new();
        public readonly SafeDisposedHandle<DX_Texture2D_RT<Vector4>> BufferAOIT2MSAA = new();
        public readonly SafeDisposedHandle<DX_Texture2D<Vector4>> BufferAOIT1 = new();
        public readonly SafeDisposedHandle<DX_Texture2D<Vector4>> BufferAOIT2 = new();

        public readonly SafeDisposedHandle<DX_Texture2D<int>> BlendBuffer = new();
        public readonly SafeDisposedHandle<DX_Texture2D<int>> LastPartialVisibleState = new();
        public readonly SafeDisposedHandle<DX_Texture2D<int>> LastCompleteVisibleState = new();
        public readonly SafeDisposedHandle<DX_Texture2D<int>> LastRenderedState_BGRA = new();

        public readonly SafeDisposedHandle<DX_Buffer_Vertex<ScreenVertex>> ScreenQuadOIT = new();
        public readonly SafeDisposedHandle<DX_Buffer_Vertex<ScreenVertex>> ScreenQuadColorLegend = new();

        /// <summary>
        /// Held while the last complete frame is copied out for the screenshots.
        /// </summary>
        public readonly object SwapchainLock = new();

        /// <summary>
        /// Screenshot runs take this one after the other.
        /// </summary>
        public readonly AsyncLock ScreenshotLock = new();

        public IDXGISwapChain1? SwapChain => Device.SwapChain;

        public bool CanRender => Device.CanRender;

        public Viewport Viewport => Device.Viewport;

        /// <summary>
        /// Samples per pixel of the 3D passes (1, 2, 4 or 8). Changing it remakes the multisampled
        /// targets.
        /// </summary>
        public int MSAA
        {
            get => _msaa;
            set
            {
                if (_msaa == value) return;

                _msaa = value;
                lock (RenderLock)
                    UpdateMSAAResources(_lastRequireHeavyGPUComputations);
                RequestUpdate();
            }
        }

        /// <summary>
        /// While set, the drawn frame is not kept as the visible state, so a frame drawn for a
        /// background capture does not overwrite it.
        /// </summary>
        public bool StopPresenting { get; set; }

        /// <summary>
        /// Makes the targets that depend on the sample count. With keen ambient occlusion on a
        /// visible renderer, the heavy computation is drawn without multisampling.
        /// </summary>
        private void UpdateMSAAResources(bool hasKeenAO)
        {
            if (Device.Invalid || Width <= 0 || Height <= 0) return;

            var msaa = hasKeenAO ? 1 : Math.Max(1, _msaa);
            var ic = ImmediateContext;
            MSAABuffer.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, Width, Height, msaa);
            SSAODepths.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, Width, Height, msaa);
            BufferAOIT1MSAA.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, Width, Height, msaa);
            BufferAOIT2MSAA.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, Width, Height, msaa);
            _msaaInUse = msaa;
        }

        /// <summary>
        /// Makes the targets sized to the view: Width by Height.
        /// </summary>
        private void CreateRenderTargets()
        {
            if (Device.Invalid) return;

            var ic = ImmediateContext;
            var w = Width;
            var h = Height;
            BackBufferPrecise.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, w, h);
            DepthBufferOIT.Value = new DX_Texture2D_DS<uint>(ic, Format.D24_UNorm_S8_UInt, w, h);

            SSAODepthMax.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, w, h, 1, true);
            SSAODepthMin.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, w, h, 1, true);
            SSAOFactor.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, w, h, 1, true);
            SSAOResult.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, w, h, 1, true);
            SSAODepthsOIT.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, w, h);
            SSAOFactorOIT.Value = new DX_Texture2D_RT<Vector4>(ic, Format.R32G32B32A32_Float, w, h);

            BufferAOIT1.Value = new DX_Texture2D<Vector4>(ic, Format.R32G32B32A32_Float, w, h);
            BufferAOIT2.Value = new DX_Texture2D<Vector4>(ic, Format.R32G32B32A32_Float, w, h);

            BlendBuffer.Value = new DX_Texture2D<int>(ic, Format.B8G8R8A8_UNorm, w, h);
            LastPartialVisibleState.Value = new DX_Texture2D<int>(ic, Format.B8G8R8A8_UNorm, w, h);
            lock (SwapchainLock)
            {
                LastCompleteVisibleState.Value = new DX_Texture2D<int>(ic, Format.B8G8R8A8_UNorm, w, h);
                LastRenderedState_BGRA.Value = new DX_Texture2D<int>(ic, Format.B8G8R8A8_UNorm, w, h);
            }

            UpdateMSAAResources(_lastRequireHeavyGPUComputations);
        }

        /// <summary>
        /// Makes the view at once w by h: the viewport and the scissors region follow, the buffers
        /// already have the size (ScreenshotResolution is set before).
        /// </summary>
        private void QuickSize(int w, int h)
        {
            lock (RenderLock)
            {
                if (Device.Invalid) return;

                Device.Viewport = new Viewport(0, 0, w, h, 0, 1);
                ImmediateContext.SetScissorsRegion(new Rectangle(0, 0, w, h));
            }
        }

        /// <summary>
        /// Releases the view sized targets; they are made again with the next size change.
        /// </summary>
        private void Clean()
        {
            lock (RenderLock)
            {
                MSAABuffer.Dispose();
                BackBufferPrecise.Dispose();
                DepthBufferOIT.Dispose();
                SSAODepths.Dispose();
                SSAODepthMax.Dispose();
                SSAODepthMin.Dispose();
                SSAOFactor.Dispose();
                SSAOResult.Dispose();
                SSAODepthsOIT.Dispose();
                SSAOFactorOIT.Dispose();
                BufferAOIT1MSAA.Dispose();
                BufferAOIT2MSAA.Dispose();
                BufferAOIT1.Dispose();
                BufferAOIT2.Dispose();
                BlendBuffer.Dispose();
                LastPartialVisibleState.Dispose();
                lock (SwapchainLock)
                {
                    LastCompleteVisibleState.Dispose();
                    LastRenderedState_BGRA.Dispose();
                }
                _msaaInUse = 0;
            }
        }
        #endregion

        #region Shape geometry
        public readonly SafeDisposedHandle<GeometryBlock> CylinderGeometry = new();
        public readonly SafeDisposedHandle<GeometryBlock> ConeGeometry = new();
        public readonly SafeDisposedHandle<GeometryBlock> RingGeometry = new();
        public readonly SafeDisposedHandle<GeometryBlock> BoxGeometry = new();
        public readonly SafeDisposedHandle<GeometryBlock> SphereGeometry = new();
        public readonly SafeDisposedHandle<GeometryBlock> GlyphGeometry = new();
        public readonly SafeDisposedHandle<GeometryBlock> RaftType1Geometry = new();
        public readonly SafeDisposedHandle<GeometryBlock> RaftType2Geometry = new();
        public readonly SafeDisposedHandle<GeometryBlock> RaftType3Geometry = new();
        public readonly SafeDisposedHandle<GeometryBlock> RaftType4Geometry = new();

        /// <summary>
        /// Raised after the device dependent resources are made; renderers make theirs then.
        /// </summary>
        public event Action OnInitialize;

        /// <summary>
        /// The shared shapes, for renderers that look up which one their mesh is.
        /// </summary>
        public IEnumerable<SafeDisposedHandle<GeometryBlock>> EnumGeometryBlocks() =>
        [
            CylinderGeometry, ConeGeometry, RingGeometry, BoxGeometry, SphereGeometry, GlyphGeometry,
            RaftType1Geometry, RaftType2Geometry, RaftType3Geometry, RaftType4Geometry
        ];

        /// <summary>
        /// Makes the shared shapes, all white (the material gives the colour): the cylinder and the
        /// cone stand on the XZ plane and are 1 high with radius 1, the ring has radius 1, the box
        /// and the bar of the raft types 1 and 3 are the unit cube around the origin, the sphere
        /// has radius 1 and the glyph is an arrow from the origin to +Y 1, 1 wide.
        /// </summary>
        private void CreateGeometries()
        {
            var ic = ImmediateContext;
            var white = new Color4(1f, 1f, 1f, 1f);

            GeometricPrimitives.GenerateCylinder(out var v, out var i, 1f, 1f, white);
            CylinderGeometry.Value = new GeometryBlock(ic, v, i);

            GeometricPrimitives.GenerateCone(out v, out i, 1f, 0f, 1f, white);
            ConeGeometry.Value = new GeometryBlock(ic, v, i);

            var vl = new List<Vertex>();
            var il = new List<int>();
            GeometricPrimitives.GenerateRing(vl, il, Matrix4x4.Identity, white, 1f, 0.01f, 1f);
            RingGeometry.Value = new GeometryBlock(ic, vl.ToArray(), il.ToArray());

            GeometricPrimitives.GenerateCuboid(out v, out i, 1f, 1f, 1f, white);
            BoxGeometry.Value = new GeometryBlock(ic, v, i);
            RaftType1Geometry.Value = new GeometryBlock(ic, v, i);
            RaftType3Geometry.Value = new GeometryBlock(ic, v, i);

            GeometricPrimitives.GenerateSphere(out v, out i, white, 1f);
            SphereGeometry.Value = new GeometryBlock(ic, v, i);

            GeometricPrimitives.GenerateCylinder(out var sv, out var si, 0.75f, 0.25f, white);
            GeometricPrimitives.GenerateCone(out var cv, out var ci, 0.25f, 0f, 0.5f, white, m: Matrix4x4.CreateTranslation(0, 0.75f, 0));
            GlyphGeometry.Value = new GeometryBlock(ic, [.. sv, .. cv], [.. si, .. ci.Select(k => k + sv.Length)]);

            GeometricPrimitives.GenerateRaftType2(out v, out i, white);
            RaftType2Geometry.Value = new GeometryBlock(ic, v, i);

            GeometricPrimitives.GenerateRaftType4(out v, out i, white);
            RaftType4Geometry.Value = new GeometryBlock(ic, v, i);

            // The screen quad covers the view in two triangles.
            ScreenQuadOIT.Value = new DX_Buffer_Vertex<ScreenVertex>(ic,
            [
                new(new Vector4(-1, -1, 0, 1), new Vector2(0, 1), 1), new(new Vector4(1, -1, 0, 1), new Vector2(1, 1), 1), new(new Vector4(-1, 1, 0, 1), new Vector2(0, 0), 1),
                new(new Vector4(-1, 1, 0, 1), new Vector2(0, 0), 1), new(new Vector4(1, -1, 0, 1), new Vector2(1, 1), 1), new(new Vector4(1, 1, 0, 1), new Vector2(1, 0), 1),
            ]);
        }

        private void DisposeGeometries()
        {
            foreach (var g in EnumGeometryBlocks())
                g.Dispose();
            ScreenQuadOIT.Dispose();
            ScreenQuadColorLegend.Dispose();
            ClippingPlanesBuffer.Dispose();
        }
        #endregion

        #region Shaders
        private Task _shadersReady = Task.CompletedTask;

        public DX_Shader_Standard BasicRenderingShader { get; private set; }

        /// <summary>
        /// Screen space passes: compose, copy and blend.
        /// </summary>
        public DX_Shader_Standard SSRenderingShader { get; private set; }

        public DX_Shader_Standard OITRenderingShader { get; private set; }

        public DX_Shader_Standard SlicingShader { get; private set; }

        public DX_Shader_Compute HASlicingShader { get; private set; }

        public DX_Shader_Compute SSAOShader { get; private set; }

        public DX_Shader_Compute FloodFillShader { get; private set; }

        public DX_Shader_Compute MeshProcessingShader { get; private set; }

        /// <summary>
        /// Loads and compiles the shaders; WaitUntilShadersReadyAsync waits for them.
        /// </summary>
        private void CreateShaders()
        {
            BasicRenderingShader = new DX_Shader_Standard(this, Device, ShaderFolder + "BasicRendering.hlsl");
            SSRenderingShader = new DX_Shader_Standard(this, Device, ShaderFolder + "SSRendering.hlsl");
            OITRenderingShader = new DX_Shader_Standard(this, Device, ShaderFolder + "OITRendering.hlsl");
            SlicingShader = new DX_Shader_Standard(this, Device, ShaderFolder + "Slicing.hlsl");
            HASlicingShader = new DX_Shader_Compute(this, Device, ShaderFolder + "HASlicing.hlsl", false);
            SSAOShader = new DX_Shader_Compute(this, Device, ShaderFolder + "SSAO.hlsl", false);
            FloodFillShader = new DX_Shader_Compute(this, Device, ShaderFolder + "FloodFill.hlsl", false);
            MeshProcessingShader = new DX_Shader_Compute(this, Device, ShaderFolder + "MeshProcessing.hlsl", false);

            DX_Shader_Base[] shaders = [BasicRenderingShader, SSRenderingShader, OITRenderingShader, SlicingShader, HASlicingShader, SSAOShader, FloodFillShader, MeshProcessingShader];
            _shadersReady = Task.WhenAll(shaders.Select(s => s.InitAsync()));
        }

        private void DisposeShaders()
        {
            BasicRenderingShader?.Dispose(); BasicRenderingShader = null;
            SSRenderingShader?.Dispose(); SSRenderingShader = null;
            OITRenderingShader?.Dispose(); OITRenderingShader = null;
            SlicingShader?.Dispose(); SlicingShader = null;
            HASlicingShader?.Dispose(); HASlicingShader = null;
            SSAOShader?.Dispose(); SSAOShader = null;
            FloodFillShader?.Dispose(); FloodFillShader = null;
            MeshProcessingShader?.Dispose(); MeshProcessingShader = null;
        }

        public Task WaitUntilShadersReadyAsync() => _shadersReady;

        /// <summary>
        /// Makes the shaders and the shared shapes, then lets the renderers make their resources.
        /// </summary>
        private void CreateDrawingResources()
        {
            DisposeShaders();
            DisposeGeometries();
            CreateShaders();
            CreateGeometries();
            OnInitialize?.Invoke();
        }
        #endregion

        #region Draw modes
        private bool HitTestMode;
        private bool VertexLassoTest;
        private bool VertexLassoPolyTest;
        private bool VertexLassoNZ;
        private bool VertexBrushTest;
        private bool VertexSkip;
        private bool RendererQuadTestMode;
        private bool ZBufferPrefetching;

        /// <summary>
        /// 0 draws opaque, 1 collects the transparent fragments per pixel (OIT), 2 draws them
        /// approximately (AOIT).
        /// </summary>
        private int RenderingMode;

        public bool ExtHitTestMode => HitTestMode;

        /// <summary>
        /// Lines are drawn as screen space quads of the material's thickness.
        /// </summary>
        public bool ThickLines { get; set; }

        /// <summary>
        /// The pixel shader of the mesh passes, after the mode being drawn.
        /// </summary>
        private string GetPixelShaderName
        {
            get
            {
                if (HitTestMode) return "HitTest";
                if (RendererQuadTestMode) return "RendererQuadTest";
                if (VertexLassoTest) return VertexLassoPolyTest ? "VertexLassoPoly" : VertexLassoNZ ? "VertexLassoNZ" : "VertexLasso";
                if (VertexBrushTest) return "VertexBrush";
                if (ZBufferPrefetching) return "ZPrefetch";
                return RenderingMode switch
                {
                    1 => "OIT",
                    2 => "AOIT",
                    _ => "MainMesh",
                };
            }
        }

        private DX_Shader_Pass MeshPass(string vertexShader, string geometryShader) => new()
        {
            VertexShaderName = vertexShader,
            GeometryShaderName = geometryShader,
            PixelShaderName = GetPixelShaderName,
        };

        private string LinesGeometryShader => ThickLines ? "ThickLines" : null;
        #endregion

        #region Draw wrappers
        public void DrawTriangles(DX_Buffer_Vertex<Vertex> v) =>
            BasicRenderingShader.DrawTriangles(MeshPass("MainMesh", "MainMesh"), v);

        public void DrawIndexedTriangles(DX_Buffer_Vertex<Vertex> v, DX_Buffer_Index i) =>
            BasicRenderingShader.DrawIndexedTriangles(MeshPass("MainMesh", "MainMesh"), v, i);

        public void DrawLines(DX_Buffer_Vertex<Vertex> v) =>
            BasicRenderingShader.DrawLines(MeshPass("MainMesh", LinesGeometryShader), v);

        public void DrawIndexedLines(DX_Buffer_Vertex<Vertex> v, DX_Buffer_Index i) =>
            BasicRenderingShader.DrawIndexedLines(MeshPass("MainMesh", LinesGeometryShader), v, i);

        /// <summary>
        /// Draws vertices as points: the mesh's own (meshVertices) or a point cloud.
        /// </summary>
        public void DrawPoints<T>(DX_Buffer_Vertex<T> v, bool meshVertices) where T : unmanaged =>
            BasicRenderingShader.DrawPoints(MeshPass(meshVertices ? "MainMesh" : "PointCloud", "Points"), v);

        /// <summary>
        /// Draws only the vertices, for the vertex lasso and brush tests.
        /// </summary>
        public void DrawVertices(DX_Buffer_Vertex<Vertex> v) =>
            BasicRenderingShader.DrawPoints(MeshPass("Vertices", null), v);

        public void DrawInstancedTriangles<T>(DX_Buffer_Vertex<Vertex> v, DX_Buffer_Vertex<T> instances) where T : unmanaged =>
            BasicRenderingShader.DrawInstancedTriangles(MeshPass("Instanced", "MainMesh"), v, instances);

        public void DrawIndexedInstancedTriangles<T>(DX_Buffer_Vertex<Vertex> v, DX_Buffer_Index i, DX_Buffer_Vertex<T> instances) where T : unmanaged =>
            BasicRenderingShader.DrawIndexedInstancedTriangles(MeshPass("Instanced", "MainMesh"), v, i, instances);

        /// <summary>
        /// Draws a shared shape once per instance.
        /// </summary>
        public void DrawInstancedGeometryBlock<T>(GeometryBlock block, DX_Buffer_Vertex<T> instances) where T : unmanaged =>
            DrawIndexedInstancedTriangles(block.VertexBuffer, block.IndexBuffer, instances);

        public void DrawMaterialInstancedTriangles<T>(DX_Buffer_Vertex<Vertex> v, DX_Buffer_Vertex<T> instances) where T : unmanaged =>
            BasicRenderingShader.DrawInstancedTriangles(MeshPass("MaterialInstanced", "MainMesh"), v, instances);

        public void DrawMaterialIndexedInstancedTriangles<T>(DX_Buffer_Vertex<Vertex> v, DX_Buffer_Index i, DX_Buffer_Vertex<T> instances) where T : unmanaged =>
            BasicRenderingShader.DrawIndexedInstancedTriangles(MeshPass("MaterialInstanced", "MainMesh"), v, i, instances);

        /// <summary>
        /// Draws per-item data as points, that the geometry shader gs turns into shapes.
        /// </summary>
        public void DrawFromPoints<T>(string vs, string gs, DX_Buffer_Vertex<T> data) where T : unmanaged =>
            BasicRenderingShader.DrawPoints(MeshPass(vs, gs), data);

        public void DrawFromTriangles<T>(string vs, string gs, DX_Buffer_Vertex<T> data) where T : unmanaged =>
            BasicRenderingShader.DrawTriangles(MeshPass(vs, gs), data);

        public void DrawFromTriangles<T>(string vs, string gs, DX_Buffer_Vertex<T> data, DX_Buffer_Index i) where T : unmanaged =>
            BasicRenderingShader.DrawIndexedTriangles(MeshPass(vs, gs), data, i);

        public void DrawFromLines<T>(string vs, string gs, DX_Buffer_Vertex<T> data) where T : unmanaged =>
            BasicRenderingShader.DrawLines(MeshPass(vs, gs), data);

        public void DrawFromLines<T>(string vs, string gs, DX_Buffer_Vertex<T> data, DX_Buffer_Index i) where T : unmanaged =>
            BasicRenderingShader.DrawIndexedLines(MeshPass(vs, gs), data, i);
        #endregion

        #region Size
        /// <summary>
        /// Takes the size again (the panel's, or ScreenshotResolution while it is set).
        /// </summary>
        public void ExtUpdateSize() => SizeChanged(false);

        /// <summary>
        /// Takes the panel's effective DPI (96 per unit of its composition scale) for the 2D
        /// drawing, makes the size dependent resources and asks for the first frame.
        /// </summary>
        public void Initialize(float dpi)
        {
            DPIScale = dpi / 96f;
            SizeChanged(false);
            RequestUpdate();
        }
        #endregion

        #region Rotation arc
        private const int RotationArcSegments = 32;

        /// <summary>
        /// Shows the arc of a rotation about pivot from "from" to "to", turning about axis; any
        /// null hides it.
        /// </summary>
        private async Task ShowRotationFromToAsync(Vector3? from, Vector3? pivot, Vector3? to, Vector3? axis)
        {
            var curve = _rotationFromTo;
            if (curve is null) return;

            if (from is not { } a || pivot is not { } p || to is not { } b || axis is not { } n || n.LengthSquared() == 0)
            {
                await curve.SetPointsAsync(Array.Empty<Vector3>());
                return;
            }

            n = Vector3.Normalize(n);
            var u = a - p;
            var v = b - p;
            // The signed angle from u to v about n, both taken in the plane normal to n.
            var up = u - Vector3.Dot(u, n) * n;
            var vp = v - Vector3.Dot(v, n) * n;
            var angle = MathF.Atan2(Vector3.Dot(Vector3.Cross(up, vp), n), Vector3.Dot(up, vp));

            var points = new Vector3[RotationArcSegments + 1];
            for (int k = 0; k <= RotationArcSegments; k++)
                points[k] = p + Vector3.Transform(u, Quaternion.CreateFromAxisAngle(n, angle * k / RotationArcSegments));
            await curve.SetPointsAsync(points);
        }
        #endregion

        #region Screenshots
        private readonly ConcurrentQueue<ScreenshotSettings> _requestedScreenshots = new();
        private SoftwareImage4 _lastCapturedImage;

        /// <summary>
        /// The image of the last capture, once: a second call gives null.
        /// </summary>
        public SoftwareImage4 ConsumeLastCapturedImage() => System.Threading.Interlocked.Exchange(ref _lastCapturedImage, null);

        /// <summary>
        /// Saves the next complete frame as this screenshot.
        /// </summary>
        public void RequestScreenshot(ScreenshotSettings s)
        {
            _requestedScreenshots.Enqueue(s);
            RequestUpdate();
        }

        /// <summary>
        /// Drops the screenshots requested and not saved yet.
        /// </summary>
        public void DenyScreenshots() => _requestedScreenshots.Clear();

        /// <summary>
        /// Saves the requested screenshots from the last rendered frame; false when one could not
        /// be saved.
        /// </summary>
        public async Task<bool> SaveScreenshotsAsync()
        {
            var set = new List<ScreenshotSettings>();
            while (_requestedScreenshots.TryDequeue(out var s))
                set.Add(s);
            if (set.Count == 0) return true;

            return await SaveScreenshotRGBAAsync(set);
        }

        /// <summary>
        /// Writes the last rendered frame (LastRenderedState_BGRA) as a PNG file to each
        /// screenshot's folder, scaled down to its width and height where they are given. The frame
        /// is also kept for ConsumeLastCapturedImage.
        /// </summary>
        public async Task<bool> SaveScreenshotRGBAAsync(IEnumerable<ScreenshotSettings> set)
        {
            SoftwareImage4 image;
            lock (SwapchainLock)
            {
                var state = LastRenderedState_BGRA.Value;
                if (state == null || state.Invalid) return false;

                image = new SoftwareImage4(null, state.W, state.H, false);
                state.ReadTexture(state.W, state.H, image.Data);
            }
            _lastCapturedImage = image;

            var success = true;
            foreach (var s in set)
            {
                if (s.Destination == null || string.IsNullOrEmpty(s.FileName)) continue;

                var img = s.Width.HasValue || s.Height.HasValue
                    ? image.Resize(s.Width ?? image.Width, s.Height ?? image.Height, true)
                    : image;
                var png = SoftwareImagePNG.FromImage(img, s.Fast);
                success &= await s.Destination.WriteFileAsync(s.FileName, png.Data);
            }

            return success;
        }
        #endregion
    }
}
