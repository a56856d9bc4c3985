namespace Dental.CAD.Views.LibEd
{
    /// <summary>
    /// LECustomRegistrationView.
    /// </summary>
    public sealed partial class LECustomRegistrationView : LECustomRegistrationViewT
    {
        /// <summary>
        /// InitComponents()
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
