/*
 * Sealed XAML-backed control; its markup loads only when InitComponents runs.
 */
namespace Dental.Utils.UserControls
{
    public sealed partial class WorkTypeControl : WorkTypeControlT
    {
        public WorkTypeControl()
        {
        }

        protected override void InitComponents()
        {
            // Loads the markup generated for the XAML half of this partial class.
            InitializeComponent();
        }
    }
}
