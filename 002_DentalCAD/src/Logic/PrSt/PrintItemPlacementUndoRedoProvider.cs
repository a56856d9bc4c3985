/*
 * Keeps undo/redo history of each print item's PrintOnSurface setting, a nullable Boolean whose
 * null, true and false states are all restored as stored. Items are tracked by SourceID and found
 * again among all PrintStudioCore items, ignoring case. After a batch is restored, the core's
 * height equalization runs once, the renderers of the items still present are selected, and
 * AfterSyncingData is raised.
 */
using Dental.Utils.Core.UndoRedo;
using Dental.Utils.MVVM;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public struct PIPlBackup
    {
        public readonly String Path;
        public readonly Boolean? Placement;

        public PIPlBackup(PrintStudioItem item)
            : this(item, item.PrintOnSurface.Value)
        { }

        public PIPlBackup(PrintStudioItem item, Boolean? placement)
        {
            this.Path = item.SourceID;
            this.Placement = placement;
        }
    }

    public class PrintItemPlacementUndoRedoProvider : Dental.Utils.Core.UndoRedo.UndoRedoProviderBase<PIPlBackup, PrintStudioItem>
    {
        public override Boolean IsHistoryAware => true;
        public readonly SafeEventHandler AfterSyncingData = new SafeEventHandler();

        protected override PIPlBackup Conversion(PrintStudioItem src) => new PIPlBackup(src);
        protected override PrintStudioItem BackConversion(PIPlBackup src) => PrintStudioCore.Instance.EnumAllItems().Where(pi => String.Equals(pi.SourceID, src.Path, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        protected override PIPlBackup Actualize(PrintStudioItem src1, PIPlBackup src2) => new PIPlBackup(src1);

        protected override Task SyncDataAsync(PrintStudioItem item, PIPlBackup u, Boolean undo)
        {
            // Only the value is written for each item. ForceHeightEqualization runs later, once
            // for the whole batch.
            item.PrintOnSurface.Set(u.Placement);
            return Task.CompletedTask;
        }

        protected override async Task AfterMovingDataAsync(PIPlBackup[] items)
        {
            // Equalization runs before the items are looked up, after every placement in the batch
            // has been written.
            await PrintStudioCore.Instance.ForceHeightEqualization.DirectExecuteAsync();
            List<Dental.VisLibPP.Renderers.RendererBase> rs = new List<VisLibPP.Renderers.RendererBase>();
            foreach (PIPlBackup item in items)
            {
                PrintStudioItem pi = this.BackConversion(item);
                if (pi == null) continue;
                rs.Add(pi.MeshRenderer);
            }
            await App.Current.D3DMain.SetSelectionAsync(rs);
            this.AfterSyncingData.Invoke();
        }
    }
}
