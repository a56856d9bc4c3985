using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>True for a missing sequence and for one with no element.</summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items) => items is null || !items.Any();
    }
}
