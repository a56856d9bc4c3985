/*
 * Connects the XAML-defined export view to its generic base control through an initialization
 * override.
 */
namespace Dental.CAD.Views.LibEd
{
    /// <summary>
    /// TeethmasterExportControl.
    /// </summary>
    public sealed partial class TeethmasterExportControl : TeethmasterExportControlT
    {
        public TeethmasterExportControl()
        {
        }

        /// <summary>
        /// Hands the base initialization hook to the XAML-generated component loader.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
