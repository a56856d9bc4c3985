/*
 * Overrides the inherited component-setup hook so it simply calls InitializeComponent.
 */
namespace Dental.CAD.Views;

public sealed partial class MeshEditorImportView
{
  protected override void InitComponents()
    => InitializeComponent();
}
