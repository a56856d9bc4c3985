/*
 * Sealed page type that adds no state of its own; its component setup runs InitializeComponent.
 */
namespace Dental.CAD.Pages
{
    public sealed partial class SettingsExternalProgramsPage : global::Dental.CAD.Pages.SettingsExternalProgramsPageT
    {
        public SettingsExternalProgramsPage()
        {
        }

        protected override void InitComponents() => InitializeComponent();
    }
}
