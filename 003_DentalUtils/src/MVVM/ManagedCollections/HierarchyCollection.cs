/*
 * Flattens a collection of parents into one list of children. Each input item is mapped by a
 * function to a child collection, and the children are concatenated in input order into Result.
 * Event is bound to Input, and the Bind and Unbind overrides attach and detach it on child
 * collections in the same way.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Dental.Utils.MVVM.ManagedCollections;

public sealed class HierarchyCollection<TIn, TOut>
    : UICollectionWatcherBase<
        TIn,
        TOut,
        ObservableCollection<TOut>>
    where TIn : class
{
    private readonly Func<TIn, ObservableCollection<TOut>> _func;

    public readonly ObservableCollection<TIn> Input;

    public HierarchyCollection(
        ObservableCollection<TIn> input,
        Func<TIn, ObservableCollection<TOut>> func)
        : base([func])
    {
        Input = input;
        _func = func;
        Event.BindToObservableCollection(Input);
        Event.DirectExecuteNoWait();
    }

    protected override void ProcessItemsCore(CancellationToken ct)
    {
        // Works on a snapshot, so changes to Input during the run do not disturb the loop.
        var src = Input.ToList();
        ct.ThrowIfCancellationRequested();
        SetupItemBindings(src);
        ct.ThrowIfCancellationRequested();
        var dst = new List<TOut>();
        foreach (var item in src)
        {
            var part = _func(item);
            // An item that yields no child collection adds nothing.
            if (part == null)
            {
                continue;
            }

            dst.AddRange(part);
            ct.ThrowIfCancellationRequested();
        }

        Result.Sync(dst);
    }

    protected override void Unbind(ObservableCollection<TOut> prop)
        => Event.UnbindFromObservableCollection(prop);

    protected override void Bind(ObservableCollection<TOut> prop)
        => Event.BindToObservableCollection(prop);
}
