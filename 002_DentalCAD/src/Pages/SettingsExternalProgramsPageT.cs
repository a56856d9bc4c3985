/*
 * Abstract page base typed to SettingsViewModel, which passes false for both TypedPage constructor
 * arguments.
 */
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.CAD.ViewModels;

namespace Dental.CAD.Pages
{
	public abstract class SettingsExternalProgramsPageT : TypedPage<SettingsViewModel>
	{
		protected SettingsExternalProgramsPageT() : base(false, false)
		{ }
	}
}
