/*
 * Records each print item's indication under its SourceID and restores it through the undo/redo
 * base class hooks. Conversion and Actualize take a snapshot of the live item. BackConversion
 * finds the item again by ID among all PrintStudioCore items, and SyncDataAsync writes the stored
 * indication back. After data moves, the renderers of the items still found are selected in the 3D
 * view and AfterSyncingData is raised.
 */
using Dental.Utils.Core.UndoRedo;
using Dental.Utils.MVVM;
using Dental.VisLibPP.Application3D;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public struct PIIBackup
    {
        public readonly String Path;
        public readonly EIndication Indication;

        /// <summary>
        /// Takes the item's current indication. The ID is stored instead of the object so the item
        /// can be looked up again later.
        /// </summary>
        public PIIBackup(PrintStudioItem item)
            : this(item, item.Indication.Value)
        { }

        public PIIBackup(PrintStudioItem item, EIndication indication)
        {
            this.Path = item.SourceID;
            this.Indication = indication;
        }
    }

    public class PrintItemIndicationUndoRedoProvider : Dental.Utils.Core.UndoRedo.UndoRedoProviderBase<PIIBackup, PrintStudioItem>
    {
        public override Boolean IsHistoryAware => true;
        public readonly SafeEventHandler AfterSyncingData = new SafeEventHandler();

        protected override PIIBackup Conversion(PrintStudioItem src) => new PIIBackup(src);
        /// <summary>
        /// The ID match ignores case. It returns null when no item has that ID any more, and when
        /// IDs repeat, the first enumerated item wins.
        /// </summary>
        protected override PrintStudioItem BackConversion(PIIBackup src) => PrintStudioCore.Instance.EnumAllItems().Where(pi => String.Equals(pi.SourceID, src.Path, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        protected override PIIBackup Actualize(PrintStudioItem src1, PIIBackup src2) => new PIIBackup(src1);
        protected override Task SyncDataAsync(PrintStudioItem item, PIIBackup u, Boolean undo)
        {
            item.Indication.Set(u.Indication);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Items that are no longer found are skipped instead of failing the batch. The event fires
        /// before the selection is awaited.
        /// </summary>
        protected override async Task AfterMovingDataAsync(PIIBackup[] items)
        {
            List<Dental.VisLibPP.Renderers.RendererBase> rs = new List<VisLibPP.Renderers.RendererBase>();
            foreach (PIIBackup item in items)
            {
                PrintStudioItem pi = this.BackConversion(item);
                if (pi == null) continue;
                rs.Add(pi.MeshRenderer);
            }
            this.AfterSyncingData.Invoke();
            await App.Current.D3DMain.SetSelectionAsync(rs);
        }
    }
}
