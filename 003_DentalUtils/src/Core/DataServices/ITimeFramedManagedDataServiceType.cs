namespace Dental.Utils.Core.DataServices;

/// <summary>
/// Typed marker so a time-framed service can be found by its element type.
/// </summary>
public interface ITimeFramedManagedDataServiceType<TData> : ITimeFramedManagedDataService
    where TData : class
{
}
