using System.Collections.Generic;
using System.Numerics;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform
{
    /// <summary>
    /// Where a plunger's thickening starts: its top centre in XYZ and its radius in W, the outer
    /// radius GenerateThickenings reads.
    /// </summary>
    private static IEnumerable<Vector4> ComputeThickeningStart(PrintStudioPlunger plunger)
    {
        yield return new Vector4(plunger.CoreCSOrigin, plunger.Radius.Value);
    }
}
