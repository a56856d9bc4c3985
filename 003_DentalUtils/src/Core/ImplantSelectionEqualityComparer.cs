/*
 * Treats two implant selection items as equal when their ShortName values match, ignoring case
 * under the invariant culture. The hash uses the same case-insensitive comparer, so items that
 * compare equal hash alike, and a null name hashes to 0.
 */
using System.Collections.Generic;

namespace Dental.Utils.Core
{
    public class ImplantSelectionEqualityComparer : IEqualityComparer<ImplantSelectionItem>
    {
        public bool Equals(ImplantSelectionItem a, ImplantSelectionItem b)
        {
            return string.Equals(a?.ShortName.Value, b?.ShortName.Value, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(ImplantSelectionItem instance)
        {
            return instance.ShortName.Value is string name ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(name) : 0;
        }
    }
}
