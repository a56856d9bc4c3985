using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;
using JetBrains.Annotations;
using Nito.AsyncEx;

#nullable enable

namespace Dental.Utils.MVVM.ManagedCollections
{
    /// <summary>
    ///     An ObservableCollection with extended properties and methods providing wider compatibility.
    ///     Additionally, provides filtering capabilities.
    /// </summary>
    public class FilteredObservableCollection<TIn, TOut>
        : ObservableCollectionBase<TIn, TOut, IProperty>
        where TIn : class
    {
        /// <summary>
        ///     The input CTOR arguments
        /// </summary>
        [PublicAPI]
        public readonly CtorArgs Args;

        /// <summary>
        /// Event called before processing starts
        /// </summary>
        private readonly Callback? _beforeRefresh;

        /// <summary>
        /// Event called after processing has completed
        /// </summary>
        private readonly Callback? _onRefresh;

        /// <summary>
        ///     The collections that handles this collection
        /// </summary>
        [PublicAPI]
        private readonly ObservableCollection<TIn> _source;
        

        /// <summary>
        ///     Creates a filtered observable collection connected to another observable collection
        /// </summary>
        [PublicAPI]
        public FilteredObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            ObservableCollection<TIn> source,
            Callback? onRefresh = null,
            Callback? beforeRefresh = null,
            IDataServiceType<TIn>? dataService = null,
            CallbackAsync? onRefreshAsync = null
        )

            : base(dataService, onRefreshAsync, args.OwnerProperties,args.ItemProperties,vm)
        {
            // Args is stored before the base constructor could trigger processing from derived
            // code paths.
            Args = args;
            

            if (vm is AsyncInitViewModel avm)
            {
                // Registers this collection as a dependency of an async view model so it can be
                // tracked with its initialization.
                avm.DependenciesDD.Add(this);
            }

            _beforeRefresh = beforeRefresh;
            _onRefresh = onRefresh;

            // Set the source
            _source = source;

            // Source changes start re-running the filter, and the first run starts immediately
            // without waiting.
            Event.BindToObservableCollection(_source);
            Event.DirectExecuteNoWait();
        }

        public FilteredObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            ObservableCollectionSafe<TIn> source,
            Callback? onRefresh = null,
            Callback? beforeRefresh = null,
            IDataServiceType<TIn>? dataService =null,
            CallbackAsync? onRefreshAsync = null) 
            : this(args, vm, source.UI, onRefresh, beforeRefresh, dataService,onRefreshAsync)
        {
        }

        public FilteredObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            IDataServiceType<TIn> dataService,
            Callback? onRefresh = null,
            CallbackAsync? onRefreshAsync = null,
            Callback? beforeRefresh = null
            )
            : this(args, vm, dataService.DataHook, onRefresh, beforeRefresh, dataService, onRefreshAsync)
        {

        }

        /// <summary>
        ///     Creates a filtered observable collection connected to a different sync collection - also
        ///     populates the collection before subscribing to events, which prevents unnecessary IO.
        /// </summary>
        public FilteredObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            IObservableDataCollection<TIn> source,
            Callback? onRefresh = null,
            Callback? beforeRefresh = null,
            IDataServiceType<TIn>? dataService = null,
            CallbackAsync? onRefreshAsync = null
        )

            : this(args, vm, source.Result.UI, onRefresh, beforeRefresh, dataService,onRefreshAsync)
        {
            // The data source is added after construction and the initial run have already been
            // started.
            AddDataSource(source);
        }
        
        /// <summary>
        ///     Provides access to the collection update callback.
        /// </summary>
        internal Action<List<TOut>, ObservableCollection<TOut>> Sync => Args.Sync;

        /// <summary>
        ///     Filters the observed collection
        /// </summary>
        protected override void ProcessItemsCore(CancellationToken ct)
        {
            // Cache selected item
            var oldSelected = Args.Selection != null ? Args.Selection.ReadonlyValue : default;

            // Create new item container
            var item = new List<TOut>();

            // Before refresh callback
            _beforeRefresh?.Invoke(this, Result.UI.ToList());
            // The before callback sees a copy of the previous result, so it cannot change
            // Result.UI through it.
            ct.ThrowIfCancellationRequested();

            // Begin filtering
            Args.InFiltering?.Set(true);
            // A snapshot is filtered so later source changes do not alter this run.
            var watch = _source.ToList();
            // A cancellation here leaves InFiltering set to true.
            ct.ThrowIfCancellationRequested();

            // Execute ordering over input type if requested
            try
            {
                // A failing input sort is logged and filtering continues with the snapshot in its
                // current order.
                Args.OrderBefore?.Invoke(watch);
            }
            catch
            {
                RunningLog.Instance
                    .LogStacktrace(
                        "WEIRD #3. The ordering operation (before) cannot succeed due to .Value being missing. Please check the code.");
            }

            // Bindings are set on the sorted snapshot including items the filter later rejects.
            ct.ThrowIfCancellationRequested();

            // Perform binding subscription
            SetupItemBindings(watch);

            // Cancellation after binding keeps the new bindings and leaves the old result shown.
            ct.ThrowIfCancellationRequested();

            // Iterate and filter the ordered collection into a result
            foreach (var i in watch)
            {
                // Test filter
                var test = Args.Filter(i);
                // Item2 is the output added for passing items, so the filter also performs the
                // conversion.
                if (test.Item1) item.Add(test.Item2); // Expose to results if filter passes
            }

            // Cancellation here discards the filtered list without changing the result.
            ct.ThrowIfCancellationRequested();

            // Execute ordering over output type if requested
            try
            {
                // A failing output sort is logged and the unsorted list is synced instead.
                Args.OrderAfter?.Invoke(item);
            }
            catch
            {
                RunningLog.Instance
                    .LogStacktrace(
                        "WEIRD #3. The ordering operation (after) cannot succeed due to .Value being missing. Please check the code.");
            }

            // This is the last point where cancellation leaves Result.UI untouched.
            ct.ThrowIfCancellationRequested();

            // Update collection
            Args.Sync(item, Result.UI);

            // Fixup selection if it has changed or needs clearing
            Args.Selection?.Set(item.Contains(oldSelected!) || Args.KeepSelection ? oldSelected : default, false);

            // End filtering
            Args.InFiltering?.Set(false);
            // Cancellation here skips the after callback though the result is already updated.
            ct.ThrowIfCancellationRequested();

            // After refresh callback
            _onRefresh?.Invoke(this, Result.UI.ToList());
        }

        /// <summary>
        ///     Container for the ctor arguments, allowing for greater flexibility and legibility.
        ///     In essence - the callbacks below represent the processing releasant to the collection,
        ///     which is handled by the base class.
        /// </summary>
        public class CtorArgs
        {
            /// <summary>
            ///     Called after the initial synching of results.
            ///     Normally used to sort the output.
            /// </summary>
            [PublicAPI]
            public readonly Action<List<TOut>>? OrderAfter;


            /// <summary>
            ///     Called before going through the filtering.
            ///     Normally used to sort the input.
            /// </summary>
            [PublicAPI]
            public readonly Action<List<TIn>>? OrderBefore;

            /// <summary>
            ///     Function that executes filtering and casting
            /// </summary>
            [PublicAPI]
            public readonly Func<TIn, Tuple<bool, TOut>> Filter;

            /// <summary>
            ///     The property list for binding to the items owner properties
            /// </summary>
            [PublicAPI] public readonly IProperty[]? OwnerProperties;
            
            /// <summary>
            ///     The property list for binding to the items properties.
            ///     Only meaningful for Data.DataModel generics.
            /// </summary>
            [PublicAPI] public readonly Func<TIn, IProperty>[]? ItemProperties;

            /// <summary>
            ///     Updates the status whether the filtering is in progress
            /// </summary>
            [PublicAPI] public readonly ISyncPropertyByType<bool>? InFiltering;

            /// <summary>
            ///     The update filter
            /// </summary>
            [PublicAPI] public readonly Action<List<TOut>, ObservableCollection<TOut>> Sync;

            /// <summary>
            ///     Keep selection between updates
            /// </summary>
            [PublicAPI]
            public readonly bool KeepSelection;
            
            /// <summary>
            ///     Forces value a callback on error
            /// </summary>
            [PublicAPI]
            public readonly ISyncPropertyByType<TOut>? Selection;

            /// <summary>
            /// OrderBefore has no default in this overload, which keeps it distinct from the
            /// overload without it.
            /// </summary>
            [PublicAPI]
            public CtorArgs(
                Action<List<TIn>>? orderBefore,
                Func<TIn, Tuple<bool, TOut>>? filter = default,
                IProperty[]? ownerProperties = default,
                Func<TIn, IProperty>[]? itemProperties = default,
                ISyncPropertyByType<bool>? inFiltering = default,
                Action<List<TOut>, ObservableCollection<TOut>>? sync = default,
                Action<List<TOut>>? orderAfter = default,
                ISyncPropertyByType<TOut>? selection = default,
                bool keepSelection = false
            )
            {
                OrderBefore = orderBefore;
                // Filter is not checked for null, and processing calls it for every input item.
                Filter = filter!;
                OwnerProperties = ownerProperties;
                ItemProperties = itemProperties;
                
                InFiltering = inFiltering;
                // Without a sync action the result is updated with SyncCollection from the
                // filtered list.
                Sync = sync ?? ((src, dst) => { dst.SyncCollection(src); });
                OrderAfter = orderAfter;
                Selection = selection;
                KeepSelection = keepSelection;
            }
            
            /// <summary>
            /// Chains to the full constructor with no input ordering.
            /// </summary>
            [PublicAPI]
            public CtorArgs(
                Func<TIn, Tuple<bool, TOut>>? filter = default,
                IProperty[]? ownerProperties = default,
                Func<TIn, IProperty>[]? itemProperties = default,
                ISyncPropertyByType<bool>? inFiltering = default,
                Action<List<TOut>, ObservableCollection<TOut>>? sync = default,
                Action<List<TOut>>? orderAfter = default,
                ISyncPropertyByType<TOut>? selection = default,
                bool keepSelection = false
            ) : this(default, filter, ownerProperties, itemProperties, inFiltering, sync, orderAfter, selection,
                keepSelection)
            {
            }
        }
    }

    /// <summary>
    ///     Provides a special option to do things without specifically passing the return <Tuple> and keep it simple
    /// </summary>
    public class FilteredObservableCollection<T>
        : FilteredObservableCollection<T, T>
        where T : class
    {
        /// <summary>
        /// Each constructor converts the single-type args to the two-type form before calling the
        /// base.
        /// </summary>
        public FilteredObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            IDataServiceType<T> dataService,
            Callback? onRefresh =null,
            CallbackAsync? onRefreshAsync = null,
            Callback? beforeRefresh = null
        )
            : base(CtorArgs.Cvt(args), vm, dataService, onRefresh, onRefreshAsync, beforeRefresh)
        {
        }

        public FilteredObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            ObservableCollection<T> source,
            Callback? onRefresh =null,
            Callback? beforeRefresh = null)
            : base(CtorArgs.Cvt(args), vm, source, onRefresh, beforeRefresh)
        {
        }

        public FilteredObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            ObservableCollectionSafe<T> source,
            Callback? onRefresh =null,
            Callback? beforeRefresh = null
        )
            : base(CtorArgs.Cvt(args), vm, source, onRefresh, beforeRefresh)
        {
        }
        
        public FilteredObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            IObservableDataCollection<T> source,
            Callback? onRefresh =null,
            Callback? beforeRefresh = null
        )
            : base(CtorArgs.Cvt(args), vm, source, onRefresh, beforeRefresh)
        {
        }
        

        /// <summary>
        ///     Specialized constructor arguments for same type versions that strip the redundant function type.
        ///     For the moment, this is the only way to make it work.
        /// </summary>
        public class CtorArgs
        {
            public readonly Action<List<T>>? OrderBefore;

            /// <summary>
            /// Returns only a pass flag; the item itself becomes the output.
            /// </summary>
            public readonly Func<T, bool> Filter;

            [PublicAPI] public readonly IProperty[]? OwnerProperties;

            [PublicAPI] public readonly Func<T, IProperty>[]? ItemProperties;

            [PublicAPI] public readonly ISyncPropertyByType<bool>? InFiltering;

            [PublicAPI] public readonly Action<List<T>, ObservableCollection<T>> Sync;

            public readonly Action<List<T>>? OrderAfter;

            public readonly ISyncPropertyByType<T>? Selection;

            [PublicAPI]
            public readonly bool KeepSelection;

            public CtorArgs(
                Action<List<T>>? orderBefore,
                Func<T, bool>? filter = default,
                IProperty[]? ownerProperties = default,
                Func<T, IProperty>[]? itemProperties = default,
                ISyncPropertyByType<bool>? inFiltering = default,
                Action<List<T>, ObservableCollection<T>>? sync = default,
                Action<List<T>>? orderAfter = default,
                ISyncPropertyByType<T>? selection = default,
                bool keepSelection = false)
            {
                OrderBefore = orderBefore;
                // Filter is not checked for null; Cvt wraps it and calls it for every item.
                Filter = filter!;
                OwnerProperties = ownerProperties;
                ItemProperties = itemProperties;
                
                InFiltering = inFiltering;
                // Without a sync action the result is updated with SyncCollection from the
                // filtered list.
                Sync = sync ?? ((src, dst) => { dst.SyncCollection(src); });
                OrderAfter = orderAfter;
                Selection = selection;
                KeepSelection = keepSelection;
            }
            
            [PublicAPI]
            public CtorArgs(
                Func<T, bool>? filter = default,
                IProperty[]? ownerProperties = default,
                Func<T, IProperty>[]? itemProperties = default,
                ISyncPropertyByType<bool>? inFiltering = default,
                Action<List<T>, ObservableCollection<T>>? sync = default,
                Action<List<T>>? orderAfter = default,
                ISyncPropertyByType<T>? selection = default,
                bool keepSelection = false
            ) : this(default, filter, ownerProperties, itemProperties, inFiltering, sync, orderAfter, selection,
                keepSelection)
            {
            }

            /// <summary>
            /// Wraps the filter so passing items are output unchanged; all other settings are
            /// copied as they are.
            /// </summary>
            public static FilteredObservableCollection<T, T>.CtorArgs Cvt(CtorArgs @this) => new(
                @this.OrderBefore,
                t => new Tuple<bool, T>(@this.Filter(t), t),
                @this.OwnerProperties,
                @this.ItemProperties,
                @this.InFiltering,
                @this.Sync,
                @this.OrderAfter,
                @this.Selection,
                @this.KeepSelection
            );
        }
    }
}
