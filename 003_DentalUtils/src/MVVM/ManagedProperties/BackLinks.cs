/*
 * Binding block that invokes each stored action with the given property.
 */
using System;

namespace Dental.Utils.MVVM.ManagedProperties
{
	public class BackLinks : PropertyBindingBlock<Action<IProperty>, IProperty>
	{
		protected override void Execute(Action<IProperty> target, IProperty arg)
		{
			target(arg);
		}
	}
}
