/*
 * Fixes TypedUserControl's type argument to RapheMedianPlaneViewModel as an abstract base for a
 * concrete view to derive from.
 */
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
        /// Both base flags are passed as false, with no override of that choice here.
        /// </summary>
        protected RapheMedianPlaneViewT() : base(init: false, initOnSwitch: false) { }
    }
}
