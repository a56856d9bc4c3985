using Dental.CAD.Logic.Baltic;
using Dental.Utils;

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// The text of an export slot: its teeth configuration and its base configuration.
    /// </summary>
    public static class BalticExportTeethTypeTextConverter
    {
        public static string Convert(ETeethConfiguration teeth, EBaseConfiguration @base) =>
            Resources.GetString("TeethConfiguration_" + BalticExportViewModel.TeethConfigurationKey(teeth)) + " / " +
            Resources.GetString("BaseConfiguration_" + @base);
    }
}
