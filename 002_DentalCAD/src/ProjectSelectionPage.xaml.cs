/*
 * Page whose constructor is empty; its InitComponents override runs the generated
 * InitializeComponent.
 */
namespace Dental.CAD
{
    public sealed partial class ProjectSelectionPage : ProjectSelectionPageT
    {
        public ProjectSelectionPage()
        {
        }

        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
