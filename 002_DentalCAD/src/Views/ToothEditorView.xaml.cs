namespace Dental.CAD.Views
{
    public sealed partial class ToothEditorView : ToothEditorViewT
    {
        protected override void InitComponents() => InitializeComponent();
    }
}
