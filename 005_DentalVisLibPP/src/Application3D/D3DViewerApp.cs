using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// The 3D application of the thumbnail generation (StaticInstance): it draws off screen at the
    /// screenshot size, beside the main one, on a small D3DViewerPanel.
    /// </summary>
    public class D3DViewerApp : D3DApp
    {
        public static D3DViewerApp? StaticInstance { get; private set; }

        public D3DViewerApp(D3DViewerPanel panel) : base(panel)
        {
            StaticInstance = this;
        }

        /// <summary>
        /// Waits until the shaders are compiled, so the first capture draws.
        /// </summary>
        public Task SetupScreenshotGenerationAsync() => WaitUntilShadersReadyAsync();

        /// <summary>
        /// Takes the screenshots of one model file into its own folder: the model turned by m0,
        /// size pixels large.
        /// </summary>
        public async Task<bool> StaticScreenshotsAsync(Matrix4x4 m0, int size, LTSFile file)
        {
            var folder = await file.GetParentAsync();
            return folder != null && await BatchCustomSizedScreenshotsAsync(m0, size, folder, [file]);
        }
    }
}
