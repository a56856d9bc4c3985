/*
 * Undo/redo for a print item's material and tooth color, matched by SourceID. Restoring sets both
 * values and then writes the item's precomputed file. Envelope wraps the given work in
 * PrintStudioCore.InSafeSectionAsync, and NotSavedInHistory returns true for this provider.
 */
using Dental.Utils.Core.UndoRedo;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public struct PISBackup
    {
        public readonly String Path;
        public readonly String Material;
        public readonly String ToothColor;

        public PISBackup(PrintStudioItem item)
            : this(item, item.Material.Value, item.ToothColor.Value)
        { }

        public PISBackup(PrintStudioItem item, String material, String toothColor)
        {
            this.Path = item.SourceID;
            this.Material = material;
            this.ToothColor = toothColor;
        }
    }

    public class PrintItemSetupUndoRedoProvider : Dental.Utils.Core.UndoRedo.UndoRedoProviderBase<PISBackup, PrintStudioItem>
    {
        public override Boolean IsHistoryAware => true;
        public override Boolean NotSavedInHistory() => true;

        protected override PISBackup Conversion(PrintStudioItem src) => new PISBackup(src);
        protected override PrintStudioItem BackConversion(PISBackup src) => PrintStudioCore.Instance.EnumAllItems().Where(pi => String.Equals(pi.SourceID, src.Path, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        protected override PISBackup Actualize(PrintStudioItem src1, PISBackup src2) => new PISBackup(src1);
        protected override Task SyncDataAsync(PrintStudioItem item, PISBackup u, Boolean undo)
        {
            item.Material.Set(u.Material);
            item.ToothColor.Set(u.ToothColor);
            // The file write is started only after both values are set, and it is the task
            // returned to the caller.
            return item.PublicWritePrecomputedFileAsync();
        }

        /// <summary>
        /// Hands the work unchanged to InSafeSectionAsync, which decides how it is run.
        /// </summary>
        protected override Task Envelope(Func<Task> t) => PrintStudioCore.Instance.InSafeSectionAsync(t);
    }
}
