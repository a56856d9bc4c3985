/*
 * Gives the XAML page a non-generic base that fixes the view model type for TypedPage to
 * HelpdeskViewModel.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Dental.Utils.Pages;
public abstract class SettingsHelpdeskPageT : TypedPage<HelpdeskViewModel>
{
    /// <summary>
    /// Fixed to true for every helpdesk page instance, overriding the base setting.
    /// </summary>
    protected override bool ConstructNewVM => true;

    protected SettingsHelpdeskPageT() : base(false, false) { }
}
