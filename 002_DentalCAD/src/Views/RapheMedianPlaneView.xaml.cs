using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.CAD.Views
{
    public abstract class RapheMedianPlaneViewT : TypedUserControl<RapheMedianPlaneViewModel>
    {
        /// <summary>
        /// Both flags are false, so subclasses must set up content and the view model themselves;
        /// otherwise neither gets created.
        /// </summary>
        protected RapheMedianPlaneViewT() : base(auto_init_content: false, auto_init_viewModel: false) { }
    }
}
