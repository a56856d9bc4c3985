namespace Dental.CAD.Views
{
    /// <summary>
    /// Eine Datenbindungsklasse, die den Wizzard zum Analysieren eines Meshes abbildet.
    /// </summary>
    public sealed partial class AnalyzeMeshView : AnalyzeMeshViewT
    {
        /// <summary>
        /// InitializeComponent()
        /// </summary>
        protected override void InitComponents() => this.InitializeComponent();
    }
}
