/*
 * Sets two landmark outputs from the first entries of BalticCore's basic model analysis points,
 * moved by the world transform of the first input, or by identity when no transform is returned.
 * Each awaited SetPoint result is folded into one success flag.
 */
using System.Threading.Tasks;
using Dental.CAD.Logic.Baltic;
using Dental.Utils.Core;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Dental.VisLibPP;
using System.Linq;
using System.Numerics;

namespace Dental.CAD.ViewModels.Baltic;

public class ExtractFromMPRVM : GenericToolViewModel
{
    public ExtractFromMPRVM(CtorArgs args) : base(args)
    {

    }

    protected override async Task<bool> ExecuteCoreAsync()
    {
        var outputs = this.Outputs;
        var inputs = this.ConvertInputSlot(0, ETernary.No, false).ToArray();

        var success = true;

        foreach (var output in outputs)
        {
            // Recomputed for every output, always from the first input alone.
            var m = (await VisLib.Core.Tools.GetTotalTransformAsync(inputs.FirstOrDefault())) ?? Matrix4x4.Identity;
            var b = BalticCore.Instance;

            // Basic model analysis points
            var pts = b.BasicModelAnalysisPoints.Select(p => Vector3.Transform(p, m)).ToArray();
            // Index 0 and 1 go to these two outputs; a missing index records failure without
            // calling SetPoint, and any other output leaves the flag unchanged.
            if(output==eDentalObject.srp_Mand2_ML)
                success = success & ((pts.Length>0) && (await VisLib.Core.Tools.SetPoint(output, pts[0], true)
                    .WaitUntilFinishedAndReportStatusEx()));
            if(output==eDentalObject.srp_Mand2_MLA)
              success = success & ((pts.Length > 1) && (await VisLib.Core.Tools.SetPoint(output, pts[1], true)
                    .WaitUntilFinishedAndReportStatusEx()));
        }

        return success;
    }
}
