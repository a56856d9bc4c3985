#pragma warning disable 1591

namespace Dental.CAD.Views
{
    /// <summary>
    /// SegmentationView
    /// </summary>
    public abstract class SegmentationViewT : global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.SegmentationViewModel>
    {
        protected SegmentationViewT() : base(false, false)
        {
        }
    }
}

#pragma warning restore 1591
