using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Dental.Utils.MVVM.ManagedCollections
{
    /// <summary>
    ///     Not a very fast collection providing a number of advantages.
    ///     Inherits List for convenience while maintaining the properties needed for instant collection
    ///     replacement wia binding (compatibility).
    ///     Also contains some things from IP collection to allow adding a list of items at once.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CompatibleCollection<T>
        : List<T>
            , ICompatibleCollection
    {
        /// <summary>
        ///     CTOR
        /// </summary>
        public CompatibleCollection(IEnumerable<T> items)
            : base(items)
        {
            // Set the type
            TypeOfItems = typeof(T);
        }

        /// <summary>
        ///     CTOR
        /// </summary>
        public CompatibleCollection()
        {
            // Set the type
            TypeOfItems = typeof(T);
        }

        /// <summary>
        ///     Property that provides the contents of this list.
        /// </summary>
        public List<T> Value
        {
            // Returns a copy, so changes to the returned list do not affect this collection.
            get => this.ToList();
            set
            {
                // A null value empties the list rather than throwing.
                Clear();
                if (value is not null)
                    foreach (var i in value)
                        Add(i);
            }
        }

        /// <summary>
        ///     Property that provides the type of this collection
        /// </summary>
        public Type TypeOfItems { get; private set; }

        /// <summary>
        ///     Sets the number of elements this collection should contain.
        /// </summary>
        /// <param name="value">The value</param>
        public void SetCount(int value)
        {
            // Positive num means surplus items and negative means missing ones; for example Count
            // 5 and value 3 gives num 2, removing two items.
            var num = Count - value;

            // Remove things
            while (num > 0)
            {
                // Surplus items are removed from the front, so the items kept are the last ones.
                RemoveAt(0);
                num--;
            }

            // Add things
            while (num < 0)
            {
                // New slots hold default(T), which is null for reference types, until SetAt fills
                // them.
                Add(default);
                num++;
            }
        }

        /// <summary>
        ///     Sets the value at the specified index (helper function).
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetAt(int index, object value) => this[index] = (T)value;

        /// <summary>
        ///     Returns elements in this list as a list of objects
        /// </summary>
        public List<object> Elements => this.Cast<object>().ToList();
    }
}
