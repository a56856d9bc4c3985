/*
 * Fixes the generic typed user control to MedianPlaneRegistrationVM as an abstract, non-generic
 * base for a view to inherit.
 */
using Dental.CAD.ViewModels.Baltic;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Baltic
{
    public abstract class MedianPlaneRegistrationViewT
        : TypedUserControl<MedianPlaneRegistrationVM>
    {
        protected MedianPlaneRegistrationViewT()
            : base(false, false)
        {
        }
    }
}
