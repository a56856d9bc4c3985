/*
 * Transforms the item in input slot 0 with Tools.TransformAsSource, passing slot 1 converted with
 * ETernary.Maybe and false, then returns the awaited reported status.
 */
using Dental.Utils.Core;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels;

public class TransformDentalObjectsToReferenceWorldViewModel : GenericToolViewModel
{
    public TransformDentalObjectsToReferenceWorldViewModel(CtorArgs args) : base(args) { }
    protected override async Task<bool> ExecuteCoreAsync() => await Tools.Tools.TransformAsSource(GetInputSlotItem(0), ConvertInputSlot(1, ETernary.Maybe), false).WaitUntilFinishedAndReportStatus();
}
