/*
 * Abstract base that binds derived views to PSPrepareItemsVM through TypedUserControl.
 */
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.PrSt
{
    public abstract class PSPrepareItemsViewT : TypedUserControl<PSPrepareItemsVM>
    {
        /// <summary>
        /// Protected, so only subclasses construct it; both base flags are always false.
        /// </summary>
        protected PSPrepareItemsViewT() : base(false, false)
        {
        }
    }
}
