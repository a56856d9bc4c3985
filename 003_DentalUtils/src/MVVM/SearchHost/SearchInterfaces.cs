/*
 * Search contracts: a host that splits its query into parts and can be attached to properties and
 * collections, and items that test themselves against that host.
 */
using Dental.Utils.MVVM.ManagedProperties;
using System;
using System.Collections.Specialized;

namespace Dental.Utils.MVVM.SearchHost
{
    public interface IDirectSearchable
    {
        bool MatchSearch(ISearchHost host);
    }

    public interface ISearchHost
    {
        void AttachToSearchHost(IProperty p);
        void AttachToSearchHost(INotifyCollectionChanged c);
        string[] GetQueryParts();
        bool CheckQuerySupport();
    }

    /// <summary>
    /// The Obsolete attribute has no error flag, so code that uses this interface still compiles
    /// and only gets a warning.
    /// </summary>
    [Obsolete("This interface is deprecated, consider using instead IDirectSearchable.")]
    public interface ISearchable
    {
        bool MatchSearch(ISearchHost host, string s);
    }
}
