/*
 * Holds a list of items together with the data service that produced them. Every constructor
 * copies its input into a new list except the List<T> overload, which keeps the caller's list, so
 * later changes to that list show in Data.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dental.Utils.Core.DataServices;

public class DataSnapshot<T>
{
    public readonly IReadOnlyList<T> Data;
    public readonly IDataServiceType<T> Origin;

    public DataSnapshot(IDataServiceType<T> origin, ObservableCollection<T> data)
    {
        Origin = origin;
        Data = data.ToList();
    }

    public DataSnapshot(IDataServiceType<T> origin, List<T> data)
    {
        Data = data;
        Origin = origin;
    }

    public DataSnapshot(IDataServiceType<T> origin, IList<T> data)
    {
        Origin = origin;
        Data = data.ToList();
    }

    public DataSnapshot(IDataServiceType<T> origin, IEnumerable<T> data)
    {
        Origin = origin;
        Data = data.ToList();
    }
}
