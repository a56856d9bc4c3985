using Dental.Utils.Controls;
using Dental.Utils.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Runtime.CompilerServices;
using System.Timers;
using Windows.Storage.Streams;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.
namespace Dental.Utils.UserControls
{
    /// <summary>
    /// Abstract so the concrete login screen supplies the XAML; this base only fixes the view model
    /// type to DefaultLoginViewModel for the typed control base.
    /// </summary>
    public abstract class LoginControlT : TypedUserControl<DefaultLoginViewModel>
    {
        /// <summary>
        /// Requests a fresh view model for each control instead of reusing an existing one.
        /// </summary>
        protected override bool ConstructNewVM => true;

        /// <summary>
        /// Both base flags are fixed to false for every login screen.
        /// </summary>
        protected LoginControlT() : base(false, false)
        {
        }
    }
}
