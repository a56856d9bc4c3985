/*
 * Binding block whose Execute does nothing for any target.
 */
namespace Dental.Utils.MVVM.ManagedProperties
{
	public class Links : PropertyBindingBlock<IProperty, int>
	{
		protected override void Execute(IProperty target, int arg)
		{ }
	}
}
