/*
 * Drives the occlusal-plane point step. It resets to a front view and, on showing, warns if a
 * denture key mesh exists but the recorded key alignment failed. The sphere points in slot 2 are
 * made grabbable. While the view is shown, each release of a grabbed sphere records a history
 * item, and hiding removes those callbacks again, so show and hide calls must pair up.
 */
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.VisLib;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Dental.CAD.History;
using EViewProjection = Dental.VisLibPP.Application3D.D3DApp.EViewProjection;

namespace Dental.CAD.ViewModels
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Class OcclusionalPlanePointsViewModel
    // =====================================
    #region Class OcclusionalPlanePointsViewModel

    public class OcclusionalPlanePointsViewModel : ToolViewModelBase
    {
        public OcclusionalPlanePointsViewModel(CtorArgs args) : base(args)
        {
        }

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            // The front view is set after the base reset so it replaces whatever view the base
            // chose.
            PreferredView = EViewProjection.FrontView;
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            if (show)
            {
                // The warning needs three things. An upper or lower denture key mesh must exist,
                // the "keyalignmentsuccess" condition must be defined, and its value must be
                // false. An undefined condition shows nothing.
                if ((eDentalObject.Upper_DentureKey_UMesh.ExistsInSm() || eDentalObject.Lower_DentureKey_UMesh.ExistsInSm())
                    && DataManager.Instance.ConditionDefined("keyalignmentsuccess") && !DataManager.Instance.GetConditionValue("keyalignmentsuccess"))
                {
                    await MainViewModel.InformationDialog(
                        Resources.GetString("AutoAlignmentFailure"), Resources.GetString("AutoAlignmentFailure_Message"));
                }
            }

            // This loop runs on both show and hide; objects that have no SphereRenderer are
            // skipped.
            foreach (eDentalObject obj in ConvertInputSlot(2, ETernary.Yes))
            {
                if (App.Current.D3DMain.GetRenderer<SphereRenderer>(obj) is not { } r)
                    continue;

                // Show adds and hide removes the same CallbackAsync method of this instance, so
                // the earlier registration is the one removed.
                if (show)
                    r.OnMouseGrabReleasedAsync.Add(CallbackAsync);
                else
                    r.OnMouseGrabReleasedAsync.Remove(CallbackAsync);
            }
        }
        /// <summary>
        /// The released renderer is ignored; each release adds one "HistoryItem_Move_Point" history
        /// entry.
        /// </summary>
        private Task CallbackAsync(RendererBase e) => HistoryManager.AddHistoryItemAsync(this, "HistoryItem_Move_Point");

        public override Style? GetStyle(int slot, eDentalObject o)
        {
            switch (slot)
            {
                case 0:
                case 1:
                    return new Style();
                case 2:
                    // Only slot 2 objects can be grabbed, which is what the grab-release callbacks
                    // registered above depend on.
                    return new Style { CanGrab = true, Reference = GetReference() };
                default:
                    return base.GetStyle(slot, o);
            }
        }
    }
    #endregion Class OcclusionalPlanePointsViewModel
}
