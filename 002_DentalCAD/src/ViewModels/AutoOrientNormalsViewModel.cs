/*
 * Runs Tools.AutoOrientNormals on the object in input slot 0 as the tool's execute step.
 */
using Dental.CAD.Manager;
using Dental.CAD.Tools;
using System;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels
{
    public class AutoOrientNormalsViewModel : GenericToolViewModel
    {
        public AutoOrientNormalsViewModel(ToolViewModelBase.CtorArgs args)
          : base(args)
        {
        }

        /// <summary>
        /// The awaited result of WaitUntilFinishedAndReportStatus is the tool's success flag.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync() => await Dental.CAD.Tools.Tools.AutoOrientNormals(this.ConvertInputSlot(0)).WaitUntilFinishedAndReportStatus(null);
    }
}
