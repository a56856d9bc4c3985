/*
 * Runs the ChangeCS tool with input slots 0 and 1, waits for it to finish and returns its reported
 * status as the execution result.
 */
using Dental.CAD.Models;
using Dental.CAD.Tools;
using Dental.Utils.Core;

namespace Dental.CAD.ViewModels;

public class ChangeCoordinateSystemBy3PointsViewModel(ToolViewModelBase.CtorArgs args) : GenericToolViewModel(args)
{
    protected override async Task<bool> ExecuteCoreAsync()
    {
        return await Tools.Tools.ChangeCS(
            ConvertInputSlot(0, default, false),
            ConvertInputSlot(1, default, false)).WaitUntilFinishedAndReportStatus();
    }
}
