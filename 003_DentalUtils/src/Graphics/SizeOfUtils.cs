/*
 * Caches Marshal.SizeOf results per type in a dictionary, locking on it so concurrent callers
 * compute and insert each type once.
 */
using System.Runtime.InteropServices;

namespace Dental.Utils.Graphics;

public static class SizeOfUtils
{
    public static int SizeOf<T>()
    {
        lock (Sizes)
        {
            var t = typeof(T);
            if (Sizes.TryGetValue(t, out var s)) return s;

            s = Marshal.SizeOf<T>();
            Sizes.Add(t, s);
            return s;
        }
    }

    private static readonly Dictionary<Type, int> Sizes = new();
}
