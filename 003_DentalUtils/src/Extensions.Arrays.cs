using System;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>A comparison that orders by the first key, then the second, then the third.</summary>
        public static Comparison<T> Comparer<T, TKey1, TKey2, TKey3>(Func<T, TKey1> key1, Func<T, TKey2> key2, Func<T, TKey3> key3)
            where TKey1 : IComparable<TKey1> where TKey2 : IComparable<TKey2> where TKey3 : IComparable<TKey3>
            => (a, b) =>
            {
                var c = key1(a).CompareTo(key1(b));
                if (c != 0) return c;
                c = key2(a).CompareTo(key2(b));
                return c != 0 ? c : key3(a).CompareTo(key3(b));
            };

        /// <summary>Grows the array to at least count elements, keeping its items; a longer array stays as it is.</summary>
        public static void EnsureArrayCount<T>(ref T[] array, int count)
        {
            if (array.Length < count) Array.Resize(ref array, count);
        }
    }
}
