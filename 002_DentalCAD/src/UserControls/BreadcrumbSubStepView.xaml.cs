/*
 * Partial view class whose InitComponents override loads its XAML-generated components.
 */
namespace Dental.CAD.UserControls
{
    public sealed partial class BreadcrumbSubStepView : global::Dental.CAD.UserControls.BreadcrumbSubStepViewT
    {
        protected override void InitComponents() => InitializeComponent();
    }
}
