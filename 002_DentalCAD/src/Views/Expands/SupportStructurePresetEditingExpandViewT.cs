/*
 * Fixes the generic TypedUserControl base to SupportStructurePresetEditingExpand in an abstract,
 * non-generic class, so views can derive from it without naming the type argument.
 */
using Dental.CAD.ViewModels;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.VisLib;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Navigation;
using Windows.UI.Composition;


namespace Dental.CAD.Views.Expands;

public abstract class SupportStructurePresetEditingExpandViewT 
	: TypedUserControl<SupportStructurePresetEditingExpand>
{
	/// <summary>
	/// Passes false for both init and initOnSwitch to the base, and every derived view gets these
	/// settings.
	/// </summary>
	protected SupportStructurePresetEditingExpandViewT() : base(init: false, initOnSwitch: false)
	{
	}
}
