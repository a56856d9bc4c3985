/*
 * Sealed partial view whose InitComponents override simply calls InitializeComponent.
 */
namespace Dental.CAD.Views.CuTr {
    
    /// <summary>
    /// CTImportView
    /// </summary>
    public sealed partial class CTImportView : CTImportViewT {
        
        protected override void InitComponents() => InitializeComponent();
    }
}
