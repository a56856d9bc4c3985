/*
 * A lazy event receives state-change notices and can be run directly, either awaited or not,
 * cancelled, bound to collection-changed sources, and disposed.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Dental.Utils.MVVM.LazyEvents
{
    public interface ILazyEvent : IDisposable
    {
        void NotifyStateChange();
        Task DirectExecuteAsync();
        void DirectExecuteNoWait();
        void Cancel();
        void BindToObservableCollection(INotifyCollectionChanged collection);
        void UnbindFromObservableCollection(INotifyCollectionChanged collection);
        void DisposeHint();
    }
}
