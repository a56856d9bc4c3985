using System;
using System.Collections.Generic;

namespace Dental.Utils.XMLUtils
{
    /// <summary>
    /// The named XML entities of one type read so far, so a later entity can refer to an earlier
    /// one by its name (a named colour, a style copied from another). Clear before reading a file
    /// again.
    /// </summary>
    public class AllXMLEntities<T> where T : class
    {
        public static AllXMLEntities<T> Instance { get; } = new();

        private readonly Dictionary<string, T> _entities = new();

        private AllXMLEntities()
        {
        }

        /// <summary>
        /// Registers the entity under its name and returns null; when another entity was already
        /// registered under that name, that one is kept and returned instead.
        /// </summary>
        public T Access(T entity, Func<T, string> nameOf)
        {
            var name = nameOf(entity);
            if (name == null) return null;
            lock (_entities)
            {
                if (_entities.TryGetValue(name, out var existing) && !ReferenceEquals(existing, entity)) return existing;
                _entities[name] = entity;
                return null;
            }
        }

        /// <summary>The entity registered under the name, or null.</summary>
        public T Search(string name, Func<T, string> nameOf)
        {
            if (name == null) return null;
            lock (_entities)
            {
                return _entities.TryGetValue(name, out var entity) ? entity : null;
            }
        }

        public void Clear()
        {
            lock (_entities) _entities.Clear();
        }
    }
}
