/*
 * Binding block that runs each registered type cast, handing it the property that changed as its
 * source.
 */
using System.Threading.Tasks;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public class AsyncTypeCasts : AsyncPropertyBindingBlock<IAsyncTypeCast, IAsyncProperty>
    {
        protected override Task ExecuteAsync(IAsyncTypeCast target, IAsyncProperty arg) => target.ExecuteAsync(arg);
    }
}
