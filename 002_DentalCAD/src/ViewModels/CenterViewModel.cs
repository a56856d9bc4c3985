/*
 * Runs the Center tool on input slot 0, waits for it and returns its reported status as the
 * execution result.
 */
using Dental.CAD.Models;
using Dental.CAD.Tools;
using Dental.Utils.Core;

namespace Dental.CAD.ViewModels;

public class CenterViewModel(ToolViewModelBase.CtorArgs args) : GenericToolViewModel(args)
{
    protected override async Task<bool> ExecuteCoreAsync()
    {
        return await Tools.Tools.Center(
            ConvertInputSlot(0, default, false)).WaitUntilFinishedAndReportStatus();
    }
}
