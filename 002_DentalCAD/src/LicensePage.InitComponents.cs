/*
 * Overrides an inherited setup hook so this page builds its XAML-defined controls.
 */
using Dental.CAD.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD
{
    public sealed partial class LicensePage
    {
        #region Protected Methods

        protected override void InitComponents()
        {
            // InitializeComponent loads the page's XAML markup and creates its named elements.
            this.InitializeComponent();
        }

        #endregion
    }
}
