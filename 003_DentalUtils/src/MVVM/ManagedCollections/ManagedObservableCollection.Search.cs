namespace Dental.Utils.MVVM.ManagedCollections {
    public partial class ManagedObservableCollection<TSource> {
        /// <summary>
        /// The first non-null result of select over the items in order, or null when every item
        /// gives null.
        /// </summary>
        public TResult? FirstNonNullOrDefault<TResult>(Func<TSource, TResult?> select) where TResult : class {
            foreach (var item in Source) {
                var result = select(item);
                if (result != null) return result;
            }
            return null;
        }
    }
}
