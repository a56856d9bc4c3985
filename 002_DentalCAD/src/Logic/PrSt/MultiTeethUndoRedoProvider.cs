/*
 * Supports undo and redo of an item's MultiTeeth flag. MTSBackup records the item's SourceID and
 * the flag. The provider finds the item again by that SourceID and writes the flag back, then
 * writes the item's precomputed file, with the restore running inside PrintStudioCore's safe
 * section.
 */
using Dental.Utils.Core.UndoRedo;
using System.Threading.Tasks;
using System.Linq;

using System;

namespace Dental.CAD.Logic.PrSt
{
    public struct MTSBackup
    {
        public readonly string Path;
        public readonly bool MultiTeeth;
        public MTSBackup(PrintStudioItem item) : this(item, item.MultiTeeth.Value) { }
        public MTSBackup(PrintStudioItem item, bool multiTeeth)
        {
            Path = item.SourceID;
            MultiTeeth = multiTeeth;
        }
    }
    public class MultiTeethUndoRedoProvider : UndoRedoProviderBase<MTSBackup, PrintStudioItem>
    {
        public override bool IsHistoryAware => true;

        protected override MTSBackup Conversion(PrintStudioItem src) => new(src);

        /// <summary>
        /// Compares SourceIDs ignoring case; the result is null when no current item matches.
        /// </summary>
        protected override PrintStudioItem? BackConversion(MTSBackup src) => 
            PrintStudioCore.Instance.EnumAllItems().FirstOrDefault(pi => String.Equals(pi.SourceID, src.Path, StringComparison.InvariantCultureIgnoreCase));
        /// <summary>
        /// Ignores the stored backup and takes a fresh snapshot of the item's current state.
        /// </summary>
        protected override MTSBackup Actualize(PrintStudioItem src1, MTSBackup src2) => new(src1);
        protected override Task SyncDataAsync(PrintStudioItem item, MTSBackup u, bool undo)
        {
            // The returned task finishes only after the precomputed file has been written with the
            // restored flag.
            item.MultiTeeth.Set(u.MultiTeeth, false, true, true);

            return item.PublicWritePrecomputedFileAsync();
        }
        protected override Task Envelope(Func<Task> t) => PrintStudioCore.Instance.InSafeSectionAsync(t);
        public override bool NotSavedInHistory () => true;
    }
}
