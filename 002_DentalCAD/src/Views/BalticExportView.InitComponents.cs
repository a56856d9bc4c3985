/*
 * Routes the base type's overridable InitComponents hook to this view's InitializeComponent
 * method.
 */
namespace Dental.CAD.Views
{
    public sealed partial class BalticExportView : BalticExportViewT
    {
        public BalticExportView()
        {
        }

        protected override void InitComponents() => InitializeComponent();
    }
}
