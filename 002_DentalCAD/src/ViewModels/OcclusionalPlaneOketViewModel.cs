/*
 * Extends the mesh-orientation step with an occlusal plane and jaw-specific styling. After the
 * base execution succeeds and the "bdkeysize" condition is set, it places
 * eDentalObject.Occlusal_UPlane on the plane with normal Vector3.UnitZ and distance 0. Input slot
 * 0 supplies the meshes the base class orients, and the objects in slot 1 are destroyed when the
 * step is uninitialized. Validation can ask the short-flow question and stores the answer in
 * DataManager.
 */
using System.Numerics;

using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using Dental.CAD.Messages;
using Dental.CAD.History;
using Dental.CAD.Tools;
using System;
using System.Diagnostics.CodeAnalysis;
using Dental.CAD.Manager;

namespace Dental.CAD.ViewModels
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Class OcclusionalPlaneOketViewModel
    // ====================================

    #region Class OcclusionalPlaneOketViewModel

    public class OcclusionalPlaneOketViewModel : MeshOrientationVMBase
    {
        /////////////////////////////////////////////////////////////////////////////////////////////////
        // Construction/Destruction
        // ------------------------
        #region Construction/Destruction

        public OcclusionalPlaneOketViewModel() : this(CtorArgs.Default)
        {
        }

        public OcclusionalPlaneOketViewModel(CtorArgs args) : base(args)
        {
        }

        #endregion Construction/Destruction
        /////////////////////////////////////////////////////////////////////////////////////////////////
        // Methods
        // -------
        #region Methods

        protected override async Task<bool> ExecuteCoreAsync()
        {
            bool status = await base.ExecuteCoreAsync();
            // SetPlane runs only after a successful base step, and `&=` keeps a SetPlane failure
            // as false, so both must succeed for the step to report true.
            if (status && DataManager.Instance.GetConditionValue("bdkeysize"))
                status &= await VisLib.Core.Tools.SetPlane(eDentalObject.Occlusal_UPlane, new Plane(Vector3.UnitZ, 0f), true).WaitUntilFinishedAndReportStatus();

            return status;
        }

        public override async Task UninitializeAsync(bool cleanupVisualization)
        {
            // Base cleanup runs first, then each object resolved from input slot 1 is destroyed
            // one at a time, each awaited before the next.
            await base.UninitializeAsync(cleanupVisualization);

            foreach (eDentalObject o in ConvertInputSlot(1, ETernary.Yes))
                await App.Current.D3DMain.SafeDestroyObjectAsync(o, true);
        }
        /// <summary>
        /// Only slot 0 objects are handed to the base class as the meshes to orient.
        /// </summary>
        protected override IEnumerable<eDentalObject> GetMeshes() =>
            ConvertInputSlot(0, ETernary.Yes);

        protected override async Task<bool> ValidateAsync()
        {
            // The dialog appears only when AskShortFlow is set; otherwise ModelAnalysisStepsActive
            // keeps whatever value it already had.
            if (DataManager.Instance.AskShortFlow)
            {
                bool modelAnalyse = await MainViewModel.ConfirmationDialog(
                    Resources.GetString("QuestionShortFlowTitle"),
                    Resources.GetString("QuestionShortFlow"));

                DataManager.Instance.ModelAnalysisStepsActive = modelAnalyse;
            }

            // Validation never blocks the step: it returns true whatever the user answered.
            return true;
        }

        public override Style? GetRefinedStyle(int slot, eDentalObject o)
        {
            switch (slot)
            {
                case 0:
                case 1:
                    return new Style();
                case 2:
                    // Slot 2 gets a style carrying the tool reference only when
                    // HasSolbeNorelection is true, and null otherwise.
                    return DataManager.Instance.HasSolbeNorelection ?
                         new Style(false) { Reference = GetReference() } : null;
                case 3:
                    // Slot 3 needs a non-blank KeySize setting plus a jaw match. That means a
                    // lower-jaw object while ShowLJ is on, or an upper-jaw object while ShowUJ is
                    // on. Because && binds tighter than ||, each flag pairs only with its own jaw
                    // test.
                    return !string.IsNullOrWhiteSpace(SettingsManager.Instance.KeySize) &&
                         (ShowLJ && o.IsLower() || ShowUJ && o.IsUpper()) ?
                         new Style() { Reference = GetReference() } : null;
                default:
                    // Any other slot falls through to the base style rules.
                    return base.GetRefinedStyle(slot, o);
            }
        }
        #endregion Methods
    }

    #endregion Class OcclusionalPlaneOketViewModel
}
