using Microsoft.UI.Xaml.Input;

using Dental.CAD.ViewModels.CuTr;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.CuTr
{
    /// <summary>
    /// UI-less Gnathometer View based on `TypedUserControl`
    /// </summary>
    public abstract class GnathometerViewT : TypedUserControl<GnathometerViewModel>
    {
        /// <summary>
        /// C'tor
        /// </summary>
        protected GnathometerViewT() : base(false, false) { }
    }
}
