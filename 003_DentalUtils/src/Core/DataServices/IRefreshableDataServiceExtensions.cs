/*
 * Adds a RefreshAsync call on IRefreshableDataService whose force flag defaults to false.
 */
namespace Dental.Utils.Core.DataServices;

internal static class IRefreshableDataServiceExtensions
{
    public static Task RefreshAsync(this IRefreshableDataService @this, bool force = false)
    {
        return @this.RefreshAsync(force);
    }
}
