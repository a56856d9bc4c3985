/*
 * A history participant that saves its state as a string, restores it asynchronously, and
 * identifies itself by ID.
 */
using System.Threading.Tasks;

namespace Dental.Utils.History
{
    public interface IHistoryProvider
    {
        string Serialize();
        Task DeserializeAsync(string content);
        string ID();
        Task CleanUpAsync();
        void RewriteFuture();
    }
}
