/*
 * Code-behind for a XAML view; its markup is loaded through the InitComponents override, not the
 * constructor.
 */
namespace Dental.CAD.Views.LibEd
{
    /// <summary>
    /// TeethSelectionView.
    /// </summary>
    public sealed partial class TeethSelectionView : TeethSelectionViewT
    {
        public TeethSelectionView()
        {
        }

        protected override void InitComponents()
        {
            // Builds the controls declared in the matching XAML file.
            InitializeComponent();
        }
    }
}
