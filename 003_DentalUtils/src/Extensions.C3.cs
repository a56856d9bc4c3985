using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dental.Utils.Core.Async;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// The resource text for a history entry, filled with the numeric values first and the texts
        /// after them: with values [2.5] and texts ["Upper jaw"], "{0} mm on {1}" gives
        /// "2.5 mm on Upper jaw". Values show at most two decimals.
        /// </summary>
        public static string FormatResourceStringWithValues(this string resourceKey, IEnumerable<float> values = null, params string[] texts)
        {
            IEnumerable<object> numbers = (values ?? Enumerable.Empty<float>()).Select(v => (object)v.ToString("0.##", CultureInfo.CurrentCulture));
            return Resources.GetString(resourceKey, numbers.Concat(texts ?? []).ToArray());
        }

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

        /// <summary>
        /// Replaces the content on the UI thread: the items held so far are disposed and removed,
        /// then the new items are added in order.
        /// </summary>
        public static void UIDisposeAndAddRange<T>(this IList<T> collection, IEnumerable<T> items) => AsyncTasks.RunInUI(() =>
        {
            foreach (var item in collection) (item as IDisposable)?.Dispose();
            collection.Clear();
            foreach (var item in items ?? []) collection.Add(item);
        });
    }
}
