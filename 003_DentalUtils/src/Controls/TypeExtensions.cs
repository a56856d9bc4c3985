using System;
using System.Collections.Generic;

namespace Dental.Utils.Controls
{
    internal static class TypeExtensions
    {
        /// <summary>
        /// The type itself first, then each base type up to object.
        /// </summary>
        public static IEnumerable<Type> GetTypeHierarchy(this Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                yield return t;
            }
        }
    }
}
