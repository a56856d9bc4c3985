/*
 * Declares an abstract view base typed to the PSImportVM view model.
 */
using Dental.Utils.Controls;

namespace Dental.CAD.Views.PrSt {

	public abstract class PSImportViewT : TypedUserControl<ViewModels.PrSt.PSImportVM> { protected PSImportViewT() : base(false, false) { } }

	}
