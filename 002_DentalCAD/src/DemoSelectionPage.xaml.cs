/*
 * Routes the base class's InitComponents override to the XAML-generated InitializeComponent.
 */
namespace Dental.CAD
{
    public sealed partial class DemoSelectionPage : DemoSelectionPageT
    {
        public DemoSelectionPage()
        {
        }

        protected override void InitComponents() => InitializeComponent();
    }
}
