using System;
using System.Collections.Generic;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>The first non-null result the selector gives over the items, or null when none gives one.</summary>
        public static TResult? FirstNonNullOrDefault<T, TResult>(this IEnumerable<T> source, Func<T, TResult?> selector) where TResult : class
        {
            foreach (var item in source)
                if (selector(item) is { } result)
                    return result;
            return null;
        }

        /// <summary>True when the value is NaN or an infinity.</summary>
        public static bool IsNanOrInfinity(this float value) => !float.IsFinite(value);
    }
}
