using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views.PrSt;

/// <summary>
/// Abstract View containing the PSExportVM.
/// </summary>
public abstract class PSExportViewT : TypedUserControl<PSExportVM> 
{
    /// <summary>
    /// Typed base for the export view, passing the same two flags as the orientation view does.
    /// </summary>
    protected PSExportViewT() : base(false, false) { }
}
