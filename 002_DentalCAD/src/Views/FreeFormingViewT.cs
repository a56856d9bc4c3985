using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

/// <summary>
/// Typed base class of the free forming view
/// </summary>
public abstract class FreeFormingViewT : TypedUserControl<FreeFormingViewModel>
{
	/// <summary>
	/// Creates a new instance of <see cref="FreeFormingViewT"/>
	/// </summary>
	protected FreeFormingViewT() : base(init: false, initOnSwitch: false) { }
}
