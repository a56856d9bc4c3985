/*
 * Fills in the component-setup override of this partial control by loading its XAML-defined
 * content.
 */
namespace Dental.CAD.Views.Expands
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Data;

    /// <summary>
    /// A user control.
    /// </summary>
    public sealed partial class ArticulatorSettingsExpandView
    {
        #region OVERRIDES

        /// <inheritdoc/>
        protected override void InitComponents()
        {
            // Loads the paired XAML markup, building this control's element tree.
            this.InitializeComponent();
        }

        #endregion
    }
}
