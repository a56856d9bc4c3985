/*
 * Sets up a tool view model with one ArticulatorExpand that moves the upper jaw against the fixed
 * lower jaw, with no collision computation and desired and visible desired opacity both at 1.
 * Resetting the view picks the front projection, and style slots -1 and 0 stop grabbing. Its setup
 * is the same as ArticulatorPatientSetupViewModel.
 */
using Dental.CAD.ViewModels.Expands;
using System;

namespace Dental.CAD.ViewModels
{
    public class ArticulatorSetupViewModel : ToolViewModelBase
    {
        public readonly ArticulatorExpand ArticulatorExpand;

        public ArticulatorSetupViewModel()
          : this(ToolViewModelBase.CtorArgs.Default)
        {
        }

        public ArticulatorSetupViewModel(ToolViewModelBase.CtorArgs args)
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
            // Both opacity values are fully opaque, unlike the 0.05 DesiredOpacity of the jaws
            // movement tool.
            this.ArticulatorExpand.DesiredOpacity.Set(1f, false, true, true);
            this.ArticulatorExpand.VisibleDesiredOpacity.Set(1f, false, true, true);
            this.Expands.Add(this.ArticulatorExpand);
        }

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            // This runs after the base reset so the front view is the preferred view left in
            // place.
            this.PreferredView = new VisLibPP.Application3D.D3DApp.EViewProjection?(VisLibPP.Application3D.D3DApp.EViewProjection.FrontView);
        }

        public override VisLibPP.XMLUtils.Style GetStyle(int slot, VisLibPP.Core.eDentalObject o)
        {
            switch (slot)
            {
                // Slots -1 and 0 get a style that stops grabbing; every other slot returns null.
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
