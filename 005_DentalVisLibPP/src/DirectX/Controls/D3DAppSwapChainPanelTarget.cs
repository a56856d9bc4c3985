using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.VisLibPP.DirectX._2D;
using Microsoft.UI.Xaml.Controls;
using Vortice.DXGI;
using Vortice.Mathematics;

namespace Dental.VisLibPP.DirectX.Controls
{
    /// <summary>
    /// Base of the 3D application: the Direct3D device and a swap chain shown in a WinUI
    /// SwapChainPanel, the back and depth buffers sized to the panel (or to ScreenshotResolution
    /// while one is set), and the device and size dependent resource hooks. Without a panel the
    /// target renders off screen.
    /// </summary>
    public abstract class D3DAppSwapChainPanelTarget : D3DApplicationBase, IDisposable
    {
        private readonly SwapChainPanel _panel;
        private ISwapChainPanelNative _panelNative;
        private Int3? _screenshotResolution;

        /// <summary>
        /// Held while a frame is drawn and while buffers are resized or released.
        /// </summary>
        public readonly object RenderLock = new();

        public readonly SafeDisposedHandle<DX_Texture2D_RT<int>> BackBuffer = new();
        public readonly SafeDisposedHandle<DX_Texture2D_DS<float>> DepthBuffer = new();

        protected D3DAppSwapChainPanelTarget()
        {
            Device = new DX_SwapchainDevice();
            if (!Device.Invalid)
                CreateDeviceDependentResources();
        }

        protected D3DAppSwapChainPanelTarget(SwapChainPanel panel) : this()
        {
            _panel = panel;
            if (_panel == null)
                return;
            _panel.SizeChanged += (_, _) => SizeChanged(false);
            _panel.CompositionScaleChanged += (_, _) => SizeChanged(true);
            SizeChanged(true);
        }

        public DX_SwapchainDevice Device { get; }

        public DX_Context ImmediateContext => Device.IC;

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Physical pixels per view pixel of the panel.
        /// </summary>
        public float DPIScale { get; protected set; } = 1f;

        public bool IsDisposed { get; private set; }

        public bool IsDisposing { get; private set; }

        /// <summary>
        /// While set, the buffers have this size (X by Y) instead of the panel's, for screenshots;
        /// setting or clearing it resizes them.
        /// </summary>
        public Int3? ScreenshotResolution
        {
            get => _screenshotResolution;
            set
            {
                _screenshotResolution = value;
                SizeChanged(false);
            }
        }

        protected abstract Task RestoreVisibilityAsync();

        /// <summary>
        /// Makes the resources that live as long as the device.
        /// </summary>
        protected virtual void CreateDeviceDependentResources()
        {
        }

        /// <summary>
        /// Makes the resources that depend on Width and Height; the back and depth buffers exist
        /// when this runs.
        /// </summary>
        protected virtual void CreateSizeDependentResources()
        {
        }

        /// <summary>
        /// Releases what can be made again when the application is suspended.
        /// </summary>
        protected virtual void CleanupOnSuspension()
        {
            lock (RenderLock)
            {
                BackBuffer.Value = null;
                DepthBuffer.Value = null;
            }
        }

        /// <summary>
        /// Takes the panel's (or the screenshot) size, resizes the swap chain and remakes the size
        /// dependent resources. compositionScaleChanged also rereads the panel's DPI scale.
        /// </summary>
        public void SizeChanged(bool compositionScaleChanged)
        {
            if (IsDisposed || Device.Invalid)
                return;

            if (compositionScaleChanged && _panel != null)
                DPIScale = _panel.CompositionScaleX;

            int width, height;
            if (_screenshotResolution is { } ssr)
            {
                width = ssr.X;
                height = ssr.Y;
            }
            else if (_panel != null)
            {
                width = (int)Math.Round(_panel.ActualWidth * DPIScale);
                height = (int)Math.Round(_panel.ActualHeight * DPIScale);
            }
            else
            {
                return;
            }

            width = Math.Max(width, 1);
            height = Math.Max(height, 1);

            lock (RenderLock)
            {
                Width = width;
                Height = height;
                BackBuffer.Value = null;
                DepthBuffer.Value = null;

                if (_panel != null && _screenshotResolution == null)
                {
                    var swapChain = Device.SwapChain;
                    if (swapChain == null)
                    {
                        swapChain = CreateSwapChain(width, height);
                        Device.SetSwapChain(swapChain);
                        _panelNative ??= GetPanelNative(_panel);
                        _panelNative.SetSwapChain(swapChain);
                    }
                    else
                    {
                        swapChain.ResizeBuffers(2, (uint)width, (uint)height, Format.B8G8R8A8_UNorm, SwapChainFlags.None);
                    }
                    BackBuffer.Value = new DX_Texture2D_RT<int>(ImmediateContext, Format.B8G8R8A8_UNorm, width, height, swapChain);
                    Device.SetViewSizes(null);
                    Device.Viewport = new Viewport(0, 0, width, height, 0, 1);
                }
                else
                {
                    BackBuffer.Value = new DX_Texture2D_RT<int>(ImmediateContext, Format.B8G8R8A8_UNorm, width, height);
                    Device.SetViewSizes(new Int3(width, height, 0));
                }
                DepthBuffer.Value = new DX_Texture2D_DS<float>(ImmediateContext, Format.D32_Float, width, height, 1);
            }

            CreateSizeDependentResources();
        }

        /// <summary>
        /// The panel's native interface, through which a swap chain is attached to it.
        /// </summary>
        private static ISwapChainPanelNative GetPanelNative(SwapChainPanel panel)
        {
            var unknown = ((WinRT.IWinRTObject)panel).NativeObject.ThisPtr;
            Marshal.ThrowExceptionForHR(Marshal.QueryInterface(unknown, typeof(ISwapChainPanelNative).GUID, out var native));
            return new ISwapChainPanelNative(native);
        }

        private IDXGISwapChain1 CreateSwapChain(int width, int height)
        {
            using var dxgiDevice = Device.Device.QueryInterface<IDXGIDevice>();
            using var adapter = dxgiDevice.GetAdapter();
            using var factory = adapter.GetParent<IDXGIFactory2>();
            var desc = new SwapChainDescription1
            {
                Width = (uint)width,
                Height = (uint)height,
                Format = Format.B8G8R8A8_UNorm,
                BufferCount = 2,
                BufferUsage = Usage.RenderTargetOutput,
                SampleDescription = new SampleDescription(1, 0),
                Scaling = Scaling.Stretch,
                SwapEffect = SwapEffect.FlipSequential,
                AlphaMode = AlphaMode.Premultiplied,
            };
            return factory.CreateSwapChainForComposition(Device.Device, desc);
        }

        /// <summary>
        /// Raised once when the device is found removed after a frame is shown.
        /// </summary>
        public event EventHandler DeviceFailed;

        private bool _deviceFailed;

        /// <summary>
        /// Shows the drawn frame in the panel.
        /// </summary>
        public void Present()
        {
            if (IsDisposed || _screenshotResolution != null)
                return;
            ImmediateContext?.Present(Device.SwapChain);
            if (!_deviceFailed && Device.Device.DeviceRemovedReason.Failure)
            {
                _deviceFailed = true;
                DeviceFailed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (IsDisposed)
                return;
            IsDisposing = true;
            lock (RenderLock)
            {
                BackBuffer.Dispose();
                DepthBuffer.Dispose();
                _panelNative?.Dispose();
                if (disposeManagedResources)
                    Device.Dispose();
                IsDisposed = true;
            }
            IsDisposing = false;
        }
    }
}
