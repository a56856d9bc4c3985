/*
 * Sets up off-screen DirectX rendering and uses it to create folder thumbnails. SetupRenderer
 * builds a small viewer panel on the UI thread and prepares the shared viewer app for screenshots.
 * GenerateThumbnail then uses that app to render one suitable file from a folder, unless the
 * folder already has a thumbnail.
 */
using System.Numerics;

using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Core.Async;
using Dental.Utils.Library.FileFilter;
using Dental.VisLibPP.Application3D;

using Microsoft.UI.Xaml.Controls;

namespace Dental.VisLibPP.Renderers;

public class ThumbnailRendererUtils
{
    public static async Task<Tuple<D3DViewerApp?, D3DViewerPanel?>> SetupRenderer()
    {
        // Both are declared outside the try so that the catch can return whatever was created
        // before the failure.
        D3DViewerPanel? mp = null;
        D3DViewerApp? dva = null;
        try
        {
            mp = AsyncTasks.RunInUI(() =>
            {
                D3DViewerPanel p = new() { Width = 30, Height = 30 };
                p.LoadDX();
                return p;
            });
            dva = D3DViewerApp.StaticInstance;
            // When no viewer app exists yet, screenshot setup is skipped and only logged. The
            // returned tuple then carries a null app, which GenerateThumbnail treats as nothing to
            // do.
            if (dva is null)
            {
                RunningLog.Instance.WriteLine("SEVERE *** Await for DX subsystem for screenshot generation.");
            }
            else
            {
                await dva.SetupScreenshotGenerationAsync();
            }
            return new(dva, mp);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
            return new(dva, mp);
        }
    }

    public static async Task GenerateThumbnail(LTSFolder folder, D3DViewerApp? target)
    {
        // Returns without rendering when either argument is null, when the folder already has a
        // thumbnail, or when no file qualifies.
        if (target is null || folder is null)
        {
            return;
        }
        var files = await folder.GetFilesAsync();
        // check for thumbnail existence
        if (FilterUtils.HasThumbnail(files))
        {
            return;
        }
        LTSFile? f = FilterUtils.GetFileForThumbnailGeneration(files);
        LTSFile? file = null;
        if (f is not null)
        {
            file = f;
        }
        // generate thumbnail
        if (file is not null)
        {
            // -1.5707964 is -π/2, so the model is turned a quarter turn about the Z axis before
            // capture.
            await target.StaticScreenshotsAsync(Matrix4x4.CreateRotationZ(-1.5707964f), 500, file);
        }
    }
}
