#pragma warning disable 1591

namespace Dental.CAD.Views.LibEd
{
    public sealed partial class ScansLoadingView : global::Dental.CAD.Views.LibEd.ScansLoadingViewT
    {
        /// <summary>
        /// InitComponents()
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}

#pragma warning restore 1591
