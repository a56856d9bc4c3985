/*
 * An ObservableCollection whose indexer setter checks read-only state and bounds, then replaces
 * the item in place. It raises a Replace change carrying both the new and the old item.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Dental.Utils.MVVM.ManagedCollections;

namespace Dental.Utils.MVVM
{
    public class ObservableCollectionWithReplacement<T> : ObservableCollection<T>
    {
        new public T this[int index]
        {
            get => base[index];
            set
            {
                if (((ICollection<T>)this).IsReadOnly)
                {
                    throw new NotSupportedException();
                }
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException();
                }
                SetItem(index, value);
            }
        }

        protected override void SetItem(int index, T item)
        {
            // Throws if a CollectionChanged handler modifies the collection while several handlers
            // are being notified.
            CheckReentrancy();
            T val = this[index];
            Items[index] = item;
            // Count is unchanged, so only the indexer property is reported.
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new(NotifyCollectionChangedAction.Replace, item, val, index));
        }
    }
}
