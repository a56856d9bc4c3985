namespace Dental.CAD.UserControls
{
    /// <summary>
    /// BreadcrumbStepView.
    /// </summary>
    public sealed partial class BreadcrumbStepView : BreadcrumbStepViewT
    {
        public BreadcrumbStepView()
        {
        }

        protected override void InitComponents() => InitializeComponent();
    }
}
