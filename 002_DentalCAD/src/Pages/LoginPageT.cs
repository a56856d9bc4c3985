/*
 * Closes the generic typed page over the login view model in a non-generic abstract class, which a
 * XAML page can derive from. It asks for a newly constructed view model and passes two false flags
 * to the base constructor.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Dental.CAD.Logic;
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Windows.System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using DuetHttpClient;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Nito.AsyncEx;
using System.Timers;
using Windows.Security.Credentials.UI;
using WinRT.Interop;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;

namespace Dental.CAD.Pages
{
    public abstract class LoginPageT : TypedPage<LoginPageViewModel>
    {
        protected override bool ConstructNewVM => true;

        protected LoginPageT():base(false,false)
        {
        }
    }
}
