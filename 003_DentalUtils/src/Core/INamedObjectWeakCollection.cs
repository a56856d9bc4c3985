/*
 * A collection of class objects with add, remove and lookup by string key.
 */
namespace Dental.Utils.Core
{
    public interface INamedObjectWeakCollection<T>
        where T: class
    {
        void Add(T o);

        void Remove(T o);

        bool TryGetValue(string key, out T value);
    }
}
