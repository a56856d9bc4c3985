/*
 * Overrides the base class's component setup hook so it loads this view's XAML markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views.PrSt
{
    public sealed partial class PSImportView : PSImportViewT
    {
        protected override void InitComponents()
        {
            InitializeComponent();
        }

    };
}
