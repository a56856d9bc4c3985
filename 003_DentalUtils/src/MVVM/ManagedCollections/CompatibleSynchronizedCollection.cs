using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Dental.Utils.MVVM.ManagedCollections
{
    /// <summary>
    ///     A synchronized collection maintained by ObservableFilteredCollection and provided to users to maintain
    ///     synchronized access to collections while avoiding locking on their own.
    ///     It works by having ObservableFilteredCollection handle all the locking while providing access to it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CompatibleSynchronizedCollection<T>
        : List<T>, ICompatibleCollection
    {
        /// <summary>
        ///     CTOR
        /// </summary>
        public CompatibleSynchronizedCollection(IEnumerable<T> items)
            : base(items)
        {
            // Set the type
            TypeOfItems = typeof(T);
        }

        /// <summary>
        ///     CTOR
        /// </summary>
        public CompatibleSynchronizedCollection()
        {
            // Set the type
            TypeOfItems = typeof(T);
        }

        /// <summary>
        ///     Provides the type of items contained in this collection
        /// </summary>
        public Type TypeOfItems { get; private set; }

        /// <summary>
        ///     Sets the number of elements this collection should contain.
        /// </summary>
        /// <param name="value">The value</param>
        public void SetCount(int value)
        {
            // Positive num removes surplus from the front and negative num appends default items;
            // for example Count 4 and value 6 appends two.
            var num = Count - value;

            // Remove things
            while (num > 0)
            {
                // Removing index zero shifts all remaining items, so shrinking by k costs k times
                // the list length.
                RemoveAt(0);
                num--;
            }

            // Add things
            while (num < 0)
            {
                // Appended slots hold default(T) until SetAt writes them.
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
