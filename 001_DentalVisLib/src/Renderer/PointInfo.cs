/*
 * Pairs a read-only position with a text label.
 */
using System.Numerics;

namespace Dental.VisLib.Renderer;

public class PointInfo (Vector3 position, string info)
{
    public readonly string Info = info;
    public readonly Vector3 Position = position;
}
