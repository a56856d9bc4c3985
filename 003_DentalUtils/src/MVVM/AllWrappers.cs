/*
 * Keeps one shared default instance per type, built on demand through a parameterless constructor
 * and held only by weak reference. All lookups and creation run under a lock on the defaults set.
 * A second set marks types whose constructor is running, so that code can query InCreatingDefault.
 */
using Dental.Utils.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.MVVM
{
    [Singleton]
    public class AllWrappers
    {
        public static AllWrappers Instance => Nested.SingletonInstance;

        readonly HashSet<WeakReference<Object>> _defaults = new();
        readonly HashSet<Type> _inCreatingDefault = new();

        private AllWrappers()
        {
        }

        public List<WeakReference<Object>> EnumerateDefaults()
        {
            lock (_defaults)
                return _defaults.ToList();
        }

        public bool InCreatingDefault<T>()
            => _inCreatingDefault.Contains(typeof(T));

        /// <summary>
        /// A live default of a subtype also satisfies T. If construction throws, null is returned
        /// and nothing is stored.
        /// </summary>
        public T? GetOrCreateDefault<T>() where T : class
        {
            lock (_defaults)
            {
                foreach (var weak in _defaults)
                    if (weak.TryGetTarget(out var d) && d is T t)
                        return t;

                try
                {
                    _inCreatingDefault.Add(typeof(T));
                    var it = (T)Activator.CreateInstance(typeof(T))!;
                    _defaults.Add(new WeakReference<Object>(it));
                    return it;
                }
                catch
                {
                    return default;
                }
                finally
                {
                    _inCreatingDefault.Remove(typeof(T));
                }
            }
        }

        private class Nested
        {
            internal static readonly AllWrappers SingletonInstance = new AllWrappers();

            /// <summary>
            /// The empty static constructor delays creating the instance until Nested is first
            /// used.
            /// </summary>
            static Nested()
            {
            }
        }
    }
}
