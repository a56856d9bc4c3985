/*
 * Declares a flip control view model built around an adapter with a maximum index, a text label
 * and an asynchronously set selected index. Flags cover reiteration, empty selection, multiple
 * items and switching. Switch conditions are added through overloads for bool and nullable bool
 * properties, and ClearCanSwitchConditions drops them together.
 */
using Dental.Utils.Controls;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.ViewModels.BaseClasses;

public interface IFlipControlledVM : IPropertyChanged
{
    ISyncPropertyByType<int> AdapterMaxIndex { get; }
	ISyncPropertyByType<string> AdapterTextLabel { get; }
    IAsyncPropertyByType<int> AdapterSelectedIndex { get; }
	bool AllowReiteration { get; }
	bool AllowNoSelection { get; }
	UIPropertyS<bool> ContainsMultipleItems { get; }
	UIPropertyS<bool> CanSwitch { get; }
	void AddCanSwitchCondition(IPropertyByType<bool> b);
	void AddCanSwitchCondition(IPropertyByType<bool?> b);
	void ClearCanSwitchConditions();
	FlipControlTranslator Translator { get; }
}
