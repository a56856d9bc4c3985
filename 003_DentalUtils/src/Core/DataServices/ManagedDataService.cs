/*
 * Base for data services over managed-property items, whose sync step calls CopyTo from the first
 * item onto the second.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.DataServices;

public abstract class ManagedDataService<TData, TKey> : DataService<TData, TKey> where TData : class, IPropertyChanged where TKey : IEquatable<TKey>
{
    protected ManagedDataService(Func<TData, TKey> key, Action onChange = null) : base(key, (srcI, dstI) => srcI.CopyTo(dstI), onChange)
    {
    }
}
