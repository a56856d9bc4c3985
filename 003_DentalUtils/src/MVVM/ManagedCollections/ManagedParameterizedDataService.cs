/*
 * Specializes ParameterizedDataService for items that implement IPropertyChanged and fixes the
 * copy step to srcI.CopyTo(dstI). Subclasses then supply only the key selector, the change
 * callback and the service factory.
 */
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections {
    public abstract class ManagedParameterizedDataService<TData, TKey, TParam, TService>
        : ParameterizedDataService<TData, TKey, TParam, TService>
        where TData : class, IPropertyChanged where TKey : IEquatable<TKey> where TService : CodeDataService<TData, TKey> {
        protected ManagedParameterizedDataService(Func<TData, TKey> key,
            Action onChange, Func<CodeDataService<TData, TKey>.CtorArgs, TService> generator)
            : base(key, (TData srcI, TData dstI) => srcI.CopyTo(dstI), onChange, generator) { }
    }
}
