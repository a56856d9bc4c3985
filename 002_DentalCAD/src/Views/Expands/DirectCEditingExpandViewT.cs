/*
 * DirectCEditingExpandViewT
 */

using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Expands;

/// <summary>
/// Abstract base for views whose user control is typed to DirectCEditingExpand.
/// </summary>
public abstract class DirectCEditingExpandViewT : TypedUserControl<DirectCEditingExpand>
{
	/// <summary>
	/// Passes false for both base constructor flags in every subclass.
	/// </summary>
	protected DirectCEditingExpandViewT()
		: base(false, false)
	{
	}


}
