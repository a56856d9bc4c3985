/*
 * Abstract typed user control base for views bound to a CTImportVM view model.
 */
using Dental.CAD.ViewModels.CuTr;
using Dental.Utils;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
namespace Dental.CAD.Views.CuTr;
public abstract class CTImportViewT: TypedUserControl<CTImportVM>
{
	protected CTImportViewT() : base(false, false)
	{
	}
}
