/*
 * Runs an async action over a snapshot of the bindings: the list is copied under Lock, then each
 * item is awaited in turn outside the lock, and a null binding list ends the call at once.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dental.Utils.MVVM.ManagedProperties;

public abstract class AsyncPropertyBindingBlock<T, TProperty> : PropertyBindingBlockBase<T>
{
    protected abstract Task ExecuteAsync(T target, TProperty arg);

    public async Task SideEffectAsync(TProperty arg)
    {
        T[] toArray;
        lock (Lock)
        {
            if (Bindings == null) return;
            toArray = Bindings.ToArray();
        }
        foreach (var item in toArray)
        {
            await ExecuteAsync(item, arg);
        }
    }
}
