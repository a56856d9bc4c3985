/*
 * Hooks the view's generated XAML initializer into its component-setup override.
 */
#pragma warning disable 1591

namespace Dental.CAD.Views;

partial class MeshRemeshView {
    /// <summary>
    /// Delegates to InitializeComponent, which the XAML build generates for this partial class.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
