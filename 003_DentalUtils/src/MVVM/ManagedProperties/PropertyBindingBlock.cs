namespace Dental.Utils.MVVM.ManagedProperties;

/// <summary>
/// A binding block that can run an action per target with one argument.
/// </summary>
public abstract class PropertyBindingBlock<T, TProperty> : PropertyBindingBlockBase<T>
{
    protected abstract void Execute(T target, TProperty arg);
};
