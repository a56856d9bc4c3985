/*
 * Sets up a tool view model that adds one ArticulatorExpand, which moves the upper jaw against the
 * fixed lower jaw, computes collisions and asks for a desired opacity of only 0.05. Resetting the
 * view picks the front projection, and GetStyle stops grabbing for style slots -1 and 0.
 */
using Dental.CAD.ViewModels.Expands;
using System;

namespace Dental.CAD.ViewModels
{
    public class ArticulatorJawsMovementViewModel : ToolViewModelBase
    {
        public readonly ArticulatorExpand ArticulatorExpand;

        public ArticulatorJawsMovementViewModel()
          : this(ToolViewModelBase.CtorArgs.Default)
        {
        }

        public ArticulatorJawsMovementViewModel(ToolViewModelBase.CtorArgs args)
          : base(args)
        {
            // Collision computation is on here, while the two articulator setup view models build
            // the same expand with it off.
            this.ArticulatorExpand = new ArticulatorExpand(this, null, null, null)
            {
                ExtKeepWorld = false,
                ExtExposeOpacity = true,
                ExtMovingObject = VisLibPP.Core.eDentalObject.CTD_UpperJaw
,
                ExtFixedObject = VisLibPP.Core.eDentalObject.CTD_LowerJaw
,
                ExtComputeCollisions = true
            };
            // Only DesiredOpacity is lowered, to 0.05; VisibleDesiredOpacity is left as the expand
            // sets it.
            this.ArticulatorExpand.DesiredOpacity.Set(0.05f, false, true, true);
            this.Expands.Add(this.ArticulatorExpand);
        }

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            // This is set after the base reset, so the front view is the preferred view that
            // stays.
            this.PreferredView = new VisLibPP.Application3D.D3DApp.EViewProjection?(VisLibPP.Application3D.D3DApp.EViewProjection.FrontView);
        }

        public override VisLibPP.XMLUtils.Style GetStyle(int slot, VisLibPP.Core.eDentalObject o)
        {
            switch (slot)
            {
                // Slots -1 and 0 share one style that stops grabbing; any other slot gets null, so
                // this view model adds no style there.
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
