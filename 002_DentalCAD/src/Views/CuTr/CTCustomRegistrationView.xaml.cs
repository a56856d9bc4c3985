/*
 * WinUI code-behind view that builds its XAML layout only inside the overridden InitComponents
 * method.
 */
using Dental.CAD.ViewModels.CuTr;
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views.CuTr {
    public sealed partial class CTCustomRegistrationView : CTCustomRegistrationViewT {
        protected override void InitComponents() {
            // Generated from the XAML markup; creates the declared controls.
            InitializeComponent();
        }
    }
}
