/*
 * Completes the partial view by deriving it from CustomMaterialExpandViewT and routing the
 * InitComponents override to InitializeComponent.
 */
namespace Dental.CAD.Views.Expands
{
    public sealed partial class CustomMaterialExpandView : 
        global::Dental.CAD.Views.Expands.CustomMaterialExpandViewT
    {
        /// <summary>
        /// The body is empty; only the implicit base constructor runs.
        /// </summary>
        public CustomMaterialExpandView()
        {
        }

        /// <summary>
        /// Initializes all window components
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
