/*
 * Ties the expandable service contract to a reference item type without adding members.
 */
namespace Dental.Utils.Core.DataServices;

public interface IExpandableManagedDataServiceType<TData> : IExpandableManagedDataService
    where TData : class
{
} 
