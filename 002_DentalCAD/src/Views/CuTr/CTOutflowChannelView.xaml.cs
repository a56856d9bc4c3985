/*
 * XAML code-behind view that routes its base class's InitComponents hook to generated markup
 * setup.
 */
namespace Dental.CAD.Views.CuTr
{
    public sealed partial class CTOutflowChannelView : CTOutflowChannelViewT
    {
        /// <summary>
        /// InitializeComponent is generated from this partial class's XAML.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
