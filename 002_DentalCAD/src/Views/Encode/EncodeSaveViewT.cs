/*
 * Abstract typed base that ties an encode-save view to EncodeSaveViewModel, passing false for both
 * base constructor flags.
 */
using Dental.CAD.ViewModels.Encode;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Encode
{
    public abstract class EncodeSaveViewT : Dental.Utils.Controls.TypedUserControl<EncodeSaveViewModel>
    {
        protected EncodeSaveViewT()
            : base(false, false)
        {
        }
    }
}
