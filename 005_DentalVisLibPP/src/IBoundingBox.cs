/*
 * Box contract over a point type T: its corners, size and extent, and a containment test.
 */
using System.Numerics;

namespace Dental.VisLibPP
{
    public interface IBoundingBox<T>
    {
        T Min { get; }
        T Max { get; }
        T Size { get; }
        T Extent { get; }

        bool Contains(T p);
    }
}
