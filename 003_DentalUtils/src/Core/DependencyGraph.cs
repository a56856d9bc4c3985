namespace Dental.Utils.Core;

/// <summary>
/// Orders items into layers so that each item comes after everything it depends on. Each stored
/// pair is held as (dependent, dependency), and items are matched by reference because T is a class
/// and == is used.
/// </summary>
public class DependencyGraph<T> where T : class
{
    private readonly Func<T, T, bool> _isParent;
    private readonly List<Tuple<T, T>> _dependencies = new();
    /// <summary>
    /// Built layers are keyed by a hash of the input set plus the includeMissing flag. Every change
    /// to the relations clears this cache.
    /// </summary>
    private readonly Dictionary<int, T[][]> _cache = new();
    private readonly Dictionary<int, Tuple<HashSet<T>, bool>> _cacheKeys = new();


    /// <summary>
    /// When isParent is given, an item is dropped from a layer build if any item still remaining
    /// counts as its parent, so only the topmost items get placed.
    /// </summary>
    public DependencyGraph(Func<T, T, bool> isParent = null!)
    {
        _isParent = isParent;
    }


    /// <summary>
    /// Checks whether a dependency relation exists between two objects.
    /// </summary>
    /// <param name="dependent">
    /// The object that is dependent.
    /// </param>
    /// <param name="dependency">
    /// The object that is depended on.
    /// </param>
    public bool CheckDependency(T dependent, T dependency)
    {
        lock (_dependencies)
        {
            return _dependencies.Any(dep => dep.Item1 == dependent && dep.Item2 == dependency);
        }
    }


    /// <summary>
    /// Adds a new dependency relation between two objects, if one does not exist, and if it doesn't contradict any existing ones.
    /// </summary>
    /// <param name="dependent">
    /// The object that is dependent.
    /// </param>
    /// <param name="dependency">
    /// The object that is depended on.
    /// </param>
    public void AddDependency(T dependent, T dependency)
    {
        lock (_dependencies)
        {
            // Only a direct two-item cycle is rejected here. A longer cycle is only caught later,
            // when a layer comes out empty.
            if (_dependencies.Any(dep => dep.Item1 == dependency && dep.Item2 == dependent))
            {
                throw new Exception("Circular dependencies are not allowed");
            }

            // A pair that already exists is ignored, so each pair is stored at most once.
            if (_dependencies.Any(dep => dep.Item1 == dependent && dep.Item2 == dependency))
            {
                return;
            }

            _cache.Clear();
            _cacheKeys.Clear();
            _dependencies.Add(new (dependent, dependency));
        }
    }


    /// <summary>
    /// Removes a given dependency relation between two objects, if such exists.
    /// </summary>
    /// <param name="dependent">
    /// The object that is dependent.
    /// </param>
    /// <param name="dependency">
    /// The object that is depended on.
    /// </param>
    public void RemoveDependency(T dependent, T dependency)
    {
        lock (_dependencies)
        {
            if (_dependencies.RemoveAll(dep => dep.Item1 == dependent && dep.Item2 == dependency) > 0)
            {
                _cache.Clear();
                _cacheKeys.Clear();
            }
        }
    }


    /// <summary>
    /// Removes all dependency relation in which an object (as parameter) appears.
    /// </summary>
    /// <param name="o">
    /// The object for which all occurrences in the dependency relations must be removed.
    /// </param>
    public void RemoveDependenciesOf(T o)
    {
        lock (_dependencies)
        {
            if (_dependencies.RemoveAll(dep => dep.Item1 == o || dep.Item2 == o) > 0)
            {
                _cache.Clear();
                _cacheKeys.Clear();
            }
        }
    }


    /// <summary>
    /// Builds the dependency graph for a given set of objects.
    /// </summary>
    /// <param name="set">
    /// The objects that will become the nodes of the generated dependency graph.
    /// </param>
    /// <param name="includeMissing">
    /// Specifies if the missing dependency nodes will also be included to the array of layers.
    /// </param>
    public T[][] BuildGraph(IEnumerable<T> set, bool includeMissing = false)
    {
        var layers = new List<T[]>();
        var remaining = new HashSet<T>(set);
        var processed = new HashSet<T>();
        var q = new Queue<T>();

        lock (_dependencies)
        {
            // The XOR hash does not depend on order, but it can collide. For example, sets {a,b}
            // and {c,d} with a^b == c^d share a hash, so the stored set and flag are compared too.
            int hash = includeMissing.GetHashCode();
            foreach (var x in remaining)
            {
                hash ^= x!.GetHashCode();
            }
            
            if (_cache.ContainsKey(hash) && _cacheKeys[hash].Item2 == includeMissing && _cacheKeys[hash].Item1.SetEquals(remaining))
            {
                return _cache[hash];
            }

            var key = new Tuple<HashSet<T>, bool>(new HashSet<T>(remaining), includeMissing);
            
            while (remaining.Any())
            {
                layers.Add(GetLayerOfGraph(remaining, processed, q, includeMissing));
            }

            // The cached array of layers and the returned array share the same inner layer arrays,
            // so a caller that changes a layer also changes the cache.
            _cache[hash] = layers.ToArray();
            _cacheKeys[hash] = key;
        }

        return layers.ToArray();
    }


    /// <summary>
    /// Gets all the dependencies of a given object.
    /// </summary>
    /// <param name="item">
    /// The object of interest.
    /// </param>
    /// <returns>
    /// An array with all the given object dependencies.
    /// </returns>
    public T[] GetDependenciesOf(T item)
    {
        var allDependencies = new List<T>();
        var q = new Queue<T>();

        q.Enqueue(item);

        lock (_dependencies)
        {
            while (q.Any())
            {
                item = q.Dequeue();

                // This is a breadth-first walk that collects dependencies transitively. Because
                // the visited list is checked before enqueueing, each item is queued at most once,
                // which keeps cycles from looping forever.
                foreach (var (itemAux, dependency) in _dependencies)
                {
                    if (itemAux == item && !allDependencies.Contains(dependency))
                    {
                        allDependencies.Add(dependency);
                        q.Enqueue(dependency);
                    }
                }
            }
        }

        return allDependencies.ToArray();
    }


    /// <summary>
    /// Gets all the dependents of a given object.
    /// </summary>
    /// <param name="item">
    /// The object of interest.
    /// </param>
    /// <returns>
    /// An array with all the given object dependents.
    /// </returns>
    public T[] GetDependentsOf(T item)
    {
        var dependentItems = new List<T>();
        var q = new Queue<T>();

        q.Enqueue(item);

        lock (_dependencies)
        {
            while (q.Any())
            {
                item = q.Dequeue();

                foreach (var (dependent, itemAux) in _dependencies)
                {
                    if (itemAux == item && !dependentItems.Contains(dependent))
                    {
                        dependentItems.Add(dependent);
                        q.Enqueue(dependent);
                    }
                }
            }
        }

        return dependentItems.ToArray();
    }

    /// <summary>
    /// Computes the dependency closure of a given set of objects, by taking into account the dependencies that exist.
    /// If a particular object has dependencies, then they will also be considered to be in the closure
    /// (even if these dependencies were not present when generating the closure).
    /// </summary>
    /// <param name="set">
    /// The set of objects from which the closure will be generated.
    /// </param>
    /// <returns>
    /// A new set of objects that represents the closure of the given one.
    /// </returns>
    public T[] ComputeClosure(IEnumerable<T> set)
    {
        // This passes includeMissing = true, so dependencies outside the set are pulled in. The
        // result is every item that got placed into some layer, in layer order.
        var remaining = new HashSet<T>(set);
        var processed = new HashSet<T>();
        var q = new Queue<T>();

        lock (_dependencies)
        {
            while (remaining.Any())
            {
                GetLayerOfGraph(remaining, processed, q, true);
            }
        }

        return processed.ToArray();
    }
    
    
    private T[] GetLayerOfGraph(ISet<T> remaining, ISet<T> processed, Queue<T> q, bool includeMissing)
    {
        var layer = new List<T>();

        // Reduction runs before the queue is filled, so items removed because they have a parent
        // never reach this layer or later ones.
        ChildrenReduction(remaining, q);
        
        foreach (var item in remaining)
        {
            q.Enqueue(item);
        }

        while (q.Any())
        {
            var item = q.Dequeue();
            var use = true;

            foreach (var (itemAux, dependency) in _dependencies)
            {
                // An item is held back as soon as it has one dependency that is not yet processed.
                // A dependency outside the set is skipped unless includeMissing is set. In that
                // case it is added to remaining and queued, so it can still land in this same
                // layer.
                if (itemAux == item && !processed.Contains(dependency))
                {
                    if (!remaining.Contains(dependency))
                    {
                        if (!includeMissing)
                        {
                            continue;
                        }

                        remaining.Add(dependency);
                        q.Enqueue(dependency);
                    }

                    use = false;
                    
                    break;
                }
            }

            if (use)
            {
                layer.Add(item);
            }
        }

        // An empty layer means every remaining item waits on another remaining item. That is a
        // cycle, and without this check the caller's while loop would never end.
        if (layer.Count == 0)
        {
            throw new ArgumentException("Cyclic dependencies are not allowed");
        }

        remaining.ExceptWith(layer);
        processed.UnionWith(layer);

        return layer.ToArray();
    }


    /// <summary>
    /// This leaves the queue empty on return, so GetLayerOfGraph can reuse the same queue.
    /// </summary>
    private void ChildrenReduction(ISet<T> remaining, Queue<T> q)
    {
        if (_isParent == null)
        {
            return;
        }

        foreach (var item in remaining)
        {
            q.Enqueue(item);
        }

        while (q.Any())
        {
            var item = q.Dequeue();
            
            // The predicate is also tested against the item itself, so _isParent(x, x) returning
            // true would remove x.
            if (remaining.Any(parent => _isParent(parent, item)))
            {
                remaining.Remove(item);
            }
        }
    }
}
