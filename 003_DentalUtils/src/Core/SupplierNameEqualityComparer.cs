/*
 * Treats two implant selection items as equal when their SupplierName values match, ignoring case
 * under the invariant culture. The hash uses the same comparer so it agrees with Equals, and a
 * null supplier name hashes to 0.
 */
using System;
using System.Collections.Generic;

namespace Dental.Utils.Core
{
    public class SupplierNameEqualityComparer : IEqualityComparer<ImplantSelectionItem>
    {
        public bool Equals(ImplantSelectionItem a, ImplantSelectionItem b)
        {
            return string.Equals(a?.SupplierName.Value, b?.SupplierName.Value, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(ImplantSelectionItem instance)
        {
            return instance.SupplierName.Value is string name ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(name) : 0;
        }
    }
}
