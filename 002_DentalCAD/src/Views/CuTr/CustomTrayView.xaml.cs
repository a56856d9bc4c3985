/*
 * Code-behind for CustomTrayView, which loads its XAML-defined UI through the InitComponents
 * override.
 */
#pragma warning disable CS0105

using Dental.Utils.MVVM;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Windows.Foundation;

namespace Dental.CAD.Views.CuTr
{
    public sealed partial class CustomTrayView : CustomTrayViewT
    {

        protected override void InitComponents()
        {
            // InitializeComponent is generated from the paired XAML file and builds its element
            // tree.
            this.InitializeComponent();
        }
    }
}
