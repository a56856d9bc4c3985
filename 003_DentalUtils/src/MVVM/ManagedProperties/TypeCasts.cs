/*
 * Binding block whose SideEffect passes the changed property to every registered cast.
 */
namespace Dental.Utils.MVVM.ManagedProperties;

public class TypeCasts : PropertyBindingBlock<ITypeCast, IProperty>
{
    protected override void Execute(ITypeCast target, IProperty arg)
    {
        target.Execute(arg);
    }
}
