/*
 * Defines one asynchronous export call whose task result reports success.
 */
using Dental.CAD.Logic.PrSt.FileFormats;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt;

public interface IPrintStudioExporter
{
    Task<bool> ExportAsync(ExporterParameters parameters);
}
