/*
 * Sets up a tool view model with one ArticulatorExpand that moves the upper jaw against the fixed
 * lower jaw, with no collision computation and both desired and visible desired opacity fully
 * opaque. Resetting the view picks the front projection, and style slots -1 and 0 get a style that
 * stops grabbing. Its code matches ArticulatorSetupViewModel line for line.
 */
using Dental.CAD.ViewModels.Expands;
using System;

namespace Dental.CAD.ViewModels
{
    public class ArticulatorPatientSetupViewModel : ToolViewModelBase
    {
        public readonly ArticulatorExpand ArticulatorExpand;

        public ArticulatorPatientSetupViewModel()
          : this(ToolViewModelBase.CtorArgs.Default)
        {
        }

        public ArticulatorPatientSetupViewModel(ToolViewModelBase.CtorArgs args)
          : base(args)
        {
            this.ArticulatorExpand = new ArticulatorExpand(this, null, null, null)
            {
                ExtKeepWorld = false,
                ExtExposeOpacity = true,
                ExtMovingObject = VisLibPP.Core.eDentalObject.CTD_UpperJaw
,
                ExtFixedObject = VisLibPP.Core.eDentalObject.CTD_LowerJaw
,
                ExtComputeCollisions = false
            };
            // Both opacity values are set to 1, where the jaws movement tool sets only
            // DesiredOpacity, to 0.05.
            this.ArticulatorExpand.DesiredOpacity.Set(1f, false, true, true);
            this.ArticulatorExpand.VisibleDesiredOpacity.Set(1f, false, true, true);
            this.Expands.Add(this.ArticulatorExpand);
        }

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            // This is set after the base reset, so the front view replaces any preferred view the
            // base left.
            this.PreferredView = new VisLibPP.Application3D.D3DApp.EViewProjection?(VisLibPP.Application3D.D3DApp.EViewProjection.FrontView);
        }

        public override VisLibPP.XMLUtils.Style GetStyle(int slot, VisLibPP.Core.eDentalObject o)
        {
            switch (slot)
            {
                // Slots -1 and 0 get a style with grabbing off; other slots return null.
                case -1:
                case 0:
                    return new VisLibPP.XMLUtils.Style()
                    {
                        CanGrab = new bool?(false)
                    };
                default:
                    return null;
            }
        }
    }
}
