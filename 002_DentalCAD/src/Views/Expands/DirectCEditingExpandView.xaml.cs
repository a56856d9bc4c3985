/*
 * Code-behind for a XAML view that loads its markup only through the overridden InitComponents
 * hook.
 */
namespace Dental.CAD.Views.Expands
{
    /// <summary>
    /// DirectCEditingExpandView.
    /// </summary>
    public sealed partial class DirectCEditingExpandView : DirectCEditingExpandViewT
    {
        public DirectCEditingExpandView()
        {
        }

        protected sealed override void InitComponents()
        {
            // Builds the elements declared in the XAML markup.
            this.InitializeComponent();
        }
    }
}
