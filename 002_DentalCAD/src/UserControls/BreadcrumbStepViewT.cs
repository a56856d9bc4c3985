/*
 * Abstract base that gives breadcrumb step views a user control typed to BreadcrumbViewModel.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.UserControls;

public abstract class BreadcrumbStepViewT : TypedUserControl<BreadcrumbViewModel>
{
	protected BreadcrumbStepViewT() : base(false, false)
	{
	}
}
