/*
 * Scans barcodes from a live camera feed and shows the feed in a preview image. StartScanningAsync
 * creates a CameraHelper, starts capture and subscribes to its frames. Each frame is converted to
 * premultiplied BGRA8, decoded by the ZXing reader, and any decoded text is passed to the stored
 * callback; the frame is then shown in the preview on the UI thread. StopScanningAsync undoes all
 * of this on the UI thread, and _isAnalyzing stops repeated starts or stops from acting twice.
 */
using CommunityToolkit.WinUI;
using CommunityToolkit.WinUI.Helpers;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using ZXing.SkiaSharp;

namespace Dental.Utils.UserControls;

public partial class ScannerControl : UserControl
{
    private bool _isAnalyzing;
    private SoftwareBitmapSource _softwareBitmapSource;
    private CameraHelper _camera;
    private Action<Result> _action;
    private readonly BarcodeReader _reader;
    private SoftwareBitmap _previousFrame;

    public ScannerControl()
    {
        InitializeComponent();

        _reader = new BarcodeReader();
    }

    public bool IsAnalyzing => _isAnalyzing;

    /// <summary>
    /// Fire-and-forget wrapper: being async void, callers cannot await it or catch its exceptions.
    /// </summary>
    public async void StartScanning(Action<Result> a)
    {
        await StartScanningAsync(a);
    }

    public async Task StartScanningAsync(Action<Result> a)
    {
        // The callback is stored before the guard, so calling this while scanning already runs
        // only swaps the receiver of results.
        _action = a;

        if (_isAnalyzing)
        { 
            //no need start camera again
            return;
        }
        
        _isAnalyzing = true;
        
        var camera = _camera = new CameraHelper();

        var startResult = await camera.InitializeAndStartCaptureAsync();
        // If another start replaced _camera during the await, this call returns early and leaves
        // the newer instance in charge.
        if (_camera != camera)
            return;

        if (startResult != CameraHelperResult.Success)
        {
            // Resetting the state lets a later call try to start the camera again.
            _isAnalyzing = false;
            _camera = null;
            await camera.CleanUpAsync();
            camera.Dispose();
            return;
        }

        camera.FrameArrived += Camera_FrameArrived;

        // Display the last frame on a picture element
        _softwareBitmapSource = new SoftwareBitmapSource();

        // Update UI thread with SoftwareBitmap
        ImagePreview.Source = _softwareBitmapSource;
    }

    private void Camera_FrameArrived(object a, FrameEventArgs e)
    {
        try
        {
            SoftwareBitmap sb = e.VideoFrame.SoftwareBitmap;

            if (sb is null)
                return;

            // The decoder below is told the data is BGRA32, so every other format, and straight
            // alpha, is converted first.
            if (sb.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || sb.BitmapAlphaMode == BitmapAlphaMode.Straight)
                sb = SoftwareBitmap.Convert(sb, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

            Graphics.SoftwareImage4 f = new(null, sb.PixelWidth, sb.PixelHeight, null);

            sb.CopyToBuffer(f.Data.AsBuffer());

            var r = _reader.Decode(f.Data, f.Width, f.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);

            if (r is not null)
            {
                // This runs on the frame thread, not the UI thread, and for every frame that
                // decodes, so the same code can be reported many times.
                _action?.Invoke(new Result(r.Text));
            }


            // Update the displayed results on the UI thread.
            DispatcherQueue.EnqueueAsync(async () =>
            {
                // Update the display with the SoftwareBitmap from SoftwareBitmapSource.
                if (_softwareBitmapSource is not null)
                    await _softwareBitmapSource.SetBitmapAsync(sb);

#pragma warning disable VSTHRD103 // Call async methods when in an async method // deliberate sync (QueueTimer thread) and async (UI thread)

                // The new frame stays referenced while it is displayed, and the frame it replaces
                // is disposed.
                Interlocked.Exchange(ref _previousFrame, sb)?.Dispose();

#pragma warning restore VSTHRD103 // Call async methods when in an async method
            });
        }
        catch
        {
        }
    }

    public async void StopScanning()
    {
        await StopScanningAsync();
    }

    public async Task StopScanningAsync()
    {
        // Stop the barcode scanner...

        if (!_isAnalyzing)
            return;

        _isAnalyzing = false;

        // Teardown runs on the UI thread because it clears the preview image's source.
        await DispatcherQueue.EnqueueAsync(async () =>
        {
            ImagePreview.Source = null;

            _softwareBitmapSource?.Dispose();
            _softwareBitmapSource = null;

            _camera.FrameArrived -= Camera_FrameArrived;
            await _camera.CleanUpAsync();

            _camera?.Dispose();
            _camera = null;

            Interlocked.Exchange(ref _previousFrame, null)?.Dispose();
        });
    }

    public class Result
    {
        public readonly string Text;

        public Result(string text)
        {
            Text = text;
        }
    }
}

/// <summary>
/// Fixes the view-model type argument of TypedUserControl so that derived controls need none.
/// </summary>
public abstract class ScannerSelectionControlT : Controls.TypedUserControl<ViewModels.ExternalSoftwareViewModelBase>
{
    protected ScannerSelectionControlT() : base(false, false)
    {

    }
}
