/*
 * Caches one helper view model per parameter value, with a separate singleton instance for each
 * pair of type arguments.
 */
using System;
using System.Collections.Generic;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;

namespace Dental.Utils.DataServices;

[Singleton]
public class HelperVMs<THelper, TParam> where THelper : ITypedHelperVM<TParam>
{
    private readonly Dictionary<TParam, THelper> _helpers = new();

    private HelperVMs()
    {
    }

    public static HelperVMs<THelper, TParam> Instance => Nested.SingletonInstance;

    public THelper Construct(TParam p, Func<TParam, THelper> constructor)
    {
        lock (_helpers)
        {
            // Repeat calls with an equal key return the first instance and ignore the new
            // constructor. The constructor runs inside the lock, so concurrent callers build at
            // most one helper per key.
            if (_helpers.ContainsKey(p)) return _helpers[p];

            var result = constructor(p);
            // Every cached helper is marked Pinned before it is stored.
            result.Pinned = true;
            _helpers.Add(p, result);
            return result;
        }
    }

    public void Clear()
    {
        lock (_helpers)
        {
            // Drops cached helpers without resetting their Pinned flag.
            _helpers.Clear();
        }
    }

    private class Nested
    {
        internal static readonly HelperVMs<THelper, TParam> SingletonInstance = new();

        static Nested()
        {
        }
    }
}
