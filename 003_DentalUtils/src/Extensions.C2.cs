using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>Inserts the item at the index on the UI thread.</summary>
        public static Task UIInsertAsync<T>(this IList<T> collection, int index, T item)
            => AsyncTasks.RunInUIAsync(() => collection.Insert(index, item));
    }
}
