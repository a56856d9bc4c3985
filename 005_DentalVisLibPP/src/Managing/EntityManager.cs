/*
 * Keeps one shared list of entities per data source, creating each entity on first request and
 * tracking which one is selected. ManagedEntity matches a requested source by comparing both paths
 * after cutting them at a library, LC or brand package-cache folder, so the same item under
 * different roots still matches. EntityManager guards its list with one AsyncLock: Get and
 * GetSelectedAsync take it asynchronously around GetCore, while the selection members and
 * GetFromAllEntities take it synchronously. New entities run optional caller setup, then
 * InitializeAsync, and only then join the list.
 */
using System.Runtime.CompilerServices;
using Dental.Utils;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM.ManagedProperties;
using Nito.AsyncEx;
using Vortice.Direct2D1;
// ReSharper disable MethodHasAsyncOverload

namespace Dental.VisLibPP.Managing;

#pragma warning disable CS8618
public abstract class ManagedEntity
{
    string _dataSource;
    public abstract Task InitializeAsync();
    internal void Create(bool selected, string dataSource, int index)
    {
        Selected = selected;
        _dataSource = dataSource;
        Index = index;
    }
    public string DataSource => _dataSource;
    public bool Selected { get; internal set; }
    public int Index { get; private set; }

    /// <summary>
    /// Two empty paths match, one empty path never matches, otherwise the normalized origin must
    /// end with the normalized source, ignoring case. For example, origin
    /// "D:\Data\Library\Crowns\Molar" and source "Library\Crowns\Molar" both normalize to
    /// "\Crowns\Molar" and match.
    /// </summary>
    public static bool IsEntityOf(string origin, string source)
    {
        if (string.IsNullOrEmpty(source) && string.IsNullOrEmpty(origin))
            return true;
        if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(origin))
            return false;
        return GetNormalizedPath(origin).EndsWith(GetNormalizedPath(source), StringComparison.OrdinalIgnoreCase);
    }
    internal bool IsEntityOf(string source) => IsEntityOf(_dataSource, source);

    static string? GetNormalizedPath(string? s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        // The offset 7 is one less than the marker's length, so the kept suffix starts at the
        // backslash; the LC and brand branches likewise stop at the backslash.
        int i = s.LastIndexOf("library\\", StringComparison.OrdinalIgnoreCase);
        if (i != -1)
            i += 7;
        else
        {
            const string lc = "LC";
            i = s.LastIndexOf(lc + "\\", StringComparison.OrdinalIgnoreCase);
            if(i != -1)
                i += lc.Length;
        }

        // The brand package-cache marker is tried only when neither folder marker was found and
        // the brand configuration supplies a BrandID.
        if (i == -1 && Utils.BrandManagement.BrandConfig.GetString("BrandID", out var brandId))
        {
            const string gpc = "GlobalPackagesCache\\"; 
            var brandString = gpc + brandId;
            i = s.LastIndexOf(brandString + "\\", StringComparison.OrdinalIgnoreCase);
            if (i != -1)
                i += brandString.Length;
        }

        // If no marker is found, i stays -1 and the whole path is compared.
        return i == -1 ? s : s[i..];
    }
}
public class EntityManager<T>where T:ManagedEntity, new()
{
    public readonly string DefaultDataSource;
    public EntityManager(string defaultDataSource)
    {
        // Registers a callback on the local cache version that clears IsInitialized; the created
        // object is not kept in a field.
        new ChangeResponse<int>(LocalCacheDataService.Instance.Version, _ => IsInitialized = false);
        DefaultDataSource = defaultDataSource;
    }

    protected bool IsInitialized;

    public Dictionary<int, T1> GetFromAllEntities<T1>(Return<T1> method)
    {
        using(_lockG.Lock())
        {
            // Keys are list positions, which equal each entity's Index because the shown code only
            // appends entities and sets Index to the count at creation.
            var r = new Dictionary<int, T1>();
            for (var i = 0; i < Entities.Count; i++)
                r.Add(i, method(Entities[i]));
            return r;
        }
    }

    protected readonly List<T> Entities = new();
    readonly AsyncLock _lockG = new();

    public int SelectedIndex
    {
        set
        {
            using (_lockG.Lock())
            {
                // A value outside the list leaves every entity deselected.
                for (var i = 0; i < Entities.Count; i++)
                    Entities[i].Selected = i == value;
            }
        }
        get
        {
            using(_lockG.Lock())
            {
                // Falls back first to the last entity selected, then to the last one matching
                // DefaultDataSource, then to 0, which is returned even for an empty list.
                var ind = -1;
                for (var i = 0; i < Entities.Count; i++)
                    // ReSharper disable once UseNegatedPatternInIsExpression
                    if (Entities[i].Selected)
                    {
                        ind = i;
                    }

                if (-1 == ind)
                {
                    for (var i = 0; i < Entities.Count; i++)
                        if (Entities[i].IsEntityOf(DefaultDataSource))
                            ind = i;
                }
                if (-1 == ind)
                    ind = 0;

                return ind;
            }
        }
    }

    public delegate void FieldInit(T entity);
    public delegate Task FieldInitAsync(T entity);

    public async Task<T> Get(string dataSource, FieldInit? method = null, FieldInitAsync? methodAsync = null)
    {
        using (await _lockG.LockAsync())
            return await GetCore(dataSource, method, methodAsync);
    }

    async Task<T> GetCore(string dataSource, FieldInit? method = null, FieldInitAsync? methodAsync = null)
    {
        // GetCore takes no lock itself; both callers hold _lockG around it, so lookup and creation
        // cannot interleave.
        if (string.IsNullOrEmpty(dataSource))
            dataSource = DefaultDataSource;

        foreach (var entity in Entities.Where(entity => entity.IsEntityOf(dataSource)))
            return entity;
        
        // The entity is added only after both setup callbacks and InitializeAsync finish, so an
        // exception in any of them leaves the list unchanged.
        var newEntity = new T();
        newEntity.Create(false, dataSource, Entities.Count);
        method?.Invoke(newEntity);
        await (methodAsync?.Invoke(newEntity)).AwaitIfNonNull();
        await newEntity.InitializeAsync();
        Entities.Add(newEntity);
        return newEntity;
    }

    public async Task<T> GetSelectedAsync(FieldInit? method = null, FieldInitAsync? methodAsync = null)
    {
        using (await _lockG.LockAsync())
        {
            // A newly created default entity is returned unselected; nothing here sets its
            // Selected flag.
            return Entities.FirstOrDefault(entity => entity.Selected) ?? await GetCore(string.Empty, method, methodAsync);
        }
    }
    public delegate T1 Return<out T1>(T entity);
    // ReSharper disable once ReturnTypeCanBeNotNullable
    public T SetSelected(string dataSource)
    {
        // Only the first match is selected and every other entity is deselected; if nothing
        // matches, all are deselected and null is returned.
        T? found = default;
        using(_lockG.Lock())
            foreach (var entity in Entities)
            {
                var sel = found == null && entity.IsEntityOf(dataSource);
                entity.Selected = sel;
                if (entity.Selected)
                    found = entity;
            }

        // ReSharper disable once ExpressionIsAlwaysNull
        return found;
    }
}
