/*
 * Declares an export root that asynchronously validates object licenses for a given application
 * mode and generates history, and that exposes print settings visibility plus two plain boolean
 * properties.
 */
using System.Threading.Tasks;
using System.Windows;
using Dental.CAD.Manager;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;

namespace Dental.CAD.ViewModels
{
    public interface IPSExportRoot
    {
        Task ValidateObjectLicensesAsync(EAppMode mode);
        Task GenerateHistoryAsync();

        UIPropertyS<bool> ShowPrintSettings { get; }
        Property<bool> IsTrix4All { get; }
        Property<bool> ConsistencyCheck { get; }
    }
}
