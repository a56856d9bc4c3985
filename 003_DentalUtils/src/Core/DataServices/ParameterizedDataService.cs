/*
 * Creates and tracks one code data service per parameter value. Each child is built by the
 * supplied generator from the key, sync and change delegates plus closures over its parameter: a
 * refresh that also stores the parameter's timestamp, a condition check, a dependency response and
 * an obsolete check, with a name suffix formed from the parameter. The child is added to a map so
 * its dependency response can find it, then its dependencies are registered. CleanUp empties the
 * map.
 */
using System.Collections.Generic;

namespace Dental.Utils.Core.DataServices;

public abstract class ParameterizedDataService<TData, TKey, TParam, TService> : ParameterizedDataServiceBase<TData, TKey, TParam, TService> where TData : class where TKey : IEquatable<TKey> where TService : CodeDataService<TData, TKey>
{
    private readonly Dictionary<TParam, TService> _spawnMap = new();
    private readonly Func<CodeDataService<TData, TKey>.CtorArgs, TService> _generator;

    protected abstract Task<(IReadOnlyCollection<TData>, DateTime)> RefreshImplAsync(TParam p);
    protected ParameterizedDataService(Func<TData, TKey> key, Func<TData, TData, bool> sync, Action onChange, Func<CodeDataService<TData, TKey>.CtorArgs, TService> generator) : base(key, sync, onChange)
    {
        _generator = generator;
    }

    protected override TService InitDataService(TParam p)
    {
        List<IDataService> dependencies = new();
        GenerateDependencies(p, dependencies);
        var result = _generator(
            new(
                Key
                , Sync
                , OnChange
                , async () =>
                {
                    // The timestamp is stored for this parameter before the data is handed back.
                    var (data, timestamp) = await RefreshImplAsync(p);
                    SetTimeStamp(p, timestamp);
                    return (data, timestamp);
                }
                , () => CheckImpl(p)
                , () =>
                {
                    TService? dependent;
                    lock (_spawnMap)
                    {
                        // Before the Add below, or after CleanUp, the parameter has no entry and
                        // the response does nothing.
                        if (!_spawnMap.ContainsKey(p))
                        {
                            return Task.CompletedTask;
                        }
 
                        dependent = _spawnMap[p];
                    }
                    // Called outside the lock, so the override runs without holding _spawnMap.
                    return RespondToDependenciesAsync(dependent, p);
                }
                , () => CheckIfObsolete(p)
                , $"({p})"
            )
        );
        lock (_spawnMap)
        {
            // Dictionary.Add throws if this parameter already has a service in the map.
            _spawnMap.Add(p, result);
        }

        foreach (var d in dependencies)
        {
            // Registered once the child is in the map; the list comes from GenerateDependencies,
            // which adds nothing unless overridden.
            AllDataServices.Instance.AddDependency(result, d);
        }

        return result;
    }

    protected virtual void GenerateDependencies(TParam p, List<IDataService> dependencies)
    {
    }

    protected virtual Task RespondToDependenciesAsync(TService srv, TParam p)
    {
        return Task.CompletedTask;
    }

    protected override void CleanUp()
    {
        lock (_spawnMap)
        {
            _spawnMap.Clear();
        }
        base.CleanUp();
    }
}
