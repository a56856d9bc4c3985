/*
 * Keeps a filtered, ordered copy of a source collection in Result.UI and tracks which properties
 * and collections the filter reads, so that only those stay bound. A run in ProcessItemsCore
 * snapshots the source, applies OrderBefore, runs Filter on each item, applies OrderAfter, pushes
 * the list through Sync and restores the earlier selection. It calls callbacks before and after
 * the run and sets an InFiltering flag around the work. While Filter runs, callers report what
 * they depend on through AttachToSearchHost; anything bound but not reported during a run is
 * unbound at its end. GetQueryParts splits the query property's text into words and caches the
 * result. SearchHost<T> covers the case where input and output types match and the filter is a
 * plain predicate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;

namespace Dental.Utils.MVVM.SearchHost;

public class SearchHost< TIn, TOut > : ObservableCollectionBase < TIn, TOut, IProperty >, ISearchHost
    where TIn : class
{
    public readonly CtorArgs Args;

    /// <summary>
    /// _boundProperties holds what is currently attached, while _unboundProperties is scratch space
    /// used during a run to find properties no longer attached; the same pairing exists for
    /// collections, and each pair is guarded by locking its bound set.
    /// </summary>
    private readonly HashSet< IProperty > _boundProperties = new();
    private readonly HashSet< IProperty > _unboundProperties = new();
    private readonly HashSet< INotifyCollectionChanged > _boundCollections = new();
    private readonly HashSet< INotifyCollectionChanged > _unboundCollections = new(); 
    private readonly Callback? _beforeRefresh;
    private readonly Callback? _onRefresh;

    private readonly ObservableCollection< TIn > _source;

    /// <summary>
    /// Cache for GetQueryParts: the last non-empty query text and the words it split into.
    /// </summary>
    private string _lastQuery = string.Empty;
    private string[] _lastQueryParts = Array.Empty<string>();

    public SearchHost( CtorArgs args, IPropertyChanged vm, ObservableCollection< TIn > source, Callback? onRefresh = null, Callback? beforeRefresh = null, IDataServiceType< TIn >? dataService = null,
                       CallbackAsync? onRefreshAsync = null ) :
        base( dataService, onRefreshAsync, args.OwnerProperties, null, vm )
    {
        Args = args;

        ( vm as AsyncInitViewModel )?.DependenciesDD.Add( this );

        _onRefresh     = onRefresh;
        _beforeRefresh = beforeRefresh;
        _source        = source;
        
        // Event is bound to the source, then DirectExecuteNoWait starts a run without waiting;
        // this happens before any chaining constructor body runs.
        Event.BindToObservableCollection( _source );
        Event.DirectExecuteNoWait();
    }

    public SearchHost( CtorArgs args, IPropertyChanged vm, ObservableCollectionSafe< TIn > source, Callback? onRefresh = null, Callback? beforeRefresh = null,
                       IDataServiceType< TIn >? dataService = null, CallbackAsync? onRefreshAsync = null )
        : this( args, vm, source.UI, onRefresh, beforeRefresh, dataService, onRefreshAsync )
    {
    }

    /// <summary>
    /// Uses the service's DataHook as the source and also passes the service itself on to the base.
    /// </summary>
    public SearchHost( CtorArgs args, IPropertyChanged vm, IDataServiceType< TIn > dataService, Callback? onRefresh = null, CallbackAsync? onRefreshAsync = null, Callback? beforeRefresh = null )
        : this( args, vm, dataService.DataHook, onRefresh, beforeRefresh, dataService, onRefreshAsync )
    {
    }

    public SearchHost( CtorArgs args, IPropertyChanged vm, IObservableDataCollection< TIn > source, Callback? onRefresh = null, Callback? beforeRefresh = null,
                       IDataServiceType< TIn >? dataService = null, CallbackAsync? onRefreshAsync = null )
        : this( args, vm, source.Result.UI, onRefresh, beforeRefresh, dataService, onRefreshAsync )
    {
        // AddDataSource runs only after the chained constructor has already started the first run.
        AddDataSource( source );
    }

    internal Action< List< TOut >, ObservableCollection< TOut > > Sync => Args.Sync;

    protected override void ProcessItemsCore( CancellationToken ct )
    {
        // Read before Sync rewrites Result.UI so it can be set back afterwards; default when no
        // Selection is configured.
        var  previousSelection = Args.Selection != null ? Args.Selection.ReadonlyValue : default;
        List< TOut >  filtered = new();

        // beforeRefresh receives a copy of the results as they stand before this run.
        _beforeRefresh?.Invoke( this, Result.UI.ToList() );

        ct.ThrowIfCancellationRequested();
        Args.InFiltering?.Set( true );

        // Ordering and filtering work on this copy, so the source collection itself is never
        // reordered.
        var src = _source.ToList();
        ct.ThrowIfCancellationRequested();

        try
        {
            // An exception from OrderBefore is logged and the run continues with the list in
            // whatever order it has.
            Args.OrderBefore?.Invoke( src );
        }
        catch
        {
            RunningLog.Instance.LogStacktrace( "WEIRD #3. The ordering operation (before) cannot succeed due to .Value being missing. Please check the code." );
        }

        ct.ThrowIfCancellationRequested();

        // Example: bound is {A,B}; the union makes unbound {A,B}; the filter attaches A and C, so
        // A leaves unbound and C is added to bound and bound at once; ExceptWith then leaves bound
        // {A,C} and unbound {B}, and B is released below.
        lock( _boundProperties )
        {
            lock( _boundCollections)
            {
                // all to unbind - all are unused

                _unboundProperties.UnionWith( _boundProperties );
                _unboundCollections.UnionWith(_boundCollections);

                foreach( var t in src )
                {
                    // Filter returns whether the item matches and the value to show, and receives
                    // this host so it can call AttachToSearchHost for whatever it reads.
                    var matched = Args.Filter( t, this );

                    if( matched.Item1 )
                        filtered.Add( matched.Item2 );

                    // Cancellation only breaks the loop here, so the bookkeeping after it and the
                    // unbinding still run before the later throw.
                    if( ct.IsCancellationRequested )
                        break;
                }

                // anything that's used
                _boundProperties.ExceptWith( _unboundProperties );
                _boundCollections.ExceptWith(_unboundCollections);
            }
        }

        // Done outside the locks; both calls also empty the scratch sets so the next run starts
        // from nothing.
        UnbindProperties( _unboundProperties );
        UnbindCollections( _unboundCollections );

        ct.ThrowIfCancellationRequested();

        try
        {
            Args.OrderAfter?.Invoke( filtered );
        }
        catch
        {
            RunningLog.Instance.LogStacktrace( "WEIRD #3. The ordering operation (after) cannot succeed due to .Value being missing. Please check the code." );
        }
        ct.ThrowIfCancellationRequested();

        // Sync writes the filtered list into Result.UI, after which the selection is set back to
        // the value read at the start.
        Args.Sync( filtered, Result.UI );
        Args.Selection?.Set( previousSelection );
        Args.InFiltering?.Set( false );

        ct.ThrowIfCancellationRequested();
        // onRefresh receives a copy of the final results.
        _onRefresh?.Invoke( this, Result.UI.ToList() );
    }

    /// <summary>
    /// Called during Filter: a new property is bound immediately, while a known one is removed from
    /// the scratch set so the current run keeps it; null is ignored.
    /// </summary>
    public void AttachToSearchHost( IProperty? p )
    {
        if( p == null )
            return;

        if( _boundProperties.Add( p ) )
        {
            Bind( p );
        }
        else
        {
            _unboundProperties.Remove( p );
        }
    }

    private void UnbindProperties( ICollection< IProperty > ps )
    {
        foreach( var p in ps )
            Unbind( p );

        // caution this prevents a memory leak due to delayed evaluation of yields
        ps.Clear();
    }

    /// <summary>
    /// A change in any attached collection only signals a state change on Event, whichever
    /// collection raised it.
    /// </summary>
    private void CollectionChangeResponse( object a, NotifyCollectionChangedEventArgs __ )
    {
        Event.NotifyStateChange();
    }

    public void AttachToSearchHost( INotifyCollectionChanged? c )
    {
        if( c == null )
            return;

        // Subscribes only on first attach, so a collection reported in many runs or for many items
        // has one handler.
        if( _boundCollections.Add( c ) )
        {
            c.CollectionChanged += CollectionChangeResponse;
        }
        else
        {
            _unboundCollections.Remove( c );
        }
    }

    private void UnbindCollections( ICollection< INotifyCollectionChanged > cs )
    {
        foreach( var c in cs )
            c.CollectionChanged -= CollectionChangeResponse;

        // caution this prevents a memory leak due to delayed evaluation of yields
        cs.Clear();
    }

    /// <summary>
    /// Releases everything still attached, each set under its own lock, before the base disposal.
    /// </summary>
    protected override void DisposeManaged()
    {
        lock( _boundProperties )
        {
            UnbindProperties( _boundProperties );
        }

        lock( _boundCollections )
        {
            UnbindCollections( _boundCollections );
        }

        base.DisposeManaged();
    }

    /// <summary>
    /// True only when a query property exists, either given directly or inferred from a single
    /// owner property in CtorArgs.
    /// </summary>
    public bool CheckQuerySupport()
    {
        return Args.QuerySource != null;
    }

    /// <summary>
    /// Example: "ab  cd\n" splits on spaces, tabs, CR and LF with empties dropped into ["ab","cd"];
    /// null or empty text gives an empty array and leaves the cache untouched.
    /// </summary>
    public string[] GetQueryParts()
    {
        var query = Args.QuerySource?.ReadonlyValue;

        if( string.IsNullOrEmpty( query ) )
            return Array.Empty< string >();

        // On an ordinal match the cached array itself is returned, so every caller shares one
        // instance until the query text changes.
        if( string.Equals( query, _lastQuery, StringComparison.Ordinal ) )
            return _lastQueryParts;

        _lastQuery      = query;
        _lastQueryParts =
            query.Split( new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries );

        return _lastQueryParts;
    }

    /// <summary>
    /// Holds the pipeline pieces used by ProcessItemsCore; Filter maps an input item to a match
    /// flag plus the output value.
    /// </summary>
    public class CtorArgs
    {
        public readonly Action< List< TIn > >? OrderBefore;

        public readonly Func< TIn, ISearchHost, Tuple< bool, TOut > > Filter;

        public readonly IProperty[]? OwnerProperties;

        public readonly ISyncPropertyByType< bool >? InFiltering;

        public readonly Action< List< TOut >, ObservableCollection< TOut > > Sync;

        public readonly Action< List< TOut > >? OrderAfter;

        public readonly ISyncPropertyByType< TOut >? Selection;

        public readonly IPropertyByType<string>? QuerySource;

        public CtorArgs( Action< List< TIn > >? orderBefore, Func< TIn, ISearchHost, Tuple< bool, TOut > >? filter = null, IProperty[]? ownerProperties = null, ISyncPropertyByType< bool >? inFiltering = null,
                         Action< List< TOut >, ObservableCollection< TOut > >? sync = null, Action< List< TOut > >? orderAfter = null, ISyncPropertyByType< TOut >? selection = null, IPropertyByType<string>? querySource = null )
        {
            OrderBefore     = orderBefore;
            Filter          = filter;
            OwnerProperties = ownerProperties;
            InFiltering     = inFiltering;
            Sync            = sync ?? ( ( src, dst ) => dst.SyncCollection( src ) );
            OrderAfter      = orderAfter;
            Selection       = selection;
            // Given no query source, a single owner property is used if it is a string property;
            // e.g. ownerProperties of length 2, or one non-string property, leaves QuerySource
            // null.
            QuerySource     = querySource ?? ( ownerProperties is { Length: 1 } ? ownerProperties[ 0 ] as IPropertyByType< string > : null );
        }

        public CtorArgs( Func< TIn, ISearchHost, Tuple< bool, TOut > >? filter = null, IProperty[]? ownerProperties = null, ISyncPropertyByType< bool >? inFiltering = null, Action< List< TOut >, ObservableCollection< TOut > >? sync = null,
                         Action< List< TOut > >? orderAfter = null, ISyncPropertyByType< TOut >? selection = null, IPropertyByType<string>? querySource = null )
            : this( null, filter, ownerProperties, inFiltering, sync, orderAfter, selection, querySource )
        {
        }
    }
}

/// <summary>
/// Specialises the host for equal input and output types, taking a bool filter that its
/// CtorArgs.Cvt adapts to the tuple form.
/// </summary>
public class SearchHost< T > : SearchHost< T, T > where T : class
{
    public SearchHost( CtorArgs args, IPropertyChanged vm, IDataServiceType< T > dataService, Callback? onRefresh = null, CallbackAsync? onRefreshAsync = null, Callback? beforeRefresh = null )
        : base( CtorArgs.Cvt( args ), vm, dataService, onRefresh, onRefreshAsync, beforeRefresh )
    {
    }

    public SearchHost( CtorArgs args, IPropertyChanged vm, ObservableCollection< T > source, Callback? onRefresh = null, Callback? beforeRefresh = null )
        : base( CtorArgs.Cvt( args ), vm, source, onRefresh, beforeRefresh )
    {
    }

    public SearchHost( CtorArgs args, IPropertyChanged vm, ObservableCollectionSafe< T > source, Callback? onRefresh = null, Callback? beforeRefresh = null )
        : base( CtorArgs.Cvt( args ), vm, source, onRefresh, beforeRefresh )
    {
    }

    public SearchHost( CtorArgs args, IPropertyChanged vm, IObservableDataCollection< T > source, Callback? onRefresh = null, Callback? beforeRefresh = null )
        : base( CtorArgs.Cvt( args ), vm, source, onRefresh, beforeRefresh )
    {
    }

    public class CtorArgs
    {
        public readonly Action< List< T > >? OrderBefore;

        public readonly Func< T, ISearchHost, bool >? Filter;

        public readonly IProperty[]? OwnerProperties;

        public readonly ISyncPropertyByType< bool >? InFiltering;

        public readonly Action< List< T >, ObservableCollection< T > > Sync;

        public readonly Action< List< T > >? OrderAfter;

        public readonly ISyncPropertyByType< T >? Selection;

        public readonly IPropertyByType< string >? QuerySource;

        public CtorArgs( Action< List< T > >? orderBefore, Func< T, ISearchHost, bool >? filter = null, IProperty[]? ownerProperties = null, ISyncPropertyByType< bool >? inFiltering = null,
                         Action< List< T >, ObservableCollection< T > >? sync = null, Action< List< T > >? orderAfter = null, ISyncPropertyByType< T >? selection = null, IPropertyByType<string>? querySource = null)
        {
            OrderBefore     = orderBefore;
            Filter          = filter;
            OwnerProperties = ownerProperties;
            InFiltering     = inFiltering;
            Sync            = sync ?? ( ( src, dst ) => dst.SyncCollection( src ) );
            OrderAfter      = orderAfter;
            Selection       = selection;
            // No inference here; when querySource is null, the owner properties passed by Cvt let
            // the base CtorArgs pick a single string property.
            QuerySource     = querySource;
        }

        public CtorArgs( Func< T, ISearchHost, bool >? filter = null, IProperty[]? ownerProperties = null, ISyncPropertyByType< bool >? inFiltering = null, Action< List< T >, ObservableCollection< T > >? sync = null,
                         Action< List< T > >? orderAfter = null, ISyncPropertyByType< T >? selection = null, IPropertyByType<string>? querySource = null)
            : this( null, filter, ownerProperties, inFiltering, sync, orderAfter, selection, querySource )
        {
        }

        public static SearchHost< T, T >.CtorArgs Cvt( SearchHost< T >.CtorArgs @this )
        {
            // A null Filter makes the tuple's flag true, so every item passes; each item is also
            // its own output value.
            return new( @this.OrderBefore, ( t, s ) => new Tuple< bool, T >( @this.Filter?.Invoke( t, s ) ?? true, t ), @this.OwnerProperties, @this.InFiltering, @this.Sync, @this.OrderAfter, @this.Selection, @this.QuerySource );
        }
    }
}
