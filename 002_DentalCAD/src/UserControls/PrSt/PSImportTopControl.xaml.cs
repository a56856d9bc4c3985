using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;

namespace Dental.CAD.UserControls.PrSt;

public abstract partial class PSImportTopControlT : TypedUserControl<PSImportVM>
{
    /// <summary>
    /// Non-generic base so XAML can name it.
    /// </summary>
    protected PSImportTopControlT() : base(init: false, initOnSwitch: false) { }
}
