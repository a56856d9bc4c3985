using System.Threading.Tasks;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Provides a means for initializing an object that requires async/await for the initialization.
    /// </summary>
    public interface IAsyncInitializable
    {
        Task InitializeAsync();
    }
}
