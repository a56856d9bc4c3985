// Stand-in for the Unittasks library (not in the parts): the left-to-right jaw view algorithm that
// Dental.VisLib.Core.Tools.SuggestJawMeshViewRaw calls. It has no algorithm of its own: Apply gives
// the unrotated axes with the core method's axis swap applied, as the view to use when nothing
// better is known.

namespace Unittasks;

/// <summary>
/// The axis swap applied to the suggested axes.
/// </summary>
public enum CoreMethod
{
    IDENTITY,
    /// <summary>X and Z trade places.</summary>
    SWAP_X_Z,
    /// <summary>X takes Z's place and Z takes the negated X.</summary>
    SWAP_X_NZ,
}

/// <summary>
/// Three axes: (X1, Y1, Z1), (X2, Y2, Z2), (X3, Y3, Z3).
/// </summary>
public sealed record Axes(float X1, float Y1, float Z1, float X2, float Y2, float Z2, float X3, float Y3, float Z3);

public sealed class LeftToRightAlgorithm
{
    private readonly CoreMethod _method;

    internal LeftToRightAlgorithm(CoreMethod method) => _method = method;

    public Task<Axes> Apply<T>(IList<T> meshes) => Task.FromResult(_method switch
    {
        CoreMethod.SWAP_X_Z => new Axes(0, 0, 1, 0, 1, 0, 1, 0, 0),
        CoreMethod.SWAP_X_NZ => new Axes(0, 0, 1, 0, 1, 0, -1, 0, 0),
        _ => new Axes(1, 0, 0, 0, 1, 0, 0, 0, 1),
    });
}

public static class Trio
{
    public static LeftToRightAlgorithm CreateLeftToRightAlgorithm(CoreMethod method) => new(method);
}
