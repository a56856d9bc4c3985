/*
 * Holds mesh data for a print studio item and decides whether two cache records describe the same
 * item. MeshCopy only bundles the components, centers and vertices passed to its constructor.
 * CacheData.IsSame compares fields one at a time and returns false at the first difference, so the
 * order of the checks changes only how soon it stops, not the result.
 */
using System;
using System.Collections.Generic;

using Vector3 = System.Numerics.Vector3;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioItem : IPrintStudioChecked
    {
        public class MeshCopy
        {
            public readonly List<int[]> Components;
            public readonly List<Vector3> Centers;
            public readonly Vector3[] Vertices;

            /// <summary>
            /// Stores the three references as given; the lists and array are not copied, so later
            /// changes made through the caller's references show here.
            /// </summary>
            public MeshCopy(List<int[]> components, List<Vector3> centers, Vector3[] vertices)
            {
                Components = components;
                Vertices = vertices;
                Centers = centers;
            }
        }

        public partial class CacheData
        {
            public bool IsSame(CacheData src)
            {
                // A null source never matches.
                if (src == null) return false;
                if (Volume != src.Volume) return false;
                if (M != src.M) return false;
                if (CI_M != src.CI_M) return false;
                if (V != src.V) return false;
                if (MultiTeeth != src.MultiTeeth) return false;
                // Indication uses an ordinal, case-sensitive comparison, unlike the next two
                // fields; two nulls count as equal.
                if (!string.Equals(Indication, src.Indication)) return false;
                // Null and empty are treated alike and case is ignored, so null matches "" and
                // "Zirconia" matches "ZIRCONIA".
                if (!string.Equals(Material ?? String.Empty, src.Material ?? String.Empty,
                    StringComparison.InvariantCultureIgnoreCase)) return false;
                if (!string.Equals(ToothColor ?? String.Empty, src.ToothColor ?? String.Empty,
                    StringComparison.InvariantCultureIgnoreCase)) return false;
                // Each list must match in length and element by element in order, so the same
                // items in a different order return false.
                if (PreparationLine.Count != src.PreparationLine.Count) return false;
                for (int i = 0; i < PreparationLine.Count; i++)
                {
                    var a = PreparationLine[i];
                    var b = src.PreparationLine[i];

                    if (a != b)
                        return false;
                }
                if (PreparationLineEx.Count != src.PreparationLineEx.Count) return false;
                for (int i = 0; i < PreparationLineEx.Count; i++)
                {
                    var a = PreparationLineEx[i];
                    var b = src.PreparationLineEx[i];

                    if (a != b)
                        return false;
                }
                if (ToothNumbers.Count != src.ToothNumbers.Count) return false;
                for (int i = 0; i < ToothNumbers.Count; i++)
                {
                    var a = ToothNumbers[i];
                    var b = src.ToothNumbers[i];

                    if (a != b)
                        return false;
                }
                return true;
            }
        }
    }
}
