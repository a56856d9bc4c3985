/*
 * Thread-safe set of bindings, locked on the instance itself. The set is created on the first Add
 * and reset to null when it empties or is cleared, so an unused block holds no collection.
 */
namespace Dental.Utils.MVVM.ManagedProperties
{
    public abstract class PropertyBindingBlockBase<T>
    {
        protected HashSet<T>? Bindings;
        protected readonly object Lock;

        protected PropertyBindingBlockBase()
        {
            // Because the lock is the instance itself, outside code that locks the same object
            // also blocks Add, Remove, Clear, GetAll and Any.
            Lock = this;
        }
        public void Add(T b)
        {
            lock (Lock)
            {
                Bindings??= new();
                Bindings.Add(b);
            }
        }
        public void Remove(T b)
        {
            lock (Lock)
            {
                if (Bindings == null) return;
                Bindings.Remove(b);
                if (Bindings.Count == 0)
                    Bindings = null;
            }
        }

        public void Clear()
        {
            lock (Lock)
            {
                if (Bindings == null) return;
                Bindings.Clear();
                Bindings = null;
            }
        }

        /// <summary>
        /// Returns only the members that are IProperty; entries of other types, such as casts that
        /// are not properties, are left out.
        /// </summary>
        public List<IProperty> GetAll()
        {
            lock (Lock)
            {
                return Bindings == null ? new List<IProperty>() : Bindings.OfType<IProperty>().ToList();
            }
        }

        public bool Any
        {
            get
            {
                lock (Lock)
                {
                    return Bindings != null && Bindings.Any();
                }
            }
        }
    }
}
