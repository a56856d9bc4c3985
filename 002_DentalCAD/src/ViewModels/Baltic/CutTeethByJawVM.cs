/*
 * Cuts each tooth mesh against the jaw on its own side, with all teeth processed concurrently.
 * Jaws and teeth come from their input slots. A tooth is skipped as successful when its side's
 * teeth are configured as Printed or Milled, or when that side's antagonist condition is set.
 * Otherwise a temporary remeshed copy of the matching jaw goes into a boolean operation whose
 * result is written back into the tooth. The tool returns true only if every tooth succeeds.
 */
using Dental.VisLibPP;
using Dental.CAD.Logic.Baltic;
using Dental.VisLibPP.Core;
using Dental.VisLib.Core;
using Dental.CAD.Manager;
using Dental.CAD.Tools;
using Dental.Utils.Core;
using input_slot = Dental.CAD.Model.Tools.input_slot;
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.Baltic
{
    public class CutTeethByJawVM : GenericToolViewModel
    {
        public CutTeethByJawVM(CtorArgs args) : base(args)
        {
        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            var jaws = ConvertInputSlot((int)input_slot.SLOT_JAW, ETernary.Yes).ToArray();
            var teeth = ConvertInputSlot((int)input_slot.SLOT_TEETH, ETernary.Yes).ToArray();
            var core = BalticCore.Instance;

            var tasks = teeth.Select(async (tooth, i) =>
            {
                // An empty tooth slot counts as success.
                if (tooth.IsNull()) return true;

                bool u = tooth.IsUpper();
                bool l = tooth.IsLower();

                // A tooth flagged as both upper and lower, or as neither, cannot be paired with
                // one jaw, so it fails.
                if (u == l) return false;

                if (u && (core.UpperTeethConfiguration.Value == ETeethConfiguration.Printed || core.UpperTeethConfiguration.Value == ETeethConfiguration.Milled)) return true;
                if (l && (core.LowerTeethConfiguration.Value == ETeethConfiguration.Printed || core.LowerTeethConfiguration.Value == ETeethConfiguration.Milled)) return true;

                if (u && DataManager.Instance.GetConditionValue("antagonistupperjaw")) return true;
                if (l && DataManager.Instance.GetConditionValue("antagonistlowerjaw")) return true;

                // Both flags must match, so a lower tooth pairs only with a jaw that is lower and
                // not upper.
                var jaw = jaws.FirstOrDefault(h => h.IsLower() == tooth.IsLower() && h.IsUpper() == tooth.IsUpper());

                if (jaw.IsNull()) return false;

                var t = new DispatchedParallelTask(a =>
                {
                    // The remesh runs on a temporary copy, so the input jaw is not altered. The
                    // copy is disposed when the block ends, whichever way it is left.
                    using (TemporaryDentalCopy tempJaw = new TemporaryDentalCopy(a, eDentalObject.SDK_Object, jaw))
                    {
                        // The || short-circuits, so if remeshing fails the boolean operation (code
                        // 2u) is never run. Either failure is reported by FailTaskIf under the
                        // failing API's name.
                        if (a.FailTaskIf(Core3D_WinRT.API.remesh(tempJaw.Cast, 4f, true, 8), nameof(Core3D_WinRT.API.remesh), tempJaw.Cast) ||
                            a.FailTaskIf(Core3D_WinRT.API.meshBooleanOp((ulong)tooth, tempJaw.Cast, 2u, (ulong)tooth), nameof(Core3D_WinRT.API.meshBooleanOp), tooth))
                        {
                            return;
                        }
                    }
                }, new[] { jaw }, new[] { tooth });
                return await t.WaitUntilFinishedAndReportStatusEx();


            });
            // WhenAll waits for every tooth task, even after one returns false. With no teeth, All
            // yields true.
            var results = await Task.WhenAll(tasks);
            return results.All(r => r);

        }

    }
}
