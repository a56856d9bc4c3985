/*
 * Supplies this page's XAML component setup through an overridden initialization hook.
 */
namespace Dental.CAD
{
    public sealed partial class HistorySelectionPage : HistorySelectionPageT
    {
        protected override void InitComponents()
        {
            // Loads the markup-defined elements generated for this partial class.
            this.InitializeComponent();
        }
    }
}
