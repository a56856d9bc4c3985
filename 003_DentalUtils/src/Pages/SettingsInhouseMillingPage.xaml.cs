/*
 * Code-behind for a settings page that loads its XAML by overriding the base page's InitComponents
 * hook.
 */
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Pages;

public sealed partial class SettingsInhouseMillingPage : BaseSettingsPage
{
    /// <summary>
    /// InitializeComponent is generated from this page's XAML markup.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
