/*
 * Saves each print item's orientation mode and world matrix by SourceID for undo/redo, and
 * restores them while keeping the item's current position. SyncDataAsync rebuilds the world matrix
 * and writes it to both the item's MeshRendererWorld value and its mesh renderer, then sets the
 * orientation. Once a batch has moved, PrintStudioCore reanalyzes the items still found, their
 * renderers are selected, and AfterSyncingData is raised last.
 */
using Dental.Utils.Core.UndoRedo;
using Dental.Utils.MVVM;
using Dental.VisLibPP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public struct PIOBackup
    {
        public readonly String Path;
        public readonly PrintStudioItem.EOrientation Orientation;
        public readonly Matrix4x4 World;

        /// <summary>
        /// Captures the world matrix through Cvt so it is stored as a System.Numerics matrix.
        /// </summary>
        public PIOBackup(PrintStudioItem item)
            : this(item, item.Orientation.Value, item.MeshRendererWorld.Value.Cvt())
        { }

        public PIOBackup(PrintStudioItem item, PrintStudioItem.EOrientation orientation, Matrix4x4 world)
        {
            this.Path = item.SourceID;
            this.Orientation = orientation;
            this.World = world;
        }
    }

    public class PrintItemOrientationUndoRedoProvider : Dental.Utils.Core.UndoRedo.UndoRedoProviderBase<PIOBackup, PrintStudioItem>
    {
        public override Boolean IsHistoryAware => true;
        public readonly SafeEventHandler AfterSyncingData = new SafeEventHandler();

        protected override PIOBackup Conversion(PrintStudioItem src) => new PIOBackup(src);
        protected override PrintStudioItem BackConversion(PIOBackup src) => PrintStudioCore.Instance.EnumAllItems().Where(pi => String.Equals(pi.SourceID, src.Path, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        protected override PIOBackup Actualize(PrintStudioItem src1, PIOBackup src2) => new PIOBackup(src1);

        protected override Task SyncDataAsync(PrintStudioItem item, PIOBackup u, Boolean undo)
        {
            // Only rotation and scale come from the backup. For example, if the saved matrix had
            // translation (10, 0, 0) and the item now sits at (5, 2, 0), the restored matrix keeps
            // the saved rotation with translation (5, 2, 0).
            Matrix4x4 newWorld = u.World;
            newWorld.Translation = item.MeshRendererWorld.Value.Cvt().Translation;              //Don't change translation

            item.Orientation.Set(u.Orientation);
            item.MeshRendererWorld.Set(newWorld.Cvt());
            var renderer = item.MeshRenderer;
            // The renderer may be null. The matrix in MeshRendererWorld is still updated in that
            // case.
            if (renderer != null) renderer.World = newWorld;
            return Task.CompletedTask;
        }

        protected override async Task AfterMovingDataAsync(PIOBackup[] items)
        {
            List<PrintStudioItem> pis = new List<PrintStudioItem>();
            List<Dental.VisLibPP.Renderers.RendererBase> rs = new List<VisLibPP.Renderers.RendererBase>();
            foreach (PIOBackup item in items)
            {
                PrintStudioItem pi = this.BackConversion(item);
                if (pi == null) continue;
                pis.Add(pi);
                rs.Add(pi.MeshRenderer);
            }
            // Reanalysis is awaited once for the whole batch, before selection and before
            // listeners are notified.
            await PrintStudioCore.Instance.ReanalyzeItemsAsync(pis.ToArray(), true);

            await App.Current.D3DMain.SetSelectionAsync(rs);
            this.AfterSyncingData.Invoke();
        }
    }
}
