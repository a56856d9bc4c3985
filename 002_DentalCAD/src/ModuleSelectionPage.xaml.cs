namespace Dental.CAD
{
    using Microsoft.UI.Xaml.Markup;

    using Dental.CAD.Pages;
    using Dental.CAD.ViewModels;
    using Dental.Utils.Controls;

    /// <summary>
    /// Interaction logic for the module selection page.
    /// </summary>
    public sealed partial class ModuleSelectionPage : ModuleSelectionPageT
    {
        /// <summary>
        /// Runs the generated XAML loader through the base class's InitComponents hook rather than
        /// from this constructor.
        /// </summary>
        protected override void InitComponents() => this.InitializeComponent();
    }
}
