using Dental.CAD.ViewModels;

namespace Dental.CAD.Tools
{
    public static partial class Tools
    {
        /// <summary>
        /// The export orientation of one jaw for the target cfg; onlyLibrary picks the teeth
        /// (library) parts over the base.
        /// </summary>
        public static Task<OrientationInfo?> GetTransformationsAsync(ExportContext ctx, Guid cfg, bool onlyLibrary, bool forUpperJaw) =>
            BalticExportOrientation(ctx, cfg, onlyLibrary, forUpperJaw);
    }
}
