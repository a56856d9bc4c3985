/*
 * Runs the solid-mesh bottom removal on every object in input slot 0 and returns the reported task
 * status.
 */
using System.Threading.Tasks;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.ViewModels
{
    public class RemoveSolidMeshBottomViewModel : GenericToolViewModel
    {
        public RemoveSolidMeshBottomViewModel(ToolViewModelBase.CtorArgs args) : base(args)
        { }

        protected override async Task<bool> ExecuteCoreAsync()
            => await Tools.Tools.RemoveSolidMeshBottom(ConvertInputSlot(0)).WaitUntilFinishedAndReportStatus();
    }
}
