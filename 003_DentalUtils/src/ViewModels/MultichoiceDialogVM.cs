/*
 * View model for a dialog that asks one question and lets the user choose one string option.
 * SelectedOption is indexed on the Options collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;

namespace Dental.Utils.ViewModels;

public class MultichoiceDialogVM : ContentBoxViewModelBase
{
	public readonly ObservableCollection<string> Options = new ObservableCollection<string>();

	public readonly UIPropertyC<string> SelectedOption;

	public readonly UIPropertyC<string> Question;

	public MultichoiceDialogVM()
	{
		SelectedOption = new UIPropertyC<string>(UID("SelectedOption"), new UIPropertyCA<string>(null, null, null, new IndexedOn<string>(() => Options)), javascriptUpdates: false);
		Question = new UIPropertyC<string>(UID("Question"), null, javascriptUpdates: false);
	}

	/// <summary>
	/// Appends to the existing options rather than replacing them. Selects the first new option, or
	/// null when none are given.
	/// </summary>
	public void SetOptions(IEnumerable<string> options)
	{
		List<string> sOptions = options.ToList();
		Options.UIAddRange(sOptions);
		SelectedOption.Set(sOptions.FirstOrDefault());
	}
}
