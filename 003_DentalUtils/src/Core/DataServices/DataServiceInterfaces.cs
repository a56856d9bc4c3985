/*
 * Contracts for a graph of data services: a service can be activated, deactivated and cleaned,
 * registers dependents that are notified of changes, and reports whether it is ready, initialized
 * or obsolete. Typed services expose their backing collection, read it through a predicate that
 * returns a DataSnapshot, and write to it through an action or function over the live collection.
 * Further contracts add expanding a date range, switching a time frame, refreshing, parameterized
 * parents that bind DataAcquirer objects and collect data, and helper view models that can be
 * activated and pinned.
 */
using Dental.Utils.MVVM.ManagedCollections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Dental.Utils.Core.DataServices
{
    public interface ICodeDataService
    {
        void SetParentDataService(IParameterizedDataService parent);
    }

    public interface ICollectionMapper : IDisposable
    {
        IDataService Dependency { get; }
    }

    public interface IDataService : IDisposable
    {
        bool Background { get; }
        bool Sensitive { get; }

        void Activate();
        void Deactivate();
        Task CleanAsync();
        void AddDependent(IDataServiceDependent dependent);
        void RemoveDependent(IDataServiceDependent dependent);
        Task RespondToDependenciesAsync();
        Task<bool> IsReadyAsync();

        bool WasInitialized { get; }

        bool CheckIfObsolete();

        string NameSuffix { get; }
        DateTime? UpdateTimeStampUTC { get; }
    }

    public interface IDataServiceDependent : IDisposable, IAsyncWaitable
    {
        /// <summary>
        /// Dependency is the primary service; AdditionalDependencies lists any further services
        /// beyond it.
        /// </summary>
        IDataService Dependency { get; }
        IEnumerable<IDataService> AdditionalDependencies { get; }

        Task NotifyOnChangeAsync();
    }

    /// <summary>
    /// A dependent whose own output is a collection of T that others can follow in turn.
    /// </summary>
    public interface IDataServiceDependentType<T> : IDataServiceDependent
    {
        ObservableCollectionSafe<T> Result { get; }
    }

    public interface IDataServiceRawType<TData> : IDataService
    {
        ObservableCollection<TData> DataHook { get; }
    }

    public interface IDataServiceType<TData> : IDataServiceRawType<TData>
    {
        /// <summary>
        /// A read takes a predicate over items and returns a snapshot, the plain write hands the
        /// live collection to an action, and the generic write gets both the collection and a
        /// snapshot and returns its own awaited result.
        /// </summary>
        Task<DataSnapshot<TData>> PerformReadOperationAsync(Predicate<TData> condition);
        Task PerformWriteOperationAsync(Action<ObservableCollection<TData>> actionInUI);
        Task<T> PerformWriteOperationAsync<T>(Func<ObservableCollection<TData>, DataSnapshot<TData>, Task<T>> funcAsync);

        CollectionWatcher<TData> CW { get; }
    }

    public interface IExpandableManagedDataService : IDataService
    {
        Task EnsureDataRangeAsync(DateTime min, DateTime max);
    }

    public interface IHelperVM : IDisposable
    {
        IDataService Dependency { get; }
        bool Background { get; }

        void Activate();
        void Deactivate();

        bool Pinned { get; set; }
    }

    /// <summary>
    /// A helper view model made for one parameter value, so helpers can be cached per value.
    /// </summary>
    public interface ITypedHelperVM<TParam> : IHelperVM
    {
    }

    public interface IParameterizedDataService
    {
        bool IsParentOf(IDataService child);
        Task CastChanges2DependentsAsync();
    }

    /// <summary>
    /// The class constraint means DataAcquirer&lt;T&gt; and CollectData work only with reference
    /// types.
    /// </summary>
    public interface IParameterizedDataServiceType<T> : IParameterizedDataService where T : class
    {
        void BindBroadcast(DataAcquirer<T> o);
        void UnbindBroadcast(DataAcquirer<T> o);
        List<T> CollectData();
    }

    /// <summary>
    /// Being internal, this contract can be used only inside its own assembly.
    /// </summary>
    internal interface IRefreshableDataService
    {
        Task RefreshAsync(bool force);
        void InvalidateMultiplier();
    }

    public interface ITimeFramedManagedDataService
    {
        Task SwitchTimeFrameAsync(DateTime startUTC, DateTime endUTC);
    }
}
