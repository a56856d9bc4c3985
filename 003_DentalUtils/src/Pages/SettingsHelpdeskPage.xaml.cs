/*
 * Helpdesk settings page; its only logic of its own is the hook that loads its XAML markup.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Dental.Utils.Pages;
public sealed partial class SettingsHelpdeskPage : SettingsHelpdeskPageT
{
    protected override void InitComponents()
    {
        // Builds the controls declared in the page's XAML so they exist before use.
        this.InitializeComponent();
    }
}
