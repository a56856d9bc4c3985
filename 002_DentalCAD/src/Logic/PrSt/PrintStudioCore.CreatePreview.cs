/*
 * Builds a preview renderer for the selected print item inside a busy-message region:
 * normalization runs first, then the item's geometry is loaded, scaled and read into a mesh
 * renderer, which is passed to SetItemPreviewRendererAsync. A null item or a failed load passes
 * null instead.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Renderer;
using System;
using System.Numerics;
using System.Threading.Tasks;
using Dental.VisLibPP.FileFormats;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked
    {
        #region "CreateStudio methods"

        private async Task CreatePreview(bool enforce, AsyncUIPropertyBase<PrintStudioItem> self)
        {
            using (var _ = new RegionByResource("Message_PS_LoadingForPreview"))
            {
                // Awaited before self.Value is read, so loading starts only after normalization
                // finishes.
                await ForceNormalization.DirectExecuteAsync();
                var item = self.Value;
                var newComp = item != null ? await GetCompPreview(item) : null;

                await SetItemPreviewRendererAsync(newComp);

                async Task<EditableMeshRenderer?> GetCompPreview(PrintStudioItem item)
                {
                    EditableMeshRenderer? newComp = null;
                    try
                    {
                        var geo = await GeometryManager.GetGeometryAsync(item.FullSourcePath, null, true);
                        item.ScaleGeometry(geo);

                        // Null geometry gives no renderer; otherwise the factory lambda creates
                        // the renderer that ReadAsync fills, bound to _target.
                        newComp = geo == null ? null : await geo.ReadAsync(_target, () => new EditableMeshRenderer(_target));

                        if (newComp != null)
                        {
                            newComp.CurrentToolObject = eToolObject.OverObjectMesh;
                            newComp.SuppressMessages = true;
                            newComp.World = Matrix4x4.Identity;
                        }

                        // Reached only when nothing above threw, including when geo was null.
                        item.HasUncontrolledPrepLine.Set(false, false, true);
                    }
                    catch (Exception e)
                    {
                        // The exception is logged, not rethrown, so the preview is set to null.
                        newComp = null;
                        RunningLog.Instance.LogException(e);
                    }

                    return newComp;
                }
            }
        }
        #endregion
    }
}
