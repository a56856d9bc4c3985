/*
 * Defines an export dialog that takes its theme from the app-wide themer and gets a view model
 * built from a project path; EResult lists its three possible outcomes.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;

namespace Dental.CAD.UserControls;

public abstract class ExportMessageDialogT : TypedContentDialog<ExportMessageDialogViewModel>
{
	protected ExportMessageDialogT() : base(false, false)
	{
	}
}

public sealed partial class ExportMessageDialog: ExportMessageDialogT
{
	public enum EResult { Overwrite, SaveAs, Cancel }

	public EResult Result { get; set; }

	public ExportMessageDialog()
	{
		RequestedTheme = Themer.Instance.GetAppTheme();
	}

	/// <summary>
	/// Chains to the parameterless constructor, so the theme is applied before the view model is
	/// attached.
	/// </summary>
	public ExportMessageDialog(string projectPath) : this()
	{
		TypedDataContext = new ExportMessageDialogViewModel(this, projectPath);
	}

	protected override void InitComponents() => InitializeComponent();
}
