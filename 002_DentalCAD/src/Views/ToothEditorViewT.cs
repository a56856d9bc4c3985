/*
 * Abstract base that fixes the typed user control's view model to ToothEditorViewModel, passing
 * false for both base constructor flags.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

#pragma warning disable CA1515

namespace Dental.CAD.Views;

public abstract class ToothEditorViewT : TypedUserControl<ToothEditorViewModel>
{
	protected ToothEditorViewT() : base(false, false) { }
}
