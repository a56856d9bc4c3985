/*
 * Contract for a 2D region that tests points and clips line segments to itself.
 */
using System.Numerics;

namespace Dental.VisLibPP
{
    public interface IEnclosing2DBody
    {
        bool Contains(Vector2 p);
        Vector4[] ClipLine(Vector2 p0, Vector2 p1);
    }
}
