/*
 * Keeps an observable output list in step with a source collection by mapping each input item to
 * an output item through a supplied function. Every processing pass snapshots the source and walks
 * it by position, leaving, moving, reusing or creating output items so that the output order
 * matches the input. Output items trimmed from the end go into a recycling cache keyed by their
 * input, so an input that returns gets its old output back instead of a new call to the mapping
 * function.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;
using Nito.AsyncEx;

namespace Dental.Utils.MVVM.ManagedCollections
{
    /// <summary>
    ///     Creates a collection by mapping the input collection to a new type.
    /// </summary>
    public class CreatedObservableCollection<TIn, TOut>
        : ObservableCollectionBase<TIn, TOut, IProperty>
        where TIn : class
    {
        /// <summary>
        ///     Contains a cache of values from the last refreshed state, but these are not rebound
        /// </summary>
        private readonly Dictionary<TIn, TOut> _recycling = new(DataComparer);

        /// <summary>
        /// Maps each created output item back to the input it was made from; the search in the
        /// processing pass relies on it.
        /// </summary>
        private readonly Dictionary<TOut, TIn> _lookup = [];

        /// <summary>
        ///     The source collection to map
        /// </summary>
        private readonly ObservableCollection<TIn> _source;

        /// <summary>
        ///     The mapping function
        /// </summary>
        private readonly Func<TIn, TOut> _func;

        private static bool IsDataClassOrInterface { get;}
        private static IEqualityComparer<TIn> DataComparer { get; }
        
        static CreatedObservableCollection()
        {
            var type = typeof(TIn);
            IsDataClassOrInterface = type.IsClass || (type.IsInterface && !type.IsValueType);

            // Inputs that are classes or interfaces are matched by reference identity, so two
            // distinct inputs that compare equal still get separate outputs.
            DataComparer = IsDataClassOrInterface
                    ? DataReferenceEqualityComparer<TIn>.Default
                    : EqualityComparer<TIn>.Default;
        }
        
        public CreatedObservableCollection(
            IDataServiceDependentType<TIn> source,
            Func<TIn, TOut> func
            )
            : this(source.Result.UI, func)
        {
            AddDataSource(source);
        }

        public CreatedObservableCollection(
            ObservableCollection<TIn> source,
            Func<TIn, TOut> func
        )
        : base (dataService: null, null, [], [], null)
        {
            _source = source;
            _func = func;

            // The source and mapping function are assigned first because binding and the immediate
            // pass below start processing that reads them.
            Event.BindToObservableCollection(_source);
            Event.DirectExecuteNoWait();
        }
        
        protected override void DisposeManaged()
        {
            _lookup.Clear();
            _recycling.Clear();
            
            base.DisposeManaged();
        }
        
        /// <summary>
        ///     Processes new item creation out of provided input collection.
        /// </summary>
        protected override void ProcessItemsCore(CancellationToken ct)
        {
            ProcessItemsCore(_source?.ToList() ?? [], ct);
        }

        private void ProcessItemsCore(List<TIn> input, CancellationToken ct)
        {
            EventStateDispatcher.Instance.StartUpdate(Result.UI);

            try
            {
                for (var i = 0; i < input.Count; i++)
                {
                    // Target creation from the model
                    var target = input[i];

                    // See if we can find that target
                    var location = -1;
                    // The scan does not stop at the first hit, so the last matching position from
                    // i onward wins.
                    for (var j = i; j < Result.UI.Count; j++)
                    {
                        var search = Result.UI[j];
                        if (_lookup.ContainsKey(search) && DataComparer.Equals(_lookup[search], target))
                        {
                            location = j;
                        }
                    }

                    // The output already sits at the right position, so nothing changes.
                    if (i == location) continue;

                    if (location == -1)
                    {
                        // Create replacement item if it doesn't exist
                        var create = (_recycling.ContainsKey(target) ? _recycling[target] : _func(target));
                        _recycling.Remove(target);
                        // A recycled output may still be in the lookup, because trimming leaves
                        // lookup entries in place, and Dictionary.Add throws on a duplicate key.
                        _lookup.Remove(create);
                        _lookup.Add(create, target);

                        // Example: input [A, B] and output [b], where b maps to B. At i=0 nothing
                        // maps to A, so a new a is inserted, giving [a, b]; at i=1, b is found at
                        // 1 and kept.
                        Result.UI.Insert(i, create);
                    }
                    else
                    {
                        // Otherwise move existing replacement item
                        Result.UI.Move(location, i);

                        ct.ThrowIfCancellationRequested();
                    }
                }
                
                // Remove items that will not be reused
                while (Result.UI.Count - input.Count > 0)
                {
                    // After the loop the first input.Count positions match the input, so only
                    // surplus items at the end remain to be removed.
                    var last = Result.UI[^1];
                    if (_lookup.ContainsKey(last))
                    {
                        var search = _lookup[last];
                        // Removed first so that Add cannot throw when this input already has a
                        // cached output.
                        _recycling.Remove(search);
                        _recycling.Add(search, last);
                    }

                    Result.UI.RemoveAt(Result.UI.Count - 1);
                }
            }
            finally
            {
                // Runs even when cancellation throws, so every StartUpdate is paired with a
                // FinishUpdate.
                EventStateDispatcher.Instance.FinishUpdate(Result.UI);
            }
        }
        
        private class DataReferenceEqualityComparer<T> : IEqualityComparer<T> 
        { 
            private DataReferenceEqualityComparer()
            {
            }

            public static IEqualityComparer<T> Default { get; } = new DataReferenceEqualityComparer<T>(); 
             
            public bool Equals(T x, T y) => ReferenceEquals(x, y); 
             
            public int GetHashCode(T obj) => obj!.GetHashCode(); 
        }
    }
}
