using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dental.Utils.Core;

#nullable enable

namespace Dental.Utils.MVVM.ManagedCollections
{
    /// <summary>
    ///     Observables collection used to provide binding capabilities.
    ///     The standard implementation doesn't allow replacement of an entire collection, which makes the
    ///     ObservableCollection effectively useless.
    ///     We therefore extended the collection type with an additional get/set property to bind to.
    ///     For further compatibility, we also implement the ICompatibleCollection interface that allows interchange
    ///     between the two collection types.
    ///     To simulate replacement in a single UI operation which prevents repeated redraws, we make a check for replacement
    ///     on this binding,
    ///     which then copies all the values from the new collection and then sends a general Reset event to inform the XAML
    ///     engine
    ///     that a complete replacement has been done (and thus avoids iteration over a huge amount of Remove and Add
    ///     operations).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CompatibleObservableCollection<T>
        : ObservableCollection<T>, ICompatibleObservableCollection
    {
        /// <summary>
        ///     CTOR
        /// </summary>
        /// <param name="items"></param>
        public CompatibleObservableCollection(IEnumerable<T> items, Action? change = default)
            : base(items)
        {
            // Set the type
            TypeOfItems = typeof(T);

            // The callback receives no arguments, so it cannot tell which kind of change occurred.
            if (change != default) CollectionChanged += (sender, args) => { change(); };
        }

        /// <summary>
        ///     CTOR
        /// </summary>
        public CompatibleObservableCollection(Action? change = default)
        {
            // Set the type
            TypeOfItems = typeof(T);

            // Every Add and Remove raises the callback separately, including each step of Value
            // and SetCountUI.
            if (change != default) CollectionChanged += (sender, args) => { change(); };
        }

        /// <summary>
        ///     Provides the type of items contained in this collection
        /// </summary>
        public Type TypeOfItems { get; private set; }

        /// <summary>
        ///     Sets the number of elements this collection should contain on the UI thread.
        /// </summary>
        /// <param name="value">The value</param>
        public void SetCountUI(int value)
        {
            // Count 2 and value 5 gives num -3, so three default items are appended.
            var num = Count - value;

            // Remove things
            while (num > 0)
            {
                // Each RemoveAt raises its own change notification, so shrinking by many items
                // causes many UI updates.
                RemoveAt(0);
                num--;
            }

            // Add things
            while (num < 0)
            {
                Add(default);
                num++;
            }
        }

        /// <summary>
        ///     Sets the value at the specified index (helper function) on the UI thread.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetAtUI(int index, object value) => this[index] = (T)value;

        /// <summary>
        ///     Returns elements in this list as a list of objects
        /// </summary>
        public List<object> Elements => this.Cast<object>().ToList();

        /// <summary>
        ///     Property that provides getting and setting the contents of this collection as if it were a value
        /// </summary>
        public List<T> Value
        {
            get => this.ToList();
            set
            {
                // Clear raises a Reset notification, after which each Add raises its own
                // notification.
                Clear();

                // A null value leaves the collection empty.
                if (value is not null)
                    foreach (var i in value)
                        Add(i);
            }
        }
    }
}
