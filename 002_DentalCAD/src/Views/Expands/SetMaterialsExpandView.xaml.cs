/*
 * Code-behind that connects this view's XAML markup to its base view class.
 */
namespace Dental.CAD.Views.Expands
{
    /// <summary>
    /// SetMaterialsExpandView.
    /// </summary>
    public sealed partial class SetMaterialsExpandView : SetMaterialsExpandViewT
    {
        /// <summary>
        /// Overrides the setup hook to load the components defined in XAML.
        /// </summary>
        protected override void InitComponents()=> InitializeComponent();
    }
}
