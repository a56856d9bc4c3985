namespace Dental.Utils.MVVM.ManagedProperties;

/// <summary>
/// A binding block that can run an action per target with one argument.
/// </summary>
public abstract class PropertyBindingBlock<T, TProperty> : PropertyBindingBlockBase<T>
{
    protected abstract void Execute(T target, TProperty arg);

    /// <summary>
    /// Runs the action for every target bound now; targets added or removed meanwhile are not
    /// seen by this run.
    /// </summary>
    public void SideEffect(TProperty arg)
    {
        T[] targets;
        lock (Lock)
        {
            targets = Bindings == null ? Array.Empty<T>() : Bindings.ToArray();
        }

        foreach (var target in targets)
        {
            Execute(target, arg);
        }
    }
};
