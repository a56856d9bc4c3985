using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// Inserts the item on the UI thread before the first item the comparer orders after it,
        /// so a collection kept in the comparer's order stays in it (equal items keep their
        /// adding order).
        /// </summary>
        public static Task UIAddSortedAsync<T>(this IList<T> collection, T item, IComparer<T> comparer)
            => AsyncTasks.RunInUIAsync(() =>
            {
                var i = 0;
                while (i < collection.Count && comparer.Compare(collection[i], item) <= 0) i++;
                collection.Insert(i, item);
            });
    }
}
