using System.Threading.Tasks;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// Removes collisions between placed teeth using the objects in slots 0 to 7.
    /// </summary>
    public class RemoveCollisionsViewModel : GenericToolViewModel
    {
        public RemoveCollisionsViewModel(ToolViewModelBase.CtorArgs args) : base(args)
        {
            executeMessage = "Message_TeethPlacement_Executing";
        }

        /// <summary>
        /// A margin of 0.6 and an angle of 30 are passed as limits to the collision removal.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
            => await Tools.Tools.RemoveTeethCollisions(
                    GetInputSlotItem( 0), GetInputSlotItem( 1), GetInputSlotItem( 2), GetInputSlotItem( 3),
                    GetInputSlotItem( 4), GetInputSlotItem( 5), GetInputSlotItem( 6), GetInputSlotItem( 7),
                    0.6f, 30)
                .WaitUntilFinishedAndReportStatus();
    }
}
