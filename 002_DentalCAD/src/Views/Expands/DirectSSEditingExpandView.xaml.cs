/*
 * Code-behind for a XAML view whose InitComponents override loads the markup via
 * InitializeComponent.
 */
namespace Dental.CAD.Views.Expands
{
    public sealed partial class DirectSSEditingExpandView : DirectSSEditingExpandViewT
    {
        /// <summary>
        /// The constructor does no loading itself; that happens only through InitComponents.
        /// </summary>
        public DirectSSEditingExpandView()
        {
        }

        protected override void InitComponents() =>
            InitializeComponent();
    }
}
