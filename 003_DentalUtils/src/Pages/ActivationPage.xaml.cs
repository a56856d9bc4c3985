/*
 * Activation page that starts a background license check for the current app mode whenever it is
 * navigated to.
 */
using System.Threading.Tasks;
using Dental.Utils.Controls;
using Dental.Utils.DataServices;
using Dental.Utils.Models;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;

namespace Dental.Utils.Pages;


public sealed partial class ActivationPage
{
    protected override void InitComponents()
    {
        this.InitializeComponent();
    }
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // The check is started on the thread pool and not awaited, so base navigation proceeds
        // immediately.
        Task.Run(() =>
        {
            return LicenseDataService.Instance.CheckLicenseAsync(Utils.Resources.AppModeProperty.Value.ToString());
        });
        base.OnNavigatedTo(e);
    }

}
