namespace Dental.CAD.Views.LibEd
{
    public sealed partial class LoadsLoadingView : LoadsLoadingViewT
    {
        public LoadsLoadingView()
        {
        }

        /// <summary>
        /// Runs the XAML-generated InitializeComponent when the base class calls InitComponents.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}

namespace Dental.CAD.Views.LibEd
{
    /// <summary>
    /// Generic view type is closed here so the XAML root element can name a non-generic base class.
    /// </summary>
    public abstract class LoadsLoadingViewT : global::Dental.Utils.MVVM.UserControlWrapper<global::Dental.CAD.ViewModels.LibEd.LoadsLoadingVM>
    {
    }
}
