// Stand-in for CommunityToolkit.WinUI.Helpers.CameraHelper (not served): a camera is a device this
// stand-in never opens, so capture starts (reported as Success) with no frame source and FrameArrived
// is never raised.
using System;
using System.Threading.Tasks;
using Windows.Media;

namespace CommunityToolkit.WinUI.Helpers
{
    public class CameraHelper : IDisposable
    {
        /// <summary>Raised for each frame the camera delivers.</summary>
        public event EventHandler<FrameEventArgs> FrameArrived;

        public Task<CameraHelperResult> InitializeAndStartCaptureAsync() => Task.FromResult(CameraHelperResult.Success);

        public Task CleanUpAsync() => Task.CompletedTask;

        public void Dispose()
        {
        }
    }

    public enum CameraHelperResult
    {
        Success,
    }

    public class FrameEventArgs : EventArgs
    {
        public VideoFrame VideoFrame { get; set; }
    }
}
