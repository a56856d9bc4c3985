using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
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
        public static string FormatResourceStringWithValues(this string resourceKey, IEnumerable<float>? values = null, params string[]? texts)
            => FormatResourceStringWithValues<string>(resourceKey, (values ?? []).Select(v => v.ToString("0.##", CultureInfo.CurrentCulture)), texts);

        /// <summary>The same with values of another kind, shown as they print.</summary>
        public static string FormatResourceStringWithValues<T>(this string resourceKey, IEnumerable<T>? values, params string[]? texts)
            => Resources.GetString(resourceKey, (values ?? []).Cast<object>().Concat(texts ?? []).ToArray());

        /// <summary>
        /// Replaces the content on the UI thread: the items held so far are disposed and removed,
        /// then the new items are added in order.
        /// </summary>
        public static void UIDisposeAndAddRange<T>(this IList<T> collection, IEnumerable<T>? items) => AsyncTasks.RunInUI(() =>
        {
            foreach (var item in collection) (item as IDisposable)?.Dispose();
            collection.Clear();
            foreach (var item in items ?? []) collection.Add(item);
        });

        /// <summary>Inserts the item at the index on the UI thread.</summary>
        public static Task UIInsertAsync<T>(this IList<T> collection, int index, T item)
            => AsyncTasks.RunInUIAsync(() => collection.Insert(index, item));
    }
}
