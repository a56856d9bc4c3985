/*
 * Declares an abstract, non-generic base that binds a typed user control to FilterItemVM.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.UserControls;

public abstract class FilterItemControlT : TypedUserControl<FilterItemVM>
{
	protected FilterItemControlT() : base(false, false)
	{
	}
}
