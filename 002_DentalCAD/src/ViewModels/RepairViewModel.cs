/*
 * Repairs the slot-0 objects with a maximum hole size of 50. The AllInOne_UMesh object is repaired
 * separately with a limit of 40.
 */
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Manager;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.ViewModels
{
    public class RepairViewModel : GenericToolViewModel
    {
        public const float MaxHoleSize = 50;
        public const float AllInOneMaxHoleSize = 40;

        public RepairViewModel(ToolViewModelBase.CtorArgs args) : base(args) { }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            eDentalObject[] dsts = ConvertInputSlot(0).ToArray();

            if (dsts.Contains(eDentalObject.AllInOne_UMesh))
            {
                bool rs = await Tools.Tools.Repair(dsts.Except([eDentalObject.AllInOne_UMesh]).ToArray(), MaxHoleSize).WaitUntilFinishedAndReportStatus();
                // Because && short-circuits, the all-in-one repair runs only if the first repair
                // succeeded. When slot 0 holds only the all-in-one object, the first call receives
                // an empty array.
                return rs && await Tools.Tools.Repair([eDentalObject.AllInOne_UMesh], AllInOneMaxHoleSize).WaitUntilFinishedAndReportStatus();
            }
            return await Tools.Tools.Repair(dsts, MaxHoleSize).WaitUntilFinishedAndReportStatus();
        }
    }
}
