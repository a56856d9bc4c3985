/*
 * Calls the translation hook of every live registered view model, then of every live wrapper, when
 * Signal runs. Both kinds are held by weak reference.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;


namespace Dental.Utils.MVVM;

[Singleton]
public class Translator
{
    readonly ConcurrentBag<WeakReference<IPropertyChanged>> _vms = new();
    readonly ConcurrentBag<WeakReference<IWrapper>> _ws = new();

    public static Translator Instance => Nested.SingletonInstance;

    public void Signal()
    {
        // The bag is drained first and only live targets are re-added after their hook, so
        // references to collected objects are dropped here.
        var ilist = new List<IPropertyChanged>();
        while (_vms.TryTake(out var vm))
        {
            if (vm.TryGetTarget(out var ipc))
                ilist.Add(ipc);
        }

        foreach (IPropertyChanged ipc in ilist)
        {
            // An object registered by a hook during this loop is stored but not triggered until
            // the next Signal.
            ipc.TriggerTranslationHook();
            _vms.Add(new WeakReference<IPropertyChanged>(ipc));
        }

        var olist = new List<IWrapper>();
        while (_ws.TryTake(out var v))
        {
            if (v.TryGetTarget(out var iw))
                olist.Add(iw);
        }

        foreach (IWrapper iw in olist)
        {
            iw.TriggerTranslationHook();
            _ws.Add(new WeakReference<IWrapper>(iw));
        }
    }

    public void Add(IPropertyChanged o)
    {
        _vms.Add(new WeakReference<IPropertyChanged>(o));
    }

    public void Add(IWrapper o)
    {
        _ws.Add(new WeakReference<IWrapper>(o));
    }

    class Nested
    {
        static Nested()
        {
        }

        internal static readonly Translator SingletonInstance = new();
    }
}
