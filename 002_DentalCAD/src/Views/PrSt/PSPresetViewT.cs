/*
 * Abstract base for user controls typed to the PSPresetVM view model.
 */
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.PrSt
{
    public abstract class PSPresetViewT : TypedUserControl<PSPresetVM>
    {
        /// <summary>
        /// Every derived view passes false for both base constructor flags.
        /// </summary>
        protected PSPresetViewT()
            : base(false, false)
        {
        }
    }
}
