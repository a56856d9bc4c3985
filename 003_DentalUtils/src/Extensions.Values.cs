using System;
using System.Collections.Generic;
using Dental.Utils.Core.Async;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        public static float Abs(this float value) => MathF.Abs(value);

        /// <summary>
        /// The later of two optional dates; a missing date gives way to the other one.
        /// </summary>
        public static DateTime? MaxN(this DateTime? a, DateTime? b) => a is null ? b : b is null || a >= b ? a : b;

        /// <summary>
        /// Every value of an enum, in declaration order.
        /// </summary>
        public static T[] GetValues<T>() where T : struct, Enum => Enum.GetValues<T>();

        /// <summary>
        /// Removes, on the UI thread, every item the criterion picks, like UIRemove does for one.
        /// </summary>
        public static void UIRemoveAll<T>(this IList<T> collection, Func<T, bool> criterion) => AsyncTasks.RunInUI(() =>
        {
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                if (criterion(collection[i])) collection.RemoveAt(i);
            }
        });
    }
}

