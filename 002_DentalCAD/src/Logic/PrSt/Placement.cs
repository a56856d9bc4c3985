/*
 * Chooses a 2D translation that places a new bounding box on a platform without overlapping the
 * first size boxes in bbs. The list overload tries each projection field in turn, joining adjacent
 * fields first when the new box is larger than the first field. The single-region overload either
 * centres the box in an empty region or scores corner-based candidates from GenerateCandidates by
 * overlap. A result of (float.MinValue, float.MinValue) means "no fit" and makes the caller try
 * the next region. When no region fits, InFrontOfPlatformTranslation puts the box beside the
 * platform.
 */
using Dental.VisLibPP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Dental.CAD.Logic.PrSt
{
    public static class Placement
    {
        public static Vector2 BestAddTranslation(QuickBoundingBox add, QuickBoundingBox[] bbs, int size, IList<QuickBoundingBox> projFields, List<Vector2> bestCandidates, bool center = true)
        {

            // Only the first field's extent decides whether joined regions are used. If joining
            // yields no regions, the loop is skipped and the fallback below is used.
            IList<QuickBoundingBox> regions = add.Extent.X > projFields.First().Extent.X || add.Extent.Y > projFields.First().Extent.Y ? 
                ComputeJoinedRegions(projFields) : projFields;
            foreach (var field in regions)
            {
                var newTranslation = BestAddTranslation(add, bbs, size, field, bestCandidates, center);
                // Any real translation has X above float.MinValue, so this test detects the
                // sentinel returned when there is no fit.
                var condition1 = newTranslation.X > float.MinValue;
                if (condition1) return newTranslation;
            }
            //there is no free field (to the end)

            var resultTranslation = InFrontOfPlatformTranslation(add, bbs, size, new QuickBoundingBox(projFields));
            return resultTranslation;
        }

        /// <summary>
        /// Gathers every box with neither corner inside the platform, together with a seed point 1
        /// unit right of the platform's lower-right corner. It then places add 1 unit above the
        /// top-left of that union. Example: for a platform from (0,0) to (100,50), with no outside
        /// boxes and add 10 wide and 20 high, the union is the point (101,0) and the new centre is
        /// (106,11), so add spans x 101..111 and y 1..21.
        /// </summary>
        public static Vector2 InFrontOfPlatformTranslation(QuickBoundingBox add, QuickBoundingBox[] bbs, int size, QuickBoundingBox platformBB)
        {
            float delta = 1;
            var pointB = platformBB.Max - platformBB.Size.Y * Vector3.UnitY + delta * Vector3.UnitX;
            var onOtherSide = new QuickBoundingBox(pointB, pointB);
            for (int b = 0; b < size; b++)
            {
                QuickBoundingBox bb = bbs[b];
                if (!platformBB.Contains(bb.Min) && !platformBB.Contains(bb.Max))
                    onOtherSide = onOtherSide.Union(bb);
            }
            var directionUp = onOtherSide.Min.XY() + onOtherSide.Size.Y * Vector2.UnitY;
            var newCenter = directionUp + 0.5f * add.Size.X * Vector2.UnitX + (delta + 0.5f * add.Size.Y) * Vector2.UnitY;
            var translation = newCenter - add.Center.XY();
            return translation;
        }

        /// <summary>
        /// Returns only new unions: the input regions are removed at the end. The list grows while
        /// it is scanned, so unions are paired again with later entries.
        /// </summary>
        public static IList<QuickBoundingBox> ComputeJoinedRegions(IList<QuickBoundingBox> regions)
        {
            var lres = new List<QuickBoundingBox>(regions);
            for (int i = 0; i < lres.Count; i++)
            {

                for (int k = i + 1; k < lres.Count; k++)
                {
                    var left = lres.ElementAt(i);
                    var right = lres.ElementAt(k);
                    var union = left.Union(right);

                    // Skips a pair whose union adds less than 10% beyond right, for example when
                    // left lies mostly inside right.
                    if (union.Area - right.Area < 0.1*union.Area) continue;//extend properly on one dimension
                    // Keeps unions whose area is within 10% of the two areas summed, meaning the
                    // fields touch with little gap or overlap. Example: 10x10 fields at x 0..10
                    // and 10..20 give a union area of 200, equal to 100+100, so the union is
                    // added.
                    if (Math.Abs(union.Area - left.Area - right.Area) < 0.1 * union.Area)
                    {

                        lres.Add(union);
                    }
                }

            }
            lres.RemoveRange(0, regions.Count);
            return lres;
        }

        /// <summary>
        /// bestCandidates is an output. On the candidate path it ends up holding every candidate
        /// tied for the lowest score; the early returns leave it unchanged.
        /// </summary>
        public static Vector2 BestAddTranslation(QuickBoundingBox add, QuickBoundingBox[] bbs, int size, QuickBoundingBox region, List<Vector2> bestCandidates, bool center = true)
        {
            var shiftOut = new Vector2(float.MinValue, float.MinValue);
            if (region.Size.X < add.Size.X || region.Size.Y < add.Size.Y)
                return shiftOut;

            var emptyField = true;
            for (int i = 0; i < size; i++)
            {
                var iBox = bbs[i];
                if (region.Intersection(iBox).Area < 1e-32f) continue;
                emptyField = false;
            }
            if (emptyField)
            {
                if (add.Size.X > region.Size.X || add.Size.Y > region.Size.Y)
                    return shiftOut;
                Vector2 centerField;
                if (center)
                {
                    // Centres add in the region, then shifts it along the longer axis by the
                    // smaller of add's extent and the region's spare extent.
                    centerField = region.Center.XY() - add.Center.XY();
                    if (region.Size.X > region.Size.Y)
                    {
                        var rest = region.Extent.X - add.Extent.X;
                        centerField += Math.Min(add.Extent.X, rest) * Vector2.UnitX;
                    }
                    else
                    {
                        var rest = region.Extent.Y - add.Extent.Y;
                        centerField += Math.Min(add.Extent.Y, rest) * Vector2.UnitY;
                    }
                }
                else
                {
                    centerField = region.Min.XY() - add.Min.XY();
                }
                
                return centerField;
            }
            var emin = Vector2.Zero;
            var min = float.MaxValue;
            var otherMetricMin = float.MaxValue;

            bestCandidates.Clear();
            foreach (var candidate in GenerateCandidates(add, bbs, size, region))
            {

                // Score is the area of add outside the region plus its overlap with each box.
                // Example: a 10x10 box with 20 units outside the region and 10 units of overlap
                // scores 30. Summing stops as soon as the score exceeds the best so far.
                var transladed = add.Translate(candidate);
                float area = transladed.Area;
                area -= transladed.Intersection(region).Area;
                for (int i = 0; i < size; i++)
                {
                    area += transladed.Intersection(bbs[i]).Area;
                    if (area > min)
                        break;

                }
                if (area > min) continue;
                if (min > area) bestCandidates.Clear();
                bestCandidates.Add(candidate);
                min = area;

            }
            foreach (var candidate in bestCandidates)
            {
                var transladed = add.Translate(candidate);

                float other;
                if (center)
                {
                    other = (region.Center - transladed.Center).XY().LengthSquared();
                }
                else
                {
                    var diff = (region.Min - transladed.Min).XY();
                    other = new Vector2(Math.Abs(diff.X), Math.Abs(diff.Y)).MaxComponent();
                }
                // Equal values do not skip, so among ties the last candidate wins. Centre mode
                // uses squared centre distance, otherwise the larger axis gap between min corners.
                if (other > otherMetricMin) continue;
                otherMetricMin = other;
                emin = candidate;
            }
            // A candidate counts as a fit only with zero score. When there are no candidates, min
            // stays at float.MaxValue and the sentinel is returned.
            if (min > 0) return shiftOut;
            return emin;
        }

        /// <summary>
        /// Yields translations that put a corner of add on a free corner of an occupied box, and on
        /// corners where two boxes meet or where a box meets the region edge. Only corners inside
        /// the region and not strictly inside another box are used.
        /// </summary>
        private static IEnumerable<Vector2> GenerateCandidates(QuickBoundingBox add, QuickBoundingBox[] bbs, int size, QuickBoundingBox region)
        {
            for (int i = 0; i < size; i++)
            {
                var iBox = bbs[i];
                if (region.Intersection(iBox).Area < 1e-32f) continue;

                for (int k = 0; k < 4; k++)
                {
                    Vector2 p = iBox.Get2DCorner(k);
                    var result = IsInside(p, i, bbs, size);
                    if (result || !region.Contains(p)) continue;
                    if (k != 0) yield return p - add.Get2DCorner(0);
                    if (k != 1) yield return p - add.Get2DCorner(1);
                    if (k != 2) yield return p - add.Get2DCorner(2);
                    if (k != 3) yield return p - add.Get2DCorner(3);
                }


                for (int jj = i + 1; jj < size + 1; jj++)
                {

                    // An index equal to size stands for the region itself, so boxes are also
                    // paired with the region boundary.
                    var jBox = jj == size ? region : bbs[jj];
                    var intersectRegion = jj == size;
                    var inBoth = iBox.Intersection(jBox);
                    if (inBoth.Area < 1e-32f) continue;
                    for (int k = 0; k < 4; k++)
                    {
                        Vector2 p = inBoth.Get2DCorner(k);
                        var insideOtherBox = !intersectRegion && IsInside(p, i, jj, bbs, size);
                        if (insideOtherBox || !region.Contains(p)) continue;
                        if (!intersectRegion) yield return p - add.Get2DCorner(3 - k); else
                            yield return p - add.Get2DCorner(k % 2 == 0 ? k + 1 : k - 1);
                    }
                }
            }


        }

        /// <summary>
        /// Boundary points count as inside here, unlike in the overloads that skip given indices.
        /// </summary>
        private static bool IsInside(Vector2 p, QuickBoundingBox[] bbs, int size)
        {

            for (int b = 0; b < size; b++)
            {
                if (bbs[b].Contains(p)) return true;
            }
            return false;

        }

        /// <summary>
        /// Ignores box i and counts only strict interiors, so a corner shared with a touching box
        /// stays usable.
        /// </summary>
        private static bool IsInside(Vector2 p, int i, QuickBoundingBox[] bbs, int size)
        {
            for (int b = 0; b < size; b++)
            {
                if (b == i) continue;
                if (bbs[b].ContainsExceptBoundary(p)) return true;
            }
            return false;
        }

        private static bool IsInside(Vector2 p, int i, int j, QuickBoundingBox[] bbs, int size)
        {
            for (int b = 0; b < size; b++)
            {
                if (b == i || b == j) continue;
                if (bbs[b].ContainsExceptBoundary(p)) return true;
            }
            return false;
        }
    }
}
