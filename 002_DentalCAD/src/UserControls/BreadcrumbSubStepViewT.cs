using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Dental.CAD.ViewModels;

namespace Dental.CAD.UserControls
{
	/// <summary>
	/// Typed base for the breadcrumb sub step view
	/// </summary>
	public abstract class BreadcrumbSubStepViewT : Utils.Controls.TypedUserControl<BreadcrumbViewModel>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		protected BreadcrumbSubStepViewT() : base(false, false) { }
	}
}
