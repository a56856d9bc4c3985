/*
 * Lets this XAML control serve as popup content box content, handing the box the view model found
 * at Data.Entity.
 */
namespace Dental.Utils.UserControls
{
    /// <summary>
    /// ModelCreatorSelectionControl
    /// </summary>
    public sealed partial class ModelCreatorSelectionControl : ModelCreatorSelectionControlT, global::Dental.Utils.Popups.IContentBoxControl
    {
        /// <inheritdoc />
        public global::Dental.Utils.Popups.ContentBoxViewModelBase Model => Data.Entity;

        protected override void InitComponents ()
        {
            // Loads the visual tree declared in the matching XAML markup.
            this.InitializeComponent ();
        }
    }
}
