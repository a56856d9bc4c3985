/*
 * XAML view code-behind that supplies its generated InitializeComponent through the InitComponents
 * override.
 */
namespace Dental.CAD.Views.LibEd
{
    public sealed partial class LoadsLoadingView : LoadsLoadingViewT
    {
        public LoadsLoadingView()
        {
        }

        protected override void InitComponents() => InitializeComponent();
    }
}
