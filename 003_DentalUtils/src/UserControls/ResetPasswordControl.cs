/*
 * Sealed XAML control whose InitComponents override calls the generated InitializeComponent to
 * load its markup onto the typed base class.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.UserControls
{
    public sealed partial class ResetPasswordControl : ResetPasswordControlT
    {
        protected override void InitComponents()
        {
            this.InitializeComponent();
        }
    }
}
