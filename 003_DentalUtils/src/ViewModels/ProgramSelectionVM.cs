/*
 * View model for a program choice dialog, with a make-default flag. SelectedIndex is bound to the
 * Choices collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;

namespace Dental.Utils.ViewModels;

public class ProgramSelectionVM : ContentBoxViewModelBase
{
	public readonly ObservableCollection<string> Choices = new ObservableCollection<string>();

	public readonly UIPropertyS<bool> MakeDefault;

	public readonly UIPropertyS<int> SelectedIndex;

	public ProgramSelectionVM()
	{
		MakeDefault = new UIPropertyS<bool>(UID("MakeDefault"));
		SelectedIndex = new UIPropertyS<int>(UID("SelectedIndex"), Choices.GetCA(false));
		Choices.BindIndexAndCollectionC(SelectedIndex, null);
	}

	/// <summary>
	/// Appends the choices, then always resets the selection to index 0, whatever was selected
	/// before.
	/// </summary>
	public void AddChoices(IEnumerable<string> choices)
	{
		Choices.UIAddRange(choices);
		SelectedIndex.Set(0);
	}
}
