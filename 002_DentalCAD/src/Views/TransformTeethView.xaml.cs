/*
 * Connects this view's XAML markup to its base class's initialization hook.
 */
#pragma warning disable 1591

namespace Dental.CAD.Views
{
    /// <summary>
    /// TransformTeethView.
    /// </summary>
    public sealed partial class TransformTeethView : TransformTeethViewT
    {
        /// <summary>
        /// InitializeComponent comes from the XAML-generated half of this partial class.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
