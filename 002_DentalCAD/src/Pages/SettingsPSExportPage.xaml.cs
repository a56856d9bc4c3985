/*
 * Code-behind for a WinUI settings page whose only logic loads the controls declared in its XAML
 * markup.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.MVVM;
using Dental.Utils.WorkTypes.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Dental.CAD.Pages
{
    public sealed partial class SettingsPSExportPage : SettingsPSExportPageT
    {
        protected override void InitComponents()
        {
            // This method is generated from the page's XAML; without this call the page has no
            // controls.
            this.InitializeComponent();
        }
    }
}
