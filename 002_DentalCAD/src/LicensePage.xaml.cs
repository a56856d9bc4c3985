/*
 * Code-behind for the license page, split into an abstract LicensePageT that ties the control to
 * LicensePageViewModel through TypedUserControl, and a sealed partial LicensePage that loads the
 * XAML.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Dental.Utils;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

using Dental.CAD.ViewModels;
using WinRT;
using Task = System.Threading.Tasks.Task;
using Microsoft.UI.Windowing;

namespace Dental.CAD
{
    public abstract class LicensePageT : TypedUserControl<LicensePageViewModel>
    {
        /// <summary>
        /// Fixed to true; no instance state changes it.
        /// </summary>
        protected override bool ConstructNewVM
        {
            get { return true; }
        }

        /// <summary>
        /// Protected, so only derived pages construct it; both base flags are passed as false.
        /// </summary>
        protected LicensePageT() : base(false, false) { }
    }

    public sealed partial class LicensePage : LicensePageT
    {
        /// <summary>
        /// Exposes the generated XAML loader through the base's InitComponents hook.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();

        public LicensePage()
        {
            // Loads the page's XAML directly in the constructor.
            this.InitializeComponent();
        }

    }
}
