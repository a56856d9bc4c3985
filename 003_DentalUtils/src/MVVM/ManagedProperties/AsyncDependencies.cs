/*
 * Binding block that raises PropertyChanged on each dependent's owner unless the dependent is
 * auto-computed, then awaits its changed event; the int argument is ignored.
 */
using System.Threading.Tasks;

namespace Dental.Utils.MVVM.ManagedProperties;

public class AsyncDependencies : AsyncPropertyBindingBlock<IAsyncProperty, int>
{
    protected override Task ExecuteAsync(IAsyncProperty target, int arg)
    {
        if (target is IUIProperty syncUI && !target.AutoComputed) syncUI.Owner?.CoreRaisePropertyChanged(syncUI.PropertyName);
        if (target is IAsyncUIProperty asyncUI && !target.AutoComputed) asyncUI.Owner?.CoreRaisePropertyChanged(asyncUI.PropertyName);
        return target.CallChangedEventAsync();
    }
}
