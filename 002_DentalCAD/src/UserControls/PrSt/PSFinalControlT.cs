using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;

namespace Dental.CAD.UserControls.PrSt {
    /// <summary>
    /// Basi di I_PSFinal.
    /// </summary>
    public abstract class PSFinalControlT : TypedUserControl<PSFinalVM> {
        /// <summary>
        /// Costruisce PSFinalControlT.
        /// </summary>
        protected PSFinalControlT() : base( false, false ) {
        }
    }
}
