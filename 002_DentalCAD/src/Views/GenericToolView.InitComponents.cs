/*
 * Gives the view an empty constructor and has its InitComponents override call
 * InitializeComponent.
 */
namespace Dental.CAD.Views
{
    public sealed partial class GenericToolView : GenericToolViewT
    {
        public GenericToolView()
        {
        }

        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
