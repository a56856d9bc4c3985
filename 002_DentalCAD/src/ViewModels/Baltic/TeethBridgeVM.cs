/*
 * Builds bridged-teeth and pocket meshes for each input tooth mesh. It uses the printing or the
 * milling variant of the native call, depending on the Baltic teeth and base configuration for
 * that jaw. Each tooth is matched to the gum/base and jaw inputs, and to the bridged-teeth and
 * pocket outputs, of the same upper/lower side. Each is then processed in its own
 * DispatchedParallelTask, and all teeth run concurrently. Execution succeeds only if every tooth
 * succeeds or is skipped as premanufactured; with no teeth it succeeds.
 */
#nullable enable
using System.Linq;
using Dental.CAD.Logic.Baltic;
using Dental.Utils.Core;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Core3D_WinRT;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.Baltic
{
    public class TeethBridgeVM : GenericToolViewModel
    {
        public TeethBridgeVM(CtorArgs args) : base(args)
        {

        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            var teeth = ConvertInputSlot(0, ETernary.Yes).ToArray();
            var gumsAndBases = ConvertInputSlot(1, ETernary.Yes).ToArray();
            var jaws = ConvertInputSlot(2, ETernary.Yes).ToArray();
            var outputs = Outputs;
            var core = BalticCore.Instance;

            // Each async lambda starts when Task.WhenAll enumerates the sequence, so the teeth are
            // processed side by side.
            var tasks = teeth
                .Select(async (a, i) =>
                {
                    var tooth = teeth[i];

                    bool upper = tooth.IsUpper(), lower = tooth.IsLower();
                    // A tooth tagged as both upper and lower, or as neither, has no single jaw to
                    // match and fails the run.
                    if (upper == lower) return false;
                    var teethConfiguration = (upper ? core.UpperTeethConfiguration : core.LowerTeethConfiguration).Value;
                    var baseConfiguration = (upper ? core.UpperBaseConfiguration : core.LowerBaseConfiguration).Value;

                    // Premanufactured teeth need no bridges and count as success.
                    if (teethConfiguration == ETeethConfiguration.PremanufacturedTeeth) return true;
                    // The printing variant is used only when both teeth and base are printed; any
                    // other combination takes the milling variant.
                    bool optimized4Printing = teethConfiguration == ETeethConfiguration.Printed && baseConfiguration == EBaseConfiguration.Printed;

                    // Find links
                    var gumAndBase = gumsAndBases.FirstOrDefault(h => h.IsLower() == tooth.IsLower() && h.IsUpper() == tooth.IsUpper());
                    var jaw = jaws.FirstOrDefault(h => h.IsLower() == tooth.IsLower() && h.IsUpper() == tooth.IsUpper());
                    // A missing input or output for this side fails this tooth without calling
                    // native code.
                    if (gumAndBase.IsNull() || jaw.IsNull()) return false;
                    var bridgedTeeth = outputs.FirstOrDefault(h => (h.IsLower() == tooth.IsLower()) && (h.IsUpper() == tooth.IsUpper()) && h.HasIndexType(eDentalObject.BridgedTeeth_Mesh));
                    var pocket = outputs.FirstOrDefault(h => (h.IsLower() == tooth.IsLower()) && (h.IsUpper() == tooth.IsUpper()) && h.HasIndexType(eDentalObject.Pocket_Mesh));
                    if (bridgedTeeth.IsNull() || pocket.IsNull()) return false;

                    // Declares gum/base, jaw and tooth as inputs and bridged teeth and pocket as
                    // outputs; optimized4Printing makes the two calls exclusive, and a true
                    // FailTaskIf result ends the delegate.
                    var t = new DispatchedParallelTask(a =>
                    {
                        // Create bridges
                        if (optimized4Printing &&
                            a.FailTaskIf(API.createBridgedTeeth4Printing((ulong)tooth, (ulong)gumAndBase, (ulong)jaw, (ulong)bridgedTeeth, (ulong)pocket),
                                "createBridgedTeeth4Printing", tooth)) return;
                        if (!optimized4Printing &&
                            a.FailTaskIf(API.createBridgedTeeth4Milling((ulong)tooth, (ulong)gumAndBase, (ulong)jaw, 1f, 5f, 0.5f, (ulong)bridgedTeeth, (ulong)pocket),
                                "createBridgedTeeth4Milling", tooth)) return;
                    }, [gumAndBase, jaw, tooth], null, [bridgedTeeth, pocket]);

                    // Wait and return
                    return await t.WaitUntilFinishedAndReportStatusEx();
                });

            var results = await Task.WhenAll(tasks);
            // All returns true for an empty array, so an empty tooth slot counts as success.
            return results.All(r => r);
        }
    }
}
