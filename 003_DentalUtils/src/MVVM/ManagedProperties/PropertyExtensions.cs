/*
 * Helpers around managed properties: dependency registration, an element-wise array comparator,
 * collection copying, tags stored as a ';'-separated string property, and constructor arguments
 * that keep array properties non-null.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedCollections;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Dental.Utils.MVVM.ManagedProperties
{

    public static class PropertyExtensions
    {
        /// <summary>
        /// Makes dependent refresh (and notify its owner) whenever p changes.
        /// </summary>
        public static void AddDependentProperty(this IProperty p, IProperty dependent) => p.Dependencies.Add(dependent);

        public static void RemoveDependentProperty(this IProperty p, IProperty dependent) => p.Dependencies.Remove(dependent);

        /// <summary>
        /// Reference-equal arrays, including two nulls, are equal; otherwise the lengths and then
        /// each element must match under the default comparer. For example, [1,2] vs [1,2] is true
        /// and [1,2] vs [2,1] is false.
        /// </summary>
        public static bool ArraysEqual<T>([AllowNull] T[]? a1, [AllowNull] T[]? a2)
        {
            if (a1 == a2)
                return true;
            if (a1 == null || a2 == null)
                return false;
            if (a1.Length != a2.Length)
                return false;
            var comparer = EqualityComparer<T>.Default;
            return !a1.Where((t, i) => !comparer.Equals(t, a2[i])).Any();
        }

        /// <summary>
        /// Drops null elements; a null array gives an empty one.
        /// </summary>
        public static T[]? NoNullArrayWithoutNull<T>(T[]? a) where T : class
            => (a?.Where(t => t != null).ToArray()) ?? Array.Empty<T>();

        /// <summary>
        /// Copies the elements of src to dst
        /// </summary>
        public static void SyncCollection<T>(this ObservableCollection<T> dst, IEnumerable<T>? src)
        {
            dst.UIAddRange(src, true, asBatch: true);
        }

        /// <summary>
        /// Copies the elements of src to dst
        /// </summary>
        public static void SyncCollection<T>(this CompatibleCollection<T> dst, IEnumerable<T>? src)
        {
            // Clears, then appends, so dst ends up holding the elements of src in order.
            dst.Clear();
            dst.AddRange(src);
        }

        public static Task SyncCollectionNicelyAsync<T>(this ObservableCollection<T> dst, IEnumerable<T>? src)
        {
            return dst.UIAddRangeAsync(src, true, true);
        }

        /// <summary>
        /// Application may freeze since reallocates the collection
        /// </summary>
        [Obsolete("Reallocates the collection - must be checked")]
        public static async Task SyncCollectionAsync<T>(this ObservableCollection<T> dst, IEnumerable<T>? src)
        {
            // The Clear and the Adds run as one UI action; a null source leaves dst empty.
            await AsyncTasks.RunInUIAsync(() =>
            {
                dst.Clear();
                if (src == null) return;
                foreach (var t in src)
                    dst.Add(t);
            });
        }

        public static string[] GetTagsProperty(UIPropertyC<string?> src)
        {
            // Splits on ';' and drops empty parts: "a;;b;" gives ["a","b"], and a null value gives
            // an empty array.
            return (src.Value?.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries)) ?? Array.Empty<string>();
        }

        public static void SetTagsProperty(UIPropertyC<string?> dst, string?[]? value)
        {
            // Removes duplicates before joining, so ["a","b","a"] stores "a;b"; a null array
            // stores null. A null element becomes an empty segment, which GetTagsProperty drops.
            dst.Set(value == null ? null : string.Join(";", value.Distinct()));
        }

        public static PropertyCA<T?[]> NonNullArrayProperty<T>()
        {
            // The validator turns every null write into an empty array, so values that pass
            // through validation are never null; the default is an empty array as well.
            return new((value, _) => value ?? Array.Empty<T>(), Array.Empty<T>());
        }

        public static PropertyCA<T?[]> NonNullArrayProperty<T>(IEnumerable<T?> defaultValue)
        {
            // Copies the sequence once into the default array.
            return new((value, _) => value ?? Array.Empty<T>(), defaultValue.ToArray());
        }

    }
}
