/*
 * Orders eDentalObject flag values for sorting, where a return of -1 puts x before y. Values of
 * the same kind put first those whose bits under CustomMaxIndex fall in the accepted range, then
 * the larger numeric value. Different kinds follow the order Mesh, Point, Polyline, PolylinePoint,
 * Plane. A null x against a non-null y goes last, and any pair no rule matches, or any exception,
 * returns -1.
 */
using Dental.VisLibPP.Core;

namespace Dental.VisLibPP.Renderers;

internal class SortListRendererCompare : IComparer<eDentalObject>
{
    /// <inheritdoc />
    public int Compare(eDentalObject x, eDentalObject y)
    {
        try
        {
            // Null checks come first; a non-null x against a null y falls through to the kind
            // rules below.
            if (x.IsNull() && y.IsNull())
                return -1;
            if (x.IsNull() && !y.IsNull())
                return 1;

            // Two values sharing any kind flag are compared within that kind, even if either also
            // carries other kind flags.
            if (x.HasFlag(eDentalObject.Mesh) && y.HasFlag(eDentalObject.Mesh) ||
                x.HasFlag(eDentalObject.Point) && y.HasFlag(eDentalObject.Point) ||
                x.HasFlag(eDentalObject.Polyline) && y.HasFlag(eDentalObject.Polyline) ||
                x.HasFlag(eDentalObject.PolylinePoint) && y.HasFlag(eDentalObject.PolylinePoint) ||
                x.HasFlag(eDentalObject.Plane) && y.HasFlag(eDentalObject.Plane))
            {
                var xSub = x & eDentalObject.CustomMaxIndex;

                // Only custom bits from 0x40000000 up to but not including 0xFF000000 count;
                // anything outside is treated as no custom part.
                if ((ulong)xSub is >= 4278190080 or < 1073741824)
                    xSub = eDentalObject.Null;

                var ySub = y & eDentalObject.CustomMaxIndex;
                if ((ulong)ySub is >= 4278190080 or < 1073741824)
                    ySub = eDentalObject.Null;

                // A value with a custom part goes before one without.
                if (!xSub.IsNull() && ySub.IsNull())
                    return -1;
                if (xSub.IsNull() && !ySub.IsNull())
                    return 1;

                // Otherwise the larger whole value goes first: x above y returns -1.
                if ((ulong)x < (ulong)y)
                    return 1;
                if ((ulong)x > (ulong)y)
                    return -1;

                return 0;
            }

            // Pairs where x's kind ranks earlier in the order Mesh, Point, Polyline,
            // PolylinePoint, Plane, so x goes first.
            if (x.HasFlag(eDentalObject.Mesh) && y.HasFlag(eDentalObject.Point) ||
                x.HasFlag(eDentalObject.Mesh) && y.HasFlag(eDentalObject.Plane) ||
                x.HasFlag(eDentalObject.Mesh) && y.HasFlag(eDentalObject.Polyline) ||
                x.HasFlag(eDentalObject.Mesh) && y.HasFlag(eDentalObject.PolylinePoint) ||
                x.HasFlag(eDentalObject.Point) && y.HasFlag(eDentalObject.Plane) ||
                x.HasFlag(eDentalObject.Point) && y.HasFlag(eDentalObject.Polyline) ||
                x.HasFlag(eDentalObject.Point) && y.HasFlag(eDentalObject.PolylinePoint) ||
                x.HasFlag(eDentalObject.Polyline) && y.HasFlag(eDentalObject.PolylinePoint) ||
                x.HasFlag(eDentalObject.Polyline) && y.HasFlag(eDentalObject.Plane) ||
                x.HasFlag(eDentalObject.PolylinePoint) && y.HasFlag(eDentalObject.Plane))
            {
                return -1;
            }

            // The mirror of the block above: x's kind ranks later, so y goes first.
            if (x.HasFlag(eDentalObject.Plane) && y.HasFlag(eDentalObject.Point) ||
                x.HasFlag(eDentalObject.Plane) && y.HasFlag(eDentalObject.Mesh) ||
                x.HasFlag(eDentalObject.Plane) && y.HasFlag(eDentalObject.Polyline) ||
                x.HasFlag(eDentalObject.Plane) && y.HasFlag(eDentalObject.PolylinePoint) ||
                            
                x.HasFlag(eDentalObject.PolylinePoint) && y.HasFlag(eDentalObject.Point) ||
                x.HasFlag(eDentalObject.PolylinePoint) && y.HasFlag(eDentalObject.Mesh) ||
                x.HasFlag(eDentalObject.PolylinePoint) && y.HasFlag(eDentalObject.Polyline) ||
                            
                x.HasFlag(eDentalObject.Polyline) && y.HasFlag(eDentalObject.Mesh) ||
                x.HasFlag(eDentalObject.Polyline) && y.HasFlag(eDentalObject.Point) ||

                            
                x.HasFlag(eDentalObject.Point) && y.HasFlag(eDentalObject.Mesh))
            {
                return 1;
            }
        }
        catch (Exception)
        {
            // ignore, return -1 as default
        }

        // Reached when no rule matched or a check threw.
        return -1;
    }
}
