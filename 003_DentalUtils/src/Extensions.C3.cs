using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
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
        /// The resource text for a history entry, filled with the values first and the texts after
        /// them: with values [2.5] and texts ["Upper jaw"], "{0} mm on {1}" gives "2.5 mm on Upper
        /// jaw". Fractional values show at most two decimals.
        /// </summary>
        public static string FormatResourceStringWithValues(this string resourceKey, IEnumerable values = null, params string[] texts)
        {
            var args = new List<object>();
            foreach (var v in values ?? Array.Empty<object>())
                args.Add(v is float or double or decimal ? ((IFormattable)v).ToString("0.##", CultureInfo.CurrentCulture) : v);
            args.AddRange(texts ?? []);
            return Resources.GetString(resourceKey, args.ToArray());
        }

        /// <summary>
        /// Replaces the content on the UI thread: the items held so far are disposed and removed,
        /// then the new items are added in order.
        /// </summary>
        public static void UIDisposeAndAddRange<T>(this ICollection<T> collection, IEnumerable<T> items) => AsyncTasks.RunInUI(() =>
        {
            foreach (var item in collection) (item as IDisposable)?.Dispose();
            collection.Clear();
            foreach (var item in items ?? []) collection.Add(item);
        });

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

