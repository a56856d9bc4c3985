/*
 * Declares a disposable service with separate asynchronous slice and export calls; Destination
 * tells whether the export path names a file or a folder.
 */
using Dental.CAD.Logic.PrSt.FileFormats;
using System;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt;

public interface ISlicingService : IDisposable
{
    public enum ExportDestination
    {
        File = 0,
        Folder = 1,
    }

    ExportDestination Destination { get; }

    Task SliceAsync();

    Task<bool> ExportAsync(string destinationPath);
}
