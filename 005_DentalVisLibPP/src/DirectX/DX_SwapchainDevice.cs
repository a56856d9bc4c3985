/*
 * Creates one hardware Direct3D 11 device and puts a Direct2D device context and a DirectWrite
 * factory on top of it. It also builds fixed sets of blend, sampler, rasterizer and depth-stencil
 * states that callers pick per draw, and offers immediate-mode 2D drawing and text measuring. The
 * constructor does all creation in a fixed order and raises DeviceCreationFailure and stops early
 * if the device cannot be created or accepted. A swap chain or explicit view sizes are attached
 * later through SetSwapChain or SetViewSizes, which together decide CanRender and the viewport.
 * Each 2D drawing call takes IC.Lock, builds a temporary brush and geometry, and belongs between
 * Begin2D and End2D.
 */
#nullable enable

using System;
using System.Drawing;
using System.Numerics;
using Dental.Utils.Core;

using SharpGen.Runtime;
using Vortice.Direct2D1;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DirectWrite;
using Vortice.DXGI;
using Vortice.Mathematics;

using FigureBegin = Vortice.Direct2D1.FigureBegin;
using Matrix3x2 = System.Numerics.Matrix3x2;
using RectangleF = System.Drawing.RectangleF;
using FillMode = Vortice.Direct2D1.FillMode;
using FactoryType = Vortice.Direct2D1.FactoryType;
using Blend = Vortice.Direct3D11.Blend;
using BlendOperation = Vortice.Direct3D11.BlendOperation;
using BlendDescription = Vortice.Direct3D11.BlendDescription;
using Feature = Vortice.Direct3D11.Feature;
using FeatureDataD3D10XHardwareOptions = Vortice.Direct3D11.FeatureDataD3D10XHardwareOptions;
using FeatureLevel = Vortice.Direct3D.FeatureLevel;
using Filter = Vortice.Direct3D11.Filter;

namespace Dental.VisLibPP.DirectX
{
    public class DX_SwapchainDevice : DX_Device
    {
        /// <summary>
        /// Direct2D device built over the DXGI interface of Device; it creates _d2DeviceContext,
        /// which Dispose releases before this device.
        /// </summary>
        private ID2D1Device? _2D_Device;
        private ID3D11BlendState? _replaceOneTarget;
        private ID3D11BlendState? _additiveOneTarget;
        private ID3D11BlendState? _additiveTwoTargets;
        private ID3D11BlendState? _addReplaceReplace;
        private ID3D11BlendState? _approximateOIT;
        /// <summary>
        /// Set only through SetSwapChain; whatever value is held when Dispose runs gets disposed
        /// there, so this class ends up owning the last swap chain passed in.
        /// </summary>
        private IDXGISwapChain1? _swapChain;
        /// <summary>
        /// DirectWrite factory used by DrawText and MeasureText to build text formats and layouts.
        /// </summary>
        private IDWriteFactory? _dwFactory;
        /// <summary>
        /// Target of every Fill/Draw/Text method below; each call on it happens while IC.Lock is
        /// held.
        /// </summary>
        private ID2D1DeviceContext? _d2DeviceContext;

        /// <summary>
        /// Linear-filtered samplers that differ in address mode: wrap, black border, and clamp to
        /// edge.
        /// </summary>
        public readonly DX_Sampler         Sampler;
        public readonly DX_Sampler         BlackSampler;
        public readonly DX_Sampler         ClampedSampler;
        /// <summary>
        /// Solid and wireframe variants of the same rasterizer setup.
        /// </summary>
        public readonly ID3D11RasterizerState     RS_Fill;
        public readonly ID3D11RasterizerState     RS_WireFrame;
        /// <summary>
        /// Depth-stencil variants; the constructor shows the comparison and write rule of each.
        /// </summary>
        public readonly ID3D11DepthStencilState   DSS4Always;
        public readonly ID3D11DepthStencilState   DSS4LessEqual;
        public readonly ID3D11DepthStencilState   DSS4Opaque;
        public readonly ID3D11DepthStencilState   DSS4Transparent;

        /// <summary>
        /// Explicit render size used when no swap chain is attached; X and Y become viewport width
        /// and height, Z is not read in this class.
        /// </summary>
        private Int3?    _viewSizes;
        /// <summary>
        /// Last accepted viewport; the setter rejects empty sizes, so in that case this keeps its
        /// previous value.
        /// </summary>
        private Viewport _viewport;

        /// <summary>
        /// Length, in Direct2D units, of each of the two arrowhead sides drawn by DrawArrow.
        /// </summary>
        public const float ArrowHeadHeight = 20;
        /// <summary>
        /// Half the opening angle of the arrowhead, 15 degrees in radians (about 0.2618), so the
        /// two sides are 30 degrees apart.
        /// </summary>
        public const float ArrowHeadAngle  = 15 * (float)(Math.PI / 180.0);

        /// <summary>
        /// Static, so one subscription hears about failures of any instance; the sender is the
        /// instance whose constructor gave up.
        /// </summary>
        public static event EventHandler? DeviceCreationFailure;

        /// <summary>
        /// Runs all creation steps in sequence. Each early return leaves every later field at its
        /// default, including the readonly samplers and states, so a failed instance holds only
        /// what was built before the failing step.
        /// </summary>
        public DX_SwapchainDevice() : base()
        {
            // Hardware driver only, with no software fallback. BgraSupport is needed for Direct2D
            // to draw on this device, and DisableGpuTimeout lets long GPU workloads finish instead
            // of being reset by the timeout detection.
            DriverType        driver = DriverType.Hardware;
            DeviceCreationFlags  deviceFlags  = DeviceCreationFlags.BgraSupport | DeviceCreationFlags.DisableGpuTimeout;
            // Only feature level 11_0 is requested, so hardware below it fails creation rather
            // than running at a lower level.
            FeatureLevel[]       featureLevels = [ FeatureLevel.Level_11_0 ];

            try
            {
                // A null adapter lets Direct3D choose the default adapter.
                Result result = D3D11.D3D11CreateDevice((IDXGIAdapter?)null, driver, deviceFlags, featureLevels, out ID3D11Device deviceImmediate);

                // A failing Result and a null device both count as failure; Invalidate runs before
                // the event is raised.
                if( result != Result.Ok || deviceImmediate == null )
                {
                    Invalidate();

                    DeviceCreationFailure?.Invoke(this, EventArgs.Empty);

                    return;
                }

                // Only the ID3D11Device1 interface is kept; the using releases the reference to
                // the plain device, while the queried interface holds its own COM reference.
                using (deviceImmediate)
                {
                    Device = deviceImmediate.QueryInterface<ID3D11Device1>();
                }
            }
            catch (SharpGenException)
            {
                // Exceptions thrown by the interop layer during creation take the same failure
                // path as a bad Result.
                Invalidate();

                DeviceCreationFailure?.Invoke(this, EventArgs.Empty);

                return;
            }

            FeatureDataD3D10XHardwareOptions hardwareOptions = default;

            // A false return from this feature query is handled exactly like a failed creation, so
            // the device is dropped.
            if (!Device.CheckFeatureSupport(Feature.D3D10XHardwareOptions, ref hardwareOptions))
            {
                Invalidate();

                DeviceCreationFailure?.Invoke(this, EventArgs.Empty);

                return;
            }

            // The immediate context is wrapped once; its Lock guards every 2D method below, and
            // its SetViewport is what the Viewport setter calls.
            IC = new DX_Context(this, Device.ImmediateContext);

            // The device is registered only after creation and the feature check have both passed.
            AllDevices.Add(this);

            // A single-threaded factory does no locking of its own, which is why each drawing
            // method takes IC.Lock.
            D2DFactory   = D2D1.D2D1CreateFactory<ID2D1Factory1>(FactoryType.SingleThreaded);
            _dwFactory = DWrite.DWriteCreateFactory<IDWriteFactory>();

            // The Direct2D device sits on the same DXGI device, so 2D and 3D drawing share one GPU
            // device; the temporary DXGI interface is released right after use.
            using (IDXGIDevice dev = Device.QueryInterface<IDXGIDevice>())
            {
                _2D_Device = D2DFactory.CreateDevice(dev);
            }

            // One device context serves all 2D drawing in this class.
            _d2DeviceContext = _2D_Device.CreateDeviceContext(DeviceContextOptions.None);

            // Each blend description is reset to default before use so that no target or flag
            // carries over from the previous state.
            BlendDescription blendDescription = default;

            // Premultiplied-alpha over: result = src + dst * (1 - srcA). Example: src (0.5, 0, 0,
            // 0.5) over dst (0, 0, 1, 1) gives (0.5, 0, 0.5, 1).
            blendDescription.RenderTarget[0] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.One,
                SourceBlendAlpha = Blend.One,
                DestinationBlend = Blend.InverseSourceAlpha,
                DestinationBlendAlpha = Blend.InverseSourceAlpha,
                RenderTargetWriteMask = ColorWriteEnable.All
            };

            // IndependentBlendEnable stays false, so RenderTarget[0] applies to every bound
            // target.
            _additiveOneTarget = Device.CreateBlendState(blendDescription);

            blendDescription = default;

            // Factors One and Zero make the result equal the source, alpha included: blending is
            // on but acts as a plain overwrite.
            blendDescription.RenderTarget[0] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.One,
                SourceBlendAlpha = Blend.One,
                DestinationBlend = Blend.Zero,
                DestinationBlendAlpha = Blend.Zero,
                RenderTargetWriteMask = ColorWriteEnable.All
            };

            _replaceOneTarget = Device.CreateBlendState(blendDescription);

            blendDescription = default;

            // Target 0 composites with premultiplied-alpha over, as in _additiveOneTarget.
            blendDescription.RenderTarget[0] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.One,
                SourceBlendAlpha = Blend.One,
                DestinationBlend = Blend.InverseSourceAlpha,
                DestinationBlendAlpha = Blend.InverseSourceAlpha,
                RenderTargetWriteMask = ColorWriteEnable.All
            };
            // Both factors Zero, so every covered pixel of target 1 becomes zero.
            blendDescription.RenderTarget[1] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.Zero,
                SourceBlendAlpha = Blend.Zero,
                DestinationBlend = Blend.Zero,
                DestinationBlendAlpha = Blend.Zero,
                RenderTargetWriteMask = ColorWriteEnable.All
            };
            // Max ignores the blend factors and keeps the larger value; only red is written, so
            // target 2 holds the running maximum of the red output, e.g. 0.3, then 0.7, then 0.5
            // leave 0.7.
            blendDescription.RenderTarget[2] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Max,
                BlendOperation = BlendOperation.Max,
                SourceBlend = Blend.One,
                DestinationBlend = Blend.One,
                SourceBlendAlpha = Blend.One,
                DestinationBlendAlpha = Blend.One,
                RenderTargetWriteMask = ColorWriteEnable.Red
            };
            // Needed for targets 1 and 2 to use their own descriptions; without it every target
            // would follow RenderTarget[0].
            blendDescription.IndependentBlendEnable = true;

            _additiveTwoTargets = Device.CreateBlendState(blendDescription);

            blendDescription = default;

            // Target 0 composites with over; targets 1 and 2 below are overwritten with the
            // source.
            blendDescription.RenderTarget[0] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.One,
                SourceBlendAlpha = Blend.One,
                DestinationBlend = Blend.InverseSourceAlpha,
                DestinationBlendAlpha = Blend.InverseSourceAlpha,
                RenderTargetWriteMask = ColorWriteEnable.All
            };
            blendDescription.RenderTarget[1] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.One,
                SourceBlendAlpha = Blend.One,
                DestinationBlend = Blend.Zero,
                DestinationBlendAlpha = Blend.Zero,
                RenderTargetWriteMask = ColorWriteEnable.All
            };
            blendDescription.RenderTarget[2] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.One,
                SourceBlendAlpha = Blend.One,
                DestinationBlend = Blend.Zero,
                DestinationBlendAlpha = Blend.Zero,
                RenderTargetWriteMask = ColorWriteEnable.All
            };
            blendDescription.IndependentBlendEnable = true;

            _addReplaceReplace = Device.CreateBlendState(blendDescription);

            blendDescription = default;

            // Target 0 sums all fragments with One and One, so colour and alpha accumulate
            // regardless of draw order, e.g. alphas 0.4 and 0.3 add to 0.7.
            blendDescription.RenderTarget[0] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.One,
                SourceBlendAlpha = Blend.One,
                DestinationBlend = Blend.One,
                DestinationBlendAlpha = Blend.One,
                RenderTargetWriteMask = ColorWriteEnable.All
            };
            // Result = dst * (1 - src) on red only, a running product that does not depend on draw
            // order: starting from 1, fragments writing 0.5 and 0.4 leave 1 * 0.5 * 0.6 = 0.3.
            // Alpha factors are set, but the write mask excludes alpha.
            blendDescription.RenderTarget[1] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.Zero,
                SourceBlendAlpha = Blend.Zero,
                DestinationBlend = Blend.InverseSourceColor,
                DestinationBlendAlpha = Blend.Zero,
                RenderTargetWriteMask = ColorWriteEnable.Red
            };
            // Same running maximum on red as target 2 of _additiveTwoTargets.
            blendDescription.RenderTarget[2] = new RenderTargetBlendDescription()
            {
                BlendEnable = true,
                BlendOperationAlpha = BlendOperation.Max,
                BlendOperation = BlendOperation.Max,
                SourceBlend = Blend.One,
                DestinationBlend = Blend.One,
                SourceBlendAlpha = Blend.One,
                DestinationBlendAlpha = Blend.One,
                RenderTargetWriteMask = ColorWriteEnable.Red
            };
            blendDescription.IndependentBlendEnable = true;

            _approximateOIT = Device.CreateBlendState(blendDescription);

            // Wrap repeats the texture. MinLOD and MaxLOD of 0 limit sampling to the top mip
            // level, MaxAnisotropy is not used by a linear filter, and the border colour is not
            // used in wrap mode.
            Sampler = new(this, new SamplerDescription()
            {
                AddressU       = TextureAddressMode.Wrap,
                AddressV       = TextureAddressMode.Wrap,
                AddressW       = TextureAddressMode.Wrap,
                BorderColor    = Colors.White,
                ComparisonFunc = ComparisonFunction.Never,
                Filter         = Filter.MinMagMipLinear,
                MaxAnisotropy  = 0,
                MaxLOD         = 0,
                MinLOD         = 0,
                MipLODBias     = 0
            });

            // Border addressing returns the black border colour for coordinates outside 0..1, so
            // sampling past the edges yields black.
            BlackSampler = new(this, new SamplerDescription()
            {
                AddressU       = TextureAddressMode.Border,
                AddressV       = TextureAddressMode.Border,
                AddressW       = TextureAddressMode.Border,
                BorderColor    = Colors.Black,
                ComparisonFunc = ComparisonFunction.Never,
                Filter         = Filter.MinMagMipLinear,
                MaxAnisotropy  = 0,
                MaxLOD         = 0,
                MinLOD         = 0,
                MipLODBias     = 0
            });

            // Clamp repeats the edge texel beyond 0..1; the border colour is not used in this
            // mode.
            ClampedSampler = new(this, new SamplerDescription()
            {
                AddressU       = TextureAddressMode.Clamp,
                AddressV       = TextureAddressMode.Clamp,
                AddressW       = TextureAddressMode.Clamp,
                BorderColor    = new Color4(0, 0, 0, 0),
                ComparisonFunc = ComparisonFunction.Never,
                Filter         = Filter.MinMagMipLinear,
                MaxAnisotropy  = 0,
                MaxLOD         = 0,
                MinLOD         = 0,
                MipLODBias     = 0
            });

            // With no culling, both windings draw. Depth clipping is off, so geometry outside the
            // near and far planes is not clipped, and the scissor test discards pixels outside the
            // bound scissor rectangle.
            RS_Fill = Device.CreateRasterizerState(new RasterizerDescription
            {
                CullMode = CullMode.None, FrontCounterClockwise = true, FillMode = Vortice.Direct3D11.FillMode.Solid,
                DepthClipEnable = false, MultisampleEnable = true, ScissorEnable = true
            });

            // Identical to RS_Fill except that triangles are drawn as edges only.
            RS_WireFrame = Device.CreateRasterizerState(new RasterizerDescription
            {
                CullMode = CullMode.None, FrontCounterClockwise = true, FillMode = Vortice.Direct3D11.FillMode.Wireframe,
                DepthClipEnable = false, MultisampleEnable = true, ScissorEnable = true
            });

            // The depth test always passes and depth is written, so the last fragment drawn wins.
            // Stencil is off, so the stencil masks have no effect here or in the states below.
            DSS4Always = Device.CreateDepthStencilState(new DepthStencilDescription()
            {
                DepthEnable      = true,
                DepthFunc        = ComparisonFunction.Always,
                DepthWriteMask   = DepthWriteMask.All,
                StencilEnable    = false,
                StencilReadMask  = 0xff,
                StencilWriteMask = 0xff
            });

            // Opaque pass: nearer fragments pass and write depth, and a fragment at equal depth
            // fails.
            DSS4Opaque = Device.CreateDepthStencilState(new DepthStencilDescription()
            {
                DepthEnable      = true,
                DepthFunc        = ComparisonFunction.Less,
                DepthWriteMask   = DepthWriteMask.All,
                StencilEnable    = false,
                StencilReadMask  = 0xff,
                StencilWriteMask = 0xff
            });

            // Tests with LessEqual but never writes depth, so a later pass at exactly the same
            // depth still passes.
            DSS4LessEqual = Device.CreateDepthStencilState(new DepthStencilDescription()
            {
                DepthEnable      = true,
                DepthFunc        = ComparisonFunction.LessEqual,
                DepthWriteMask   = DepthWriteMask.Zero,
                StencilEnable    = false,
                StencilReadMask  = 0xff,
                StencilWriteMask = 0xff
            });

            // Transparent geometry is hidden behind opaque depth but writes no depth, so
            // transparent surfaces never occlude one another through the depth buffer.
            DSS4Transparent = Device.CreateDepthStencilState(new DepthStencilDescription()
            {
                DepthEnable      = true,
                DepthFunc        = ComparisonFunction.Less,
                DepthWriteMask   = DepthWriteMask.Zero,
                StencilEnable    = false,
                StencilReadMask  = 0xff,
                StencilWriteMask = 0xff
            });
        }

        public IDXGISwapChain1? SwapChain     => _swapChain;
        public ID2D1DeviceContext? D2DeviceContext => _d2DeviceContext;

        /// <summary>
        /// Assigned in the constructor and cleared in Dispose; stays null if construction stopped
        /// early.
        /// </summary>
        public ID2D1Factory1? D2DFactory { get; private set; }
        public IDXGIDevice?   DXGI_Device { get; private set; }

        /// <summary>
        /// True while a swap chain or view sizes are set; only SetSwapChain and SetViewSizes update
        /// it.
        /// </summary>
        public bool CanRender { get; private set; }
        public ID3D11BlendState? AdditiveOneTarget   => _additiveOneTarget;
        public ID3D11BlendState? AdditiveTwoTargets  => _additiveTwoTargets;
        public ID3D11BlendState? AddReplaceReplace   => _addReplaceReplace;
        public ID3D11BlendState? ApproximateOIT      => _approximateOIT;
        public ID3D11BlendState? ReplaceOneTarget    => _replaceOneTarget;

        public Viewport Viewport
        {
            get => _viewport;

            set
            {
                // A zero or negative width or height is ignored without error, and the previous
                // viewport stays in place.
                if (value.Width <= 0 || value.Height <= 0)
                {
                    return;
                }

                _viewport = value;

                // Applied to the immediate context at once, so every accepted assignment affects
                // later draws.
                IC.SetViewport(Viewport);
            }
        }

        /// <summary>
        /// Stores the reference without disposing any swap chain held before; null clears it, and
        /// CanRender then depends only on view sizes.
        /// </summary>
        public void SetSwapChain(IDXGISwapChain1? swapChain)
        {
            _swapChain = swapChain;

            CanRender = (null != _swapChain) || _viewSizes != null;
        }

        /// <summary>
        /// View sizes allow rendering without a swap chain. Example: (800, 600, z) gives a viewport
        /// at 0,0 of 800 by 600 with depth 0 to 1; null leaves the viewport unchanged.
        /// </summary>
        public void SetViewSizes(Int3? viewSizes)
        {
            _viewSizes = viewSizes;
            CanRender = (null != _swapChain) || _viewSizes != null;

            if (_viewSizes != null)
            {
                // A width or height of 0 reaches the setter and is ignored there.
                Viewport = new Viewport(0, 0, _viewSizes.Value.X, _viewSizes.Value.Y, 0, 1);
            }

        }

        /// <summary>
        /// Releases objects in dependency order, with the Direct2D context before its device and
        /// the factories last. An exception in any step is logged and skips the rest of the block,
        /// but base.Dispose still runs.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                DSS4Always.Dispose();
                DSS4Opaque.Dispose();
                DSS4LessEqual.Dispose();
                DSS4Transparent.Dispose();

                RS_Fill.Dispose();
                RS_WireFrame.Dispose();

                Sampler.Dispose();
                BlackSampler.Dispose();
                ClampedSampler.Dispose();

                // Setting the nullable fields to null makes a second Dispose skip them; the
                // readonly states above are not cleared.
                _additiveOneTarget?.Dispose();      _additiveOneTarget = null;
                _replaceOneTarget?.Dispose();      _replaceOneTarget = null;
                _additiveTwoTargets?.Dispose();        _additiveTwoTargets = null;
                _addReplaceReplace?.Dispose();    _addReplaceReplace = null;
                _approximateOIT?.Dispose();       _approximateOIT = null;
                _d2DeviceContext?.Dispose();      _d2DeviceContext = null;
                _2D_Device?.Dispose();    _2D_Device = null;
                DXGI_Device?.Dispose();      DXGI_Device = null;
                _swapChain?.Dispose();         _swapChain = null;
                _dwFactory?.Dispose();     _dwFactory = null;

                D2DFactory?.Dispose(); D2DFactory = null;
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }

            base.Dispose();
        }

        /// <summary>
        /// Begin2D and End2D bracket all Fill/Draw/Text calls on the Direct2D context and take the
        /// same lock as those methods.
        /// </summary>
        public void Begin2D()
        {
            lock (IC.Lock)
            {
                _d2DeviceContext!.BeginDraw();
            }
        }

        public void End2D()
        {
            lock (IC.Lock)
            {
                _d2DeviceContext!.EndDraw();
            }
        }

        public void FillEllipse(Ellipse e, Color4 c)
        {
            // Like each drawing method here, it returns without drawing when alpha is zero or
            // below and creates a brush that is disposed when the lock is released.
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                _d2DeviceContext!.FillEllipse(e, brush);
            }
        }

        public void FillRing(Ellipse e1, Ellipse e2, Color4 c)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);
                using ID2D1EllipseGeometry ego1 = D2DFactory!.CreateEllipseGeometry(e1);
                using ID2D1EllipseGeometry ego2 = D2DFactory!.CreateEllipseGeometry(e2);
                using ID2D1GeometryGroup grp = D2DFactory!.CreateGeometryGroup(
                    FillMode.Alternate, [ego1, ego2]
                );

                // Alternate fill paints where an odd number of the ellipses overlap, so with e2
                // inside e1 only the band between them is filled. Example: concentric radii 10 and
                // 6 give a ring 4 units wide.
                _d2DeviceContext!.FillGeometry(grp, brush);
            }
        }

        /// <summary>
        /// Strokes only the outline, centred on the ellipse edge; strokeWidth defaults to 1.
        /// </summary>
        public void DrawEllipse(Ellipse e, Color4 c, float strokeWidth = 1f)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                _d2DeviceContext!.DrawEllipse(e, brush, strokeWidth);
            }
        }

        public void FillRectangle(RectangleF r, Color4 c)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                _d2DeviceContext!.FillRectangle(r, brush);
            }
        }

        /// <summary>
        /// No stroke width is passed, so Direct2D's default width of 1 applies.
        /// </summary>
        public void DrawRectangle(RectangleF r, Color4 c)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                _d2DeviceContext!.DrawRectangle(r, brush);
            }
        }

        public void DrawRectangle(RectangleF r, Color4 c, float strokeWidth)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                _d2DeviceContext!.DrawRectangle(r, brush, strokeWidth);
            }
        }

        public void DrawLine(Vector2 p1, Vector2 p2, Color4 c, float strokeWidth = 1.0f)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                _d2DeviceContext!.DrawLine(p1, p2, brush, strokeWidth);
            }
        }

        public void DrawBeziers(Vector2[] ps, Color4 c, float strokeWidth = 1.0f)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                using (ID2D1PathGeometry pathGeometry = D2DFactory!.CreatePathGeometry())
                {
                    using (ID2D1GeometrySink sink = pathGeometry.Open())
                    {
                        // Expects 1 + 3k points: ps[0] starts the figure, and each following
                        // triple is one cubic segment with two control points and an end point.
                        // The i += 2 plus the loop increment advance by 3, so with 7 points i
                        // visits 0, 1 and 4, then stops at 7. Other lengths index past the end.
                        for (int i = 0; i < ps.Length; i++)
                        {
                            Vector2 p = ps[i];

                            if (i != 0)
                            {
                                sink.AddBezier(new BezierSegment()
                                {
                                    Point1 = p,
                                    Point2 = ps[i + 1],
                                    Point3 = ps[i + 2]
                                });

                                i += 2;
                            }
                            else
                            {
                                sink.BeginFigure(p, FigureBegin.Hollow);
                            }
                        }

                        // Open end: the last point is not joined back to ps[0].
                        sink.EndFigure(Vortice.Direct2D1.FigureEnd.Open);
                        sink.Close();
                    }

                    _d2DeviceContext!.DrawGeometry(pathGeometry, brush, strokeWidth);
                }
            }
        }

        public void DrawLines(Vector2[] ps, Color4 c, float strokeWidth = 1.0f)
        {
            // Length is checked before alpha: two points go to DrawLine, which checks alpha
            // itself, and zero or one point draws nothing.
            if (ps.Length == 2)
            {
                DrawLine(ps[0], ps[1], c, strokeWidth);
                return;
            }
            else if (ps.Length < 3)
            {
                return;
            }
            else if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                using ID2D1PathGeometry pathGeometry = D2DFactory!.CreatePathGeometry();
                using (ID2D1GeometrySink sink = pathGeometry.Open())
                {
                    bool isBegin = false;

                    // The first point begins a hollow figure, and each later point adds a straight
                    // segment, giving an open polyline.
                    foreach (Vector2 p in ps)
                    {
                        if (false == isBegin)
                        {
                            sink.BeginFigure(p, FigureBegin.Hollow);
                        }
                        else
                        {
                            sink.AddLine(p);
                        }

                        isBegin = true;
                    }

                    sink.EndFigure(Vortice.Direct2D1.FigureEnd.Open);
                    sink.Close();
                }

                _d2DeviceContext!.DrawGeometry(pathGeometry, brush, strokeWidth);
            }
        }

        public void DrawInvisibleLine(Vector2 p1, Vector2 p2, Color4 c, float strokeWidth = 1.0f)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);
                using ID2D1StrokeStyle       strokStyle = D2DFactory!.CreateStrokeStyle(
                    new StrokeStyleProperties { DashStyle = DashStyle.Custom }, [4f, 4f]
                );

                // Custom dash array {4, 4}: dash and gap lengths are multiples of the stroke
                // width, so a width of 2 gives 8-unit dashes and 8-unit gaps.
                _d2DeviceContext!.DrawLine(p1, p2, brush, strokeWidth, strokStyle);
            }
        }

        public void DrawArrow(Vector2 p1, Vector2 p2, Color4 c)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                // diff points from the tip p2 back toward p1, so theta is the direction in which
                // the head's sides open. If p1 equals p2, Atan2(0, 0) is 0 and the head opens
                // along +X.
                var diff = p1 - p2;
                var theta = Math.Atan2(diff.Y, diff.X);

                // The sides run 20 units from p2 at theta ± 15 degrees. Example: p1 (0, 0) and p2
                // (100, 0) give theta = π and head corners (80.68, -5.18) and (80.68, 5.18).
                Vector2 arrowHead0 = p2 + new Vector2((float)Math.Cos(theta + ArrowHeadAngle), (float)Math.Sin(theta + ArrowHeadAngle)) * ArrowHeadHeight;
                Vector2 arrowHead1 = p2 + new Vector2((float)Math.Cos(theta - ArrowHeadAngle), (float)Math.Sin(theta - ArrowHeadAngle)) * ArrowHeadHeight;
                // The shaft end is pulled back 0.95 * 20 = 19 units from the tip, to (81, 0) in
                // that example. This is just inside the triangle's base at x 80.68, so the head
                // covers the end of the shaft.
                Vector2 p2Ext      = p2 + new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta)) * ArrowHeadHeight * 0.95f;
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                // The shaft uses the default stroke width of 1.
                _d2DeviceContext!.DrawLine(p1, p2Ext, brush);

                using (ID2D1PathGeometry pathGeometry = D2DFactory!.CreatePathGeometry())
                {
                    using (ID2D1GeometrySink sink = pathGeometry.Open())
                    {
                        sink.SetFillMode(FillMode.Alternate);
                        // Triangle from the tip to both corners, closed back to the tip and
                        // filled.
                        sink.BeginFigure(p2, FigureBegin.Filled);
                        sink.AddLine(arrowHead0);
                        sink.AddLine(arrowHead1);
                        sink.EndFigure(Vortice.Direct2D1.FigureEnd.Closed);
                        sink.Close();
                    }

                    _d2DeviceContext!.FillGeometry(pathGeometry, brush);
                }
            }
        }

        public void FillPolygon(Vector2[] ps, Color4 c)
        {
            // Two points fall back to a 1-unit line; fewer than two draw nothing.
            if (ps.Length == 2)
            {
                DrawLine(ps[0], ps[1], c, 1.0f);
                return;
            }
            else if (ps.Length < 3)
            {
                return;
            }
            else if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                using (ID2D1PathGeometry pathGeometry = D2DFactory!.CreatePathGeometry())
                {
                    using (ID2D1GeometrySink sink = pathGeometry.Open())
                    {
                        // Alternate fill: for a self-intersecting outline, regions enclosed an
                        // even number of times stay empty, e.g. the centre of a five-point star
                        // drawn as one path.
                        sink.SetFillMode(FillMode.Alternate);

                        bool isBegin = false;

                        foreach (Vector2 p in ps)
                        {
                            if (isBegin)
                            {
                                sink.AddLine(p);
                            }
                            else
                            {
                                sink.BeginFigure(p, FigureBegin.Filled);
                            }

                            isBegin = true;
                        }

                        // Closed, so the last point is joined back to the first even when the
                        // caller does not repeat it.
                        sink.EndFigure(Vortice.Direct2D1.FigureEnd.Closed);
                        sink.Close();
                    }

                    _d2DeviceContext!.FillGeometry(pathGeometry, brush);
                }
            }
        }

        public void DrawPolygon(Vector2[] ps, Color4 c, float strokeWidth = 1.0f, bool closed = true)
        {
            if (ps.Length == 2)
            {
                DrawLine(ps[0], ps[1], c, strokeWidth);
                return;
            }
            else if (ps.Length < 3)
            {
                return;
            }
            else if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                using (ID2D1PathGeometry pathGeometry = D2DFactory!.CreatePathGeometry())
                {
                    using (ID2D1GeometrySink sink = pathGeometry.Open())
                    {
                        // The fill mode and the Filled begin matter only for filling; DrawGeometry
                        // below strokes the outline only.
                        sink.SetFillMode(FillMode.Alternate);
                        bool isBegin = false;

                        foreach (Vector2 p in ps)
                        {
                            if (isBegin)
                            {
                                sink.AddLine(p);
                            }
                            else
                            {
                                sink.BeginFigure(p, FigureBegin.Filled);
                            }

                            isBegin = true;
                        }

                        // closed decides whether a final edge returns to ps[0].
                        sink.EndFigure
                        (
                            closed ?
                            Vortice.Direct2D1.FigureEnd.Closed :
                            Vortice.Direct2D1.FigureEnd.Open
                        );

                        sink.Close();
                    }

                    _d2DeviceContext!.DrawGeometry(pathGeometry, brush, strokeWidth);
                }
            }
        }

        public void DrawInvisibleLines(Vector2[] ps, Color4 c, float strokeWidth = 1.0f)
        {
            // Two points fall back to DrawLine, which draws a solid line rather than a dashed one.
            if (ps.Length == 2)
            {
                DrawLine(ps[0], ps[1], c, strokeWidth);
                return;
            }
            else if (ps.Length < 3)
            {
                return;
            }
            else if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);

                using ID2D1PathGeometry pathGeometry = D2DFactory!.CreatePathGeometry();
                using ID2D1StrokeStyle  strokStyle = D2DFactory!.CreateStrokeStyle(
                    new StrokeStyleProperties { DashStyle = DashStyle.Custom }, [4f, 4f]
                );
                using (ID2D1GeometrySink sink = pathGeometry.Open())
                {
                    bool isBegin = false;

                    foreach (Vector2 p in ps)
                    {
                        if (isBegin)
                        {
                            sink.AddLine(p);
                        }
                        else
                        {
                            sink.BeginFigure(p, FigureBegin.Hollow);
                        }

                        isBegin = true;
                    }

                    sink.EndFigure(Vortice.Direct2D1.FigureEnd.Open);
                    sink.Close();
                }

                // Same {4, 4} dash pattern as DrawInvisibleLine, applied along the whole open
                // polyline.
                _d2DeviceContext!.DrawGeometry(pathGeometry, brush, strokeWidth, strokStyle);
            }
        }

        public void DrawText(
            string text, string font, float size, float dpiScale,
            RectangleF r, Color4 c,
            TextAlignment horizontal = TextAlignment.Leading,
            ParagraphAlignment vertical = ParagraphAlignment.Near,
            FontStyle fs = FontStyle.Normal,
            WordWrapping ww = WordWrapping.NoWrap
        )
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                using var brush = _d2DeviceContext!.CreateSolidColorBrush(c);
                // Font size is scaled by dpiScale, e.g. size 12 at dpiScale 1.5 gives 18.
                using var textFormat = _dwFactory!.CreateTextFormat(font, FontWeight.Normal, fs, FontStretch.Normal, size * dpiScale);

                textFormat.TextAlignment = horizontal;
                textFormat.ParagraphAlignment = vertical;
                textFormat.WordWrapping = ww;

                // The layout box is r's width and height, and alignment and wrapping apply inside
                // it; dpiScale is passed as pixels per DIP for GDI-compatible glyph placement.
                using var layout = _dwFactory!.CreateGdiCompatibleTextLayout(text, text.Length,
                    textFormat, r.Width, r.Height, dpiScale);

                // Drawn with the layout's top-left corner at r's location.
                _d2DeviceContext!.DrawTextLayout(new(r.Location.X, r.Location.Y), layout, brush);
            }
        }

        public RectangleF MeasureText(
            string text, string font, float size, float dpiScale,
            TextAlignment horizontal = TextAlignment.Leading,
            ParagraphAlignment vertical = ParagraphAlignment.Near,
            FontStyle fs = FontStyle.Normal
        )
        {
            lock (IC.Lock)
            {
                using var textFormat = _dwFactory!.CreateTextFormat(font, FontWeight.Normal, fs, FontStretch.Normal, size * dpiScale);

                textFormat.TextAlignment = horizontal;
                textFormat.ParagraphAlignment = vertical;
                // No wrapping and an unbounded box, so each line is measured at its natural width.
                textFormat.WordWrapping = WordWrapping.NoWrap;

                using var layout = _dwFactory!.CreateGdiCompatibleTextLayout(text, text.Length,
                    textFormat, float.MaxValue, float.MaxValue, dpiScale);

                // Only width and height are returned, at the origin; the alignment options move
                // text within the huge box but do not change its size. DirectWrite's metric width
                // leaves out trailing whitespace.
                return new(0, 0, layout.Metrics.Width, layout.Metrics.Height);
            }
        }

        public void FillBrushing(Vector2[] brushNodes, int brushSize, Color4 c)
        {
            if (c.A <= 0)
            {
                return;
            }

            lock (IC.Lock)
            {
                // Uses the context's own factory so that the circles and the group come from the
                // factory that created the context, as a geometry group requires.
                ID2D1Factory            factory = _d2DeviceContext!.Factory;
                ID2D1Geometry[] geometries = new ID2D1Geometry[brushNodes.Length];

                try
                {
                    // One circle of radius brushSize per node, e.g. brushSize 5 gives circles 10
                    // units across.
                    for (int i = 0; i < brushNodes.Length; i++)
                    {
                        Vector2 node = brushNodes[i];

                        geometries[i] = factory.CreateEllipseGeometry(
                            new Ellipse()
                            {
                                Point   = node,
                                RadiusX = brushSize,
                                RadiusY = brushSize
                            }
                        );
                    }

                    using ID2D1SolidColorBrush brush = _d2DeviceContext!.CreateSolidColorBrush(c);
                    using ID2D1GeometryGroup   grp   = factory.CreateGeometryGroup(FillMode.Winding, geometries);

                    // Winding fill turns overlapping circles into one solid union, where Alternate
                    // would leave overlaps empty. Filling the group once also keeps overlaps from
                    // being blended twice when the colour is translucent.
                    _d2DeviceContext!.FillGeometry(grp, brush);
                }
                finally
                {
                    // The circle geometries are released whether or not the fill succeeded.
                    foreach (var g in geometries)
                    {
                        g.Dispose();
                    }
                }
            }
        }
    }
}
