/*
 * Places landmark points on output objects by taking precomputed upper, lower or neutral point
 * sets from the shared BalticCore instance, moving them by the world transform of a matching
 * input, and writing each one with SetPoint. For each output the jaw side is taken from the output
 * first, then from a sole input. It is cleared when the data manager flags that jaw as antagonist,
 * which sends the output to the neutral set. Each write is awaited in turn and folded into one
 * success flag.
 */
using System.Threading.Tasks;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.Utils.Core;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Dental.VisLibPP;
using System.Linq;
using System.Numerics;

namespace Dental.CAD.ViewModels.Baltic;

public class ExtractFromCRVM : GenericToolViewModel
{
    public ExtractFromCRVM(CtorArgs args) : base(args)
    {

    }

    /// <summary>
    /// Returns false if any attempted point write fails or a needed point index is missing. Outputs
    /// that match none of the named objects, or whose point set is empty, leave the flag unchanged.
    /// </summary>
    protected override async Task<bool> ExecuteCoreAsync()
    {
        var outputs = this.Outputs;
        var inputs = this.ConvertInputSlot(0, ETernary.No, false).ToArray();

        var success = true;

        foreach (var output in outputs)
        {
            var useLower = false;
            var useUpper = false;
            if (output.IsLower()) useLower = true;
            if (output.IsUpper()) useUpper = true;
            // An output with no side takes the side of the input when there is exactly one; with
            // several inputs it stays neutral.
            if (inputs.Length == 1 && !useLower && !useUpper)
            {
                if (inputs[0].IsLower()) useLower = true;
                if (inputs[0].IsUpper()) useUpper = true;
            }

            // Identity stays if no input matches the chosen side; when several match, the last one
            // in input order supplies the transform. Example: a lower output whose only input is
            // upper keeps identity.
            var m = Matrix4x4.Identity;
            foreach (var input in inputs)
            {
                if (useLower && input.IsLower())
                    m = (await VisLib.Core.Tools.GetTotalTransformAsync(input)) ?? Matrix4x4.Identity;

                if (useUpper && input.IsUpper())
                    m = (await VisLib.Core.Tools.GetTotalTransformAsync(input)) ?? Matrix4x4.Identity;

                // Only used when no side is chosen, and only side-less inputs qualify.
                if (!useLower && !input.IsLower() && !useUpper && !input.IsUpper())
                    m = (await VisLib.Core.Tools.GetTotalTransformAsync(input)) ?? Matrix4x4.Identity;
            }

            var isLowerJawAntagonist = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
            var isUpperJawAntagonist = DataManager.Instance.GetConditionValue("antagonistupperjaw");

            // Clearing the side here sends the output to the neutral block below, but m still
            // holds the transform found for that jaw's input.
            if (useLower & isLowerJawAntagonist)
                useLower = false;

            if (useUpper & isUpperJawAntagonist)
                useUpper = false;

            var b = BalticCore.Instance;

            // Upper
            if (useUpper)
            {
                var pts = b.UpperPoints.Select(p => Vector3.Transform(p, m)).ToArray();
                if (pts.Length > 0)
                {
                    if (output == eDentalObject.srp_Mand1_MP)
                        success = success & ((pts.Length > 0) && (await VisLib.Core.Tools.SetPoint(output, pts[0], true).WaitUntilFinishedAndReportStatusEx()));
                    if (output == eDentalObject.srp_Mand4_DP)
                        success = success & ((pts.Length > 1) && (await VisLib.Core.Tools.SetPoint(output, pts[1], true).WaitUntilFinishedAndReportStatusEx()));
                    // Both of these outputs receive the same third point.
                    if (output == eDentalObject.srp_Mand6_MBP || output == eDentalObject.srp_Mand6_DBP)
                        success = success & ((pts.Length > 2) && (await VisLib.Core.Tools.SetPoint(output, pts[2], true).WaitUntilFinishedAndReportStatusEx()));
                }
            }

            // Lower
            if (useLower)
            {
                var pts = b.LowerPoints.Select(p => Vector3.Transform(p, m)).ToArray();
                if (pts.Length > 0)
                {
                    // Lower points map index 0, 1 and 2 to these three outputs in order.
                    if (output == eDentalObject.srp_Max2_M)
                        success = success & ((pts.Length > 0) && (await VisLib.Core.Tools.SetPoint(output, pts[0], true).WaitUntilFinishedAndReportStatusEx()));
                    if (output == eDentalObject.srp_Max4_D)
                        success = success & ((pts.Length > 1) && (await VisLib.Core.Tools.SetPoint(output, pts[1], true).WaitUntilFinishedAndReportStatusEx()));
                    if (output == eDentalObject.srp_Max5_MB)
                        success = success & ((pts.Length > 2) && (await VisLib.Core.Tools.SetPoint(output, pts[2], true).WaitUntilFinishedAndReportStatusEx()));
                }
            }

            // Neutral
            if (!useLower && !useUpper)
            {
                var pts = b.NeutralPoints.Select(p => Vector3.Transform(p, m)).ToArray();
                if (pts.Length > 0)
                {
                    // These two outputs are filled from the neutral set only when the lower jaw is
                    // flagged as antagonist; otherwise they get nothing here.
                    if (isLowerJawAntagonist)
                    {
                        if (output == eDentalObject.srp_Max2_M)
                            success = success & ((pts.Length > 0) && (await VisLib.Core.Tools.SetPoint(output, pts[0], true)
                                .WaitUntilFinishedAndReportStatusEx()));
                        if (output == eDentalObject.srp_Max4_D)
                            success = success & ((pts.Length > 1) && (await VisLib.Core.Tools.SetPoint(output, pts[1], true)
                                .WaitUntilFinishedAndReportStatusEx()));
                    }

                    // Likewise, these two outputs need the upper-jaw antagonist flag.
                    if (isUpperJawAntagonist)
                    {
                        if (output == eDentalObject.srp_Mand1_MP)
                            success = success & ((pts.Length > 0) && (await VisLib.Core.Tools.SetPoint(output, pts[0], true)
                                .WaitUntilFinishedAndReportStatusEx()));
                        if (output == eDentalObject.srp_Mand4_DP)
                            success = success & ((pts.Length > 1) && (await VisLib.Core.Tools.SetPoint(output, pts[1], true)
                                .WaitUntilFinishedAndReportStatusEx()));
                    }

                    // These three outputs are filled from neutral points whatever the antagonist
                    // flags are.
                    if (output == eDentalObject.srp_Max5A_1_MB)
                        success = success & ((pts.Length > 0) &&
                                              (await VisLib.Core.Tools.SetPoint(output, pts[0], true)
                                                  .WaitUntilFinishedAndReportStatusEx()));
                    if (output == eDentalObject.srp_Max5A_2_MB)
                        success = success & ((pts.Length > 1) && (await VisLib.Core.Tools.SetPoint(output, pts[1], true)
                            .WaitUntilFinishedAndReportStatusEx()));
                    if (output == eDentalObject.srp_Max6_MBP)
                        success = success & ((pts.Length > 2) && (await VisLib.Core.Tools.SetPoint(output, pts[2], true)
                            .WaitUntilFinishedAndReportStatusEx()));
                }
            }
        }

        return success;
    }
}
