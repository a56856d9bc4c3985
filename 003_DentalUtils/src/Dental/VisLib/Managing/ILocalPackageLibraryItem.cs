/*
 * Contract for an item that is disposed asynchronously and initialized from a numeric ID.
 */
using Dental.Utils.Core;
using System.Threading.Tasks;

namespace Dental.VisLib.Managing;

public interface ILocalPackageLibraryItem : System.IAsyncDisposable
{
    uint ID { get; }

    Task InitializeAsync(uint id);
}
