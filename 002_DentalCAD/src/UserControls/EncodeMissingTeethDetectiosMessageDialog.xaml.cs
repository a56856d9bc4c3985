using Dental.CAD.ViewModels;
using Dental.Utils.Core;
using Dental.Utils.MVVM;

namespace Dental.CAD.UserControls;

/// <summary>
/// Lists the teeth whose detections are missing and lets the user go back to edit them (Edit) or
/// go on without them (Cancel, also the result when the dialog is closed another way).
/// </summary>
public sealed partial class EncodeMissingTeethDetectiosMessageDialog : EncodeMissingTeethDetectiosMessageDialogT
{
	public enum EResult { Edit, Cancel }

	public EResult Result { get; set; } = EResult.Cancel;

	public EncodeMissingTeethDetectiosMessageDialog()
	{
		RequestedTheme = Themer.Instance.GetAppTheme();
	}

	public EncodeMissingTeethDetectiosMessageDialog(IEnumerable<Tooth> teeth) : this()
	{
		TypedDataContext = new EncodeMissingTeethDetectionsDialogViewModel(this, teeth);
	}

	protected override void InitComponents() => InitializeComponent();
}
