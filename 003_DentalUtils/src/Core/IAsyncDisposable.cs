using System.Threading.Tasks;
using Dental.Utils.Core.Async;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Provides a means for asynchronously releasing allocated resources.
    /// </summary>
    public interface IAsyncDisposable
    {
        /// <summary>
        /// Handlers to run asynchronously while the object is being disposed.
        /// </summary>
        AsyncEventHandler<object> OnDisposingAsync { get; }

        Task DisposeAsync();
    }
}
