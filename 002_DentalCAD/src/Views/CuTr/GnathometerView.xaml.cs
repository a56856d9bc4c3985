/*
 * Fills in the base view's component-setup override by loading this view's markup-defined
 * controls.
 */
using WinRT;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Dental.CAD.Views.CuTr
{
    public sealed partial class GnathometerView : GnathometerViewT
    {
        protected override void InitComponents()
        {
            // The XAML-generated half of this partial class supplies this method.
            InitializeComponent();
        }
    }
}
