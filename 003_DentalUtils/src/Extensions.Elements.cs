using System.Diagnostics.CodeAnalysis;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// The element at index, or null when the index lies outside the list. S is for value
        /// elements, N for nullable value elements, C for class elements.
        /// </summary>
        public static T? ElementAtOrNullS<T>(this IReadOnlyList<T> list, int index) where T : struct
            => index >= 0 && index < list.Count ? list[index] : null;

        public static T? ElementAtOrNullN<T>(this IReadOnlyList<T?> list, int index) where T : struct
            => index >= 0 && index < list.Count ? list[index] : null;

        public static T? ElementAtOrNullC<T>(this IReadOnlyList<T?> list, int index) where T : class
            => index >= 0 && index < list.Count ? list[index] : null;

        /// <summary>
        /// Grows the array (or makes one when it is null) to at least size elements; elements it
        /// already holds are kept.
        /// </summary>
        public static void EnsureCapacity<T>([NotNull] ref T[]? array, int size)
        {
            array ??= [];
            if (array.Length < size)
                Array.Resize(ref array, size);
        }

        /// <summary>
        /// Trims the array to at most size elements.
        /// </summary>
        public static void ShrinkCapacity<T>([NotNull] ref T[]? array, int size)
        {
            array ??= [];
            if (array.Length > size)
                Array.Resize(ref array, size);
        }
    }
}
