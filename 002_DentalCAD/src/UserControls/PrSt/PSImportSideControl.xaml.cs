using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;

namespace Dental.CAD.UserControls.PrSt;

public abstract partial class PSImportSideControlT : TypedUserControl<PSImportVM>
{
    /// <summary>
    /// The generic base gives XAML a non-generic type to name as its root.
    /// </summary>
    protected PSImportSideControlT() : base(init: false, initOnSwitch: false) { }
}

public sealed partial class PSImportSideControl : PSImportSideControlT
{
    protected override void InitComponents() => this.InitializeComponent();
}
