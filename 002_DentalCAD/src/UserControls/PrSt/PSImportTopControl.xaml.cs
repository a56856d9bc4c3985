using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;

namespace Dental.CAD.UserControls.PrSt;

public abstract partial class PSImportTopControlT : TypedUserControl<PSImportVM>
{
    /// <summary>
    /// Non-generic base so XAML can name it; both base change listeners stay disabled.
    /// </summary>
    protected PSImportTopControlT() : base(addDataChangeListener: false, addUniversalChangeListener: false) { }
}
