/*
 * Fixes TypedUserControl's first constructor argument to true, forwards initOnSwitch, and requires
 * an AsyncInitViewModel for T.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;

namespace Dental.Utils.Controls
{
    public abstract class AsyncInitTypedUserControl<T>(bool initOnSwitch = false) : TypedUserControl<T>(true, initOnSwitch)
        where T : AsyncInitViewModel, IPropertyChanged
    {
    }
}
