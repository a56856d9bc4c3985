/*
 * Abstract typed user control bound to SolbenorSettingsExpand, passing false for both base
 * constructor flags.
 */
namespace Dental.CAD.Views.Expands;

public abstract class SolbenorSettingsExpandViewT() : Dental.Utils.Controls.TypedUserControl<Dental.CAD.ViewModels.Expands.SolbenorSettingsExpand>(false, false)
{
}
