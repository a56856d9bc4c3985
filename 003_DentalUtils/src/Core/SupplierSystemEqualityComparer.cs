/*
 * Treats two implant selection items as equal when their SupplierSystem values match, ignoring
 * case under the invariant culture. The hash uses the same comparer so it agrees with Equals, and
 * a null system value hashes to 0.
 */
using System.Collections.Generic;

namespace Dental.Utils.Core
{
    public class SupplierSystemEqualityComparer : IEqualityComparer<ImplantSelectionItem>
    {
        public bool Equals(ImplantSelectionItem a, ImplantSelectionItem b)
        {
            return string.Equals(a?.SupplierSystem.Value, b?.SupplierSystem.Value, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(ImplantSelectionItem instance)
        {
            return instance.SupplierSystem.Value == null ? 0 : System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(instance.SupplierSystem.Value);
        }
    }
}
