/*
 * Code-behind for the encode validation view; its empty constructor leaves loading the
 * XAML-defined controls to the InitComponents override.
 */
namespace Dental.CAD.Views.Encode
{
    /// <summary>
    /// EncodeValidationView
    /// </summary>
    public sealed partial class EncodeValidationView : EncodeValidationViewT
    {
        public EncodeValidationView()
        {
        }

        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
