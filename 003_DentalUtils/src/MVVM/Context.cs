/*
 * Pairs data items with a shared context and keeps Output, a collection of those pairs, in the
 * same order as a source list. Contexter matches items by reference for class and interface data
 * and by value equality otherwise. It keeps the wrappers it removes, so a returning item gets its
 * old one back. It is driven either by a delayed event on an ObservableCollection, which also runs
 * once at construction, or by a hook provider that passes its own list.
 */
using System.Collections.ObjectModel;
using Dental.Utils.Core;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Windows.Graphics;

namespace Dental.Utils.MVVM
{
    public class Contexted<TData, TContext> : PropertyChangedBase where TContext : class
    {
        public Contexted(TData data, TContext context)
        {
            Data = data;
            Context = context;
        }

        public TData Data { get; }

        public TContext Context { get; }
    }

    public class ContextedSelection<TData, TContext, TContexted> :
        Contexted<TData, TContext>
        where TData : class
        where TContext : class
        where TContexted : Contexted<TData, TContext>
    {
        public readonly UIPropertyS<bool> IsSelected;
        public ContextedSelection(TData data, TContext context, IPropertyByType<TContexted> property) : base(data, context)
        {
            // True only while the property's value is this instance.
            IsSelected = new(UID(nameof(IsSelected)), args: UIAutoCompute.Get(property, (TContexted p) => p == this));
        }
    }

    public class ContextedPlus<TData, TContext> : Contexted<TData, TContext>
        where TData : class, IPropertyChanged
        where TContext : class, IPropertyChanged
    {
        public ContextedPlus(TData data, TContext context) : base(data, context)
        {
        }
        /// <summary>
        /// Example: context "C" and data "D" give "C:D".
        /// </summary>
        public override string UniqueID => Context.UniqueID + ":" + Data.UniqueID;
    }


    public sealed partial class Contexter<TData, TContext, TContexted> : IDisposable, IObservableDataCollection<TContexted>
        where TContext : class
        where TContexted : Contexted<TData, TContext>
    {
        static readonly Boolean IsDataClassOrInterface;
        static readonly IEqualityComparer<TData> DataComparer;

        readonly ObservableCollection<TData>? _input;
        readonly IHookProvider<TData>? _hooked;
        readonly TContext _context; 
        readonly Func<TData, TContext, TContexted> _func;
        readonly LazyUICodeEvent? _event;
        readonly bool _strictRemoval;

        static Contexter()
        {
            Type dataType = typeof(TData);
            IsDataClassOrInterface = dataType.IsClass || (dataType.IsInterface && !dataType.IsValueType);
            DataComparer = IsDataClassOrInterface ? DataReferenceEqualityComparer<TData>.Default : EqualityComparer<TData>.Default;
        }
        public ObservableCollectionSafe<TContexted> Result { get; }
        public ObservableCollection<TContexted> Output { get; } = new();
        /// <summary>
        /// Holds wrappers removed from Output, keyed by data with the same comparer used for
        /// matching.
        /// </summary>
        readonly Dictionary<TData, TContexted> _recycling = new(DataComparer);

        public Contexter(ObservableCollection<TData> input, TContext context, Func<TData, TContext, TContexted> func, Boolean strictRemoval = false)
        {
            this.Result = new(Output);
            _input = input;
            _hooked = null;
            _context = context;
            _func = func;
            _strictRemoval = strictRemoval;
            // Input changes are coalesced by the event with a Delay of 200. The direct call starts
            // the first sync without waiting for it.
            _event = new LazyUICodeEvent(ProcessItems) { Delay = 200 };
            _event.BindToObservableCollection(_input);
            _event.DirectExecuteNoWait();
        }

        public Contexter(IHookProvider<TData> input, TContext context, Func<TData, TContext, TContexted> func, Boolean strictRemoval = false)
        {
            this.Result = new(Output);
            _input = null;
            _hooked = input;
            _context = context;
            _func = func;
            _strictRemoval = strictRemoval;
            // There is no event here: the provider calls ProcessItemsCore with the list to mirror.
            _hooked.AttachHook(ProcessItemsCore);
            _event = null;
        }

        public void Dispose()
        {
            _recycling.Clear();
            _event?.Dispose();
            _hooked?.DetachHook(ProcessItemsCore);
        }

        void ProcessItems(CancellationToken ct)
        {
            // Copies the input, so edits made during the pass don't affect it.
            var input = _input?.ToList() ?? new List<TData>();
            ProcessItemsCore(input, ct);
        }

        void ProcessItemsCore(List<TData> input, CancellationToken ct)
        {
            var output = this.Output;
            // The finally keeps StartUpdate and FinishUpdate paired even when cancellation or the
            // factory throws.
            EventStateDispatcher.Instance.StartUpdate(output);
            try
            {
                #region Strict Removal

                // Optionally drops wrappers whose data has left the input before reordering.
                // Otherwise they drift to the tail and the last loop trims them.
                if (_strictRemoval)
                {
                    for (Int32 oo = 0; oo < output.Count; ++oo)
                    {
                        var o = output[oo];
                        Int32 ii = -1;
                        for (Int32 i = 0; i < input.Count; ++i)
                        {
                            if (DataComparer.Equals(o.Data, input[i]))
                                ii = i;
                        }

                        if (-1 == ii)
                        {
                            // Unused
                            _recycling.Remove(o.Data);
                            // Remove first, so Add replaces an older entry for the same data
                            // instead of throwing on a duplicate key.
                            _recycling.Add(o.Data, o);
                            // oo-- revisits the element that slid into this slot.
                            output.RemoveAt(oo--);
                        }
                    }
                }
                #endregion

                for (Int32 i = 0; i < input.Count; ++i)
                {
                    var data = input[i];
                    Int32 io = -1;
                    // Slots below i already match the input, so the search starts at i.
                    for (Int32 oo = i; oo < output.Count; ++oo)
                    {
                        if (DataComparer.Equals(output[oo].Data, data))
                            io = oo;
                    }

                    // Example: with Output [A,B,C] and input [C,A], C moves from 2 to 0, giving
                    // [C,A,B]; A is already at 1; B is then trimmed.
                    if (i != io)
                    {
                        if (-1 == io)
                        {
                            // Reuses the recycled wrapper if there is one, else builds a new one
                            // with the context.
                            var added = _recycling.ContainsKey(data) ? _recycling[data] : _func(data, _context);
                            _recycling.Remove(data);
                            output.Insert(i, added);
                        }
                        else
                        {
                            output.Move(io, i);
                            // Cancellation is checked only after a move, leaving Output partly
                            // reordered.
                            ct.ThrowIfCancellationRequested();
                        }
                    }
                }


                // The first input.Count entries now mirror the input, so the surplus tail is stale
                // and is recycled.
                while (output.Count - input.Count > 0)
                {
                    var o = output[^1];
                    _recycling.Remove(o.Data);
                    _recycling.Add(o.Data, o);
                    output.RemoveAt(output.Count - 1);
                }
            }
            finally
            {
                EventStateDispatcher.Instance.FinishUpdate(output);
            }
        }

        /// <summary>
        /// Hook mode defers to the provider. Event mode forces a run of ProcessItems and returns
        /// its task.
        /// </summary>
        public Task WaitOperationsCompletionAsync()
        {
            if (_hooked is not null)
                return _hooked.WaitOperationsCompletionAsync();
            else
                return _event!.DirectExecuteAsync();
        }

        public void WaitOperationsCompletionNoWait()
        {
            // Does nothing in hook mode.
            if (false == (_hooked is not null))
                _event!.DirectExecuteNoWait();
        }

        public async Task<List<TContexted>> GetSnapshotAsync()
        {
            await WaitOperationsCompletionAsync();
            return await Result.ToListAsync();
        }

        class DataReferenceEqualityComparer<T> : IEqualityComparer<T>
        {
            public static IEqualityComparer<T> Default { get; } = new DataReferenceEqualityComparer<T>();
            DataReferenceEqualityComparer() { }
            public bool Equals(T? x, T? y) => ReferenceEquals(x, y);
            public int GetHashCode(T obj) => obj!.GetHashCode();
        }
    }
}
