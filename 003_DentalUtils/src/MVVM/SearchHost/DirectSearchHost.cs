/*
 * Builds a search host whose filter is each item's own MatchSearch, so callers supply only a
 * search-text property plus optional ordering, sync delegate, filtering flag and selection. Each
 * constructor converts its DirectSearchHost.CtorArgs with Cvt into SearchHost<T>.CtorArgs. It then
 * hands the source to the matching base constructor. The source can be a data service, a plain or
 * safe observable collection, or an observable data collection. SearchHost<T> converts those
 * arguments once more and does the actual filtering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.SearchHost;

/// <summary>
/// T must implement IDirectSearchable because the converted filter calls MatchSearch on every item,
/// passing this host as the argument.
/// </summary>
public class DirectSearchHost<T> : SearchHost<T> where T : class, IDirectSearchable
{
    public DirectSearchHost( CtorArgs args
                           , IPropertyChanged vm
                           , IDataServiceType< T > dataService
                           , ObservableCollectionBase<T, T, IProperty>.Callback? onRefresh = null
                           , ObservableCollectionBase<T, T, IProperty>.CallbackAsync? onRefreshAsync = null
                           , ObservableCollectionBase<T, T, IProperty>.Callback? beforeRefresh = null )
        : base( CtorArgs.Cvt( args ), vm, dataService, onRefresh, onRefreshAsync, beforeRefresh )
    {
    }

    public DirectSearchHost( CtorArgs args
                           , IPropertyChanged vm
                           , ObservableCollection< T > source
                           , ObservableCollectionBase<T, T, IProperty>.Callback? onRefresh = null
                           , ObservableCollectionBase<T, T, IProperty>.Callback? beforeRefresh = null )
        : base( CtorArgs.Cvt( args ), vm, source, onRefresh, beforeRefresh )
    {
    }

    public DirectSearchHost( CtorArgs args
                           , IPropertyChanged vm
                           , ObservableCollectionSafe< T > source
                           , ObservableCollectionBase<T, T, IProperty>.Callback? onRefresh = null
                           , ObservableCollectionBase<T, T, IProperty>.Callback? beforeRefresh = null )
        : base( CtorArgs.Cvt( args ), vm, source, onRefresh, beforeRefresh )
    {
    }

    public DirectSearchHost( CtorArgs args
                           , IPropertyChanged vm
                           , IObservableDataCollection< T > source
                           , ObservableCollectionBase<T, T, IProperty>.Callback? onRefresh = null
                           , ObservableCollectionBase<T, T, IProperty>.Callback? beforeRefresh = null )
        : base( CtorArgs.Cvt( args ), vm, source, onRefresh, beforeRefresh )
    {
    }

    /// <summary>
    /// Hides the inherited SearchHost&lt;T&gt;.CtorArgs with a narrower set: Search is required,
    /// and no filter or owner properties can be given, since Cvt derives both from Search.
    /// </summary>
    public new class CtorArgs
    {
        public readonly ISyncPropertyByType< bool >? InFiltering;

        public readonly Action< List< T > >? OrderAfter;

        public readonly Action< List< T > >? OrderBefore;

        public readonly IPropertyByType< string > Search;

        public readonly ISyncPropertyByType< T >? Selection;

        public readonly Action< List< T >, ObservableCollection< T > > Sync;

        public CtorArgs( Action< List< T > >? orderBefore, IPropertyByType< string > search, ISyncPropertyByType< bool >? inFiltering = null, Action< List< T >, ObservableCollection< T > >? sync = null,
                         Action< List< T > >? orderAfter = null, ISyncPropertyByType< T >? selection = null )
        {
            OrderBefore = orderBefore;
            Search      = search;
            InFiltering = inFiltering;

            // With no sync delegate the default calls SyncCollection on the destination with the
            // filtered list, so Sync is never null.
            Sync = sync ?? ( ( src, dst ) => dst.SyncCollection( src ) );

            OrderAfter = orderAfter;
            Selection  = selection;
        }

        /// <summary>
        /// Same as the first constructor but with no ordering before filtering.
        /// </summary>
        public CtorArgs( IPropertyByType< string > search, ISyncPropertyByType< bool >? inFiltering = null, Action< List< T >, ObservableCollection< T > >? sync = null,
                         Action< List< T > >? orderAfter = null, ISyncPropertyByType< T >? selection = null )
            : this( null, search, inFiltering, sync, orderAfter, selection )
        {
        }

        /// <summary>
        /// Search becomes both the only owner property and the query source, so GetQueryParts on
        /// the host splits that property's text, and the filter for an item t is
        /// t.MatchSearch(host).
        /// </summary>
        public static SearchHost< T >.CtorArgs Cvt( CtorArgs @this )
        {
            return new( @this.OrderBefore, ( t, s ) => t.MatchSearch( s ), new IProperty[] { @this.Search }, @this.InFiltering, @this.Sync, @this.OrderAfter, @this.Selection, @this.Search );
        }
    }
}
