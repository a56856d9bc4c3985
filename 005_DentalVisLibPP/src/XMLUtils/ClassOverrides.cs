/*
 * Keeps one process-wide table that redirects one name to another and matches names without regard
 * to case. Every member locks the same dictionary, so changes, lookups and snapshots made on
 * different threads do not interleave. GetOverride resolves a name by following redirects through
 * the table, and GetOverrides hands out a copy to enumerate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Dental.Utils.Core;

namespace Dental.VisLibPP.XMLUtils
{
    [Utils.Core.Singleton]
    public class ClassOverrides
    {
        /// <summary>
        /// The instance sits in a nested class with an explicit static constructor, so it is not
        /// built until Instance is first read.
        /// </summary>
        private class Nested
        {
            internal static readonly ClassOverrides SingletonInstance;

            static Nested()
            {
                // To allow singleton classes to construct other singletons.
                SingletonInstance = new ClassOverrides();
            }
        }

        public void AddOverride(string from, string to)
        {
            lock (_overrides)
            {
                // The dictionary keeps its default case-sensitive comparer, so matches are found
                // by scanning. An existing entry keeps the casing of its first key and only its
                // target changes: adding "foo" after "Foo" updates the "Foo" entry.
                foreach (KeyValuePair<string, string> kvp in _overrides.Where(p => string.Equals(p.Key, from, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    _overrides[kvp.Key] = to;
                    return;
                }
                _overrides.Add(from, to);
            }
        }

        public void RemoveOverride(string from)
        {
            lock (_overrides)
            {
                // This removes every case-insensitive match. ToList collects the keys first
                // because removing entries while enumerating the dictionary would throw.
                foreach (var key in _overrides.Where(p => string.Equals(p.Key, from, StringComparison.OrdinalIgnoreCase)).Select(p => p.Key).ToList())
                {
                    _overrides.Remove(key);
                }
            }
        }

        public void ClearOverrides()
        {
            lock (_overrides)
            {
                _overrides.Clear();
            }
        }

        public string GetOverride(string from)
        {
            lock (_overrides)
            {
                // Follows the redirect chain until a name has no entry, so "A"→"B"→"C" returns
                // "C". A cycle such as "A"→"B"→"A" stops when a name repeats and returns that name.
                HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                while (visited.Add(from))
                {
                    // AddOverride never stores two keys that differ only in case, so at most one
                    // entry matches here.
                    List<KeyValuePair<string, string>> current = _overrides.Where(p => string.Equals(p.Key, from, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (!current.Any())
                    {
                        break;
                    }
                    from = current[0].Value;
                }
                return from;
            }
        }

        public List<KeyValuePair<string, string>> GetOverrides()
        {
            lock (_overrides)
            {
                // The copy is taken under the lock, so callers can enumerate it without holding
                // the lock.
                return _overrides.ToList();
            }
        }

        public static ClassOverrides Instance => Nested.SingletonInstance;

        private readonly Dictionary<string, string> _overrides = new Dictionary<string, string>();
    }
}
