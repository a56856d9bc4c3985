using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>True when any of the flags is set.</summary>
        public static bool AnyTrue(this IList<bool> list) => list.Any(b => b);

        /// <summary>True when every flag is set (an empty list gives true).</summary>
        public static bool AllTrue(this IList<bool> list) => list.All(b => b);

        public static bool IsNullOrEmpty<T>(this T[]? array) => array == null || array.Length == 0;
    }
}
