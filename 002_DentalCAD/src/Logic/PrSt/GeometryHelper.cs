using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.FileFormats;

namespace Dental.CAD.Logic.PrSt;

/// <summary>
/// Geometry made in code rather than read from a file.
/// </summary>
internal static class GeometryHelper
{
    /// <summary>
    /// A white box of the given size, centred on the origin.
    /// </summary>
    public static Geometry CreateBox(float width, float depth, float height)
    {
        GeometricPrimitives.GenerateCuboid(out var vs, out var es, width, depth, height);
        var g = new Geometry((string)null);
        g.Vertices.AddRange(vs);
        g.Indices.AddRange(es);
        return g;
    }
}
