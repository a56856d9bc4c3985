/*
 * Runs the thin-out tool on input slot 0, with a target vertex count read from the settings for
 * this view model.
 */
using System;
using System.Threading.Tasks;
using Dental.CAD.Manager;

namespace Dental.CAD.ViewModels;

public class ThinOutViewModel : GenericToolViewModel
{
	public ThinOutViewModel(CtorArgs args) : base(args)
	{}
	protected override async Task<Boolean> ExecuteCoreAsync()
	{
		// The Boolean result is whatever WaitUntilFinishedAndReportStatus yields once the thin-out
		// call completes.
		return await 
			Tools.Tools.Thinout(
				SettingsManager.Instance.GetNumericParameter(
					ENumericParameterEnum.TargetVertexCount,
					this
				), 
				ConvertInputSlot(0)
			).WaitUntilFinishedAndReportStatus();
	}
}
