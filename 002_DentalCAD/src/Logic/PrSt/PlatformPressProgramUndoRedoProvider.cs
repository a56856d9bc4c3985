/*
 * Supports undo and redo of a platform's press program. PPPBackup records the platform's display
 * name and the value of ActualPressProgramBackup. The provider finds the platform again by display
 * name and writes the saved program into ActualPressProgram.
 */
using Dental.Utils.Core.UndoRedo;
using System;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public struct PPPBackup
    {
        public readonly string Path;
        public readonly string PressProgram;
        /// <summary>
        /// The snapshot takes ActualPressProgramBackup, not ActualPressProgram; SyncDataAsync
        /// restores it into ActualPressProgram.
        /// </summary>
        public PPPBackup(PrintStudioPlatform item) : this(item, item.ActualPressProgramBackup) { }
        public PPPBackup(PrintStudioPlatform item, string pressProgram)
        {
            Path = item.DisplayName.Value;
            PressProgram = pressProgram;
        }
    }
    public class PlatformPressProgramUndoRedoProvider : UndoRedoProviderBase<PPPBackup, PrintStudioPlatform>
    {
        public override bool IsHistoryAware => true;

        protected override PPPBackup Conversion(PrintStudioPlatform src) => new(src);

        /// <summary>
        /// Platforms are matched by display name ignoring case; the result is null when no current
        /// platform has the saved name.
        /// </summary>
        protected override PrintStudioPlatform? BackConversion(PPPBackup src) =>
            PrintStudioCore.Instance.Platforms.FirstOrDefault(pi => String.Equals(pi.DisplayName.Value, src.Path, StringComparison.InvariantCultureIgnoreCase));
        protected override PPPBackup Actualize(PrintStudioPlatform src1, PPPBackup src2) => new(src1);
        /// <summary>
        /// Only the property is set, with no file write, so the task is already complete when
        /// returned.
        /// </summary>
        protected override Task SyncDataAsync(PrintStudioPlatform item, PPPBackup u, bool undo)
        {
            item.ActualPressProgram.Set(u.PressProgram, false, true, true);
            return Task.CompletedTask;
        }
    }

}
