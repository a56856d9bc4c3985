/*
 * For each dependent, non-auto-computed UI properties get an owner property-changed notice, and
 * then every target fires its changed event.
 */
namespace Dental.Utils.MVVM.ManagedProperties
{
	public class Dependencies : PropertyBindingBlock<IProperty, int>
	{
		protected override void Execute(IProperty target, int arg)
		{
			if (target is IUIProperty { AutoComputed: false } p) { p.Owner?.CoreRaisePropertyChanged(p.PropertyName); }

			if (target is IAsyncUIProperty { AutoComputed: false } p1) { p1.Owner?.CoreRaisePropertyChanged(p1.PropertyName); }

			target.CallChangedEvent();
		}
	}
}
